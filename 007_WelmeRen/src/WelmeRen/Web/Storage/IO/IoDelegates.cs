using ConsumerHelpers.Storage.Response.XML;

namespace WelmeRen.Web.Storage.IO
{
    /// <summary>
    /// publish information
    /// </summary>
    public delegate void PublishInfoDelegate(string messageFormat, object[] messageArgs);
    
    /// <summary>
    /// callbackData was passed by PublishFileAsync, 
    /// since delegate deals with object type as parameters,
    /// After the asynchronous operation is completed, 
    /// call the EndInvoke method to retrieve the results.
    /// </summary>
    public delegate void UploadRatioDelegate(double ratio, object callbackData);

    /// <summary>
    /// Reports download progress as a ratio, together with the caller's callback data.
    /// </summary>
    public delegate void DownloadRatioDelegate(double ratio, object callbackData);

    /// <summary>
    /// Raised when a download finishes, with the server path, the local path and the caller's data.
    /// </summary>
    public delegate void GetFinishedDelegate(string serverPath, string localFilePath, object callbackData);

    /// <summary>
    /// Reports how much progress was added since the last report, not the running total.
    /// </summary>
    public delegate void StepForwardProgressDelegate(double increasedRatio, object callbackData);
}
