namespace WelmeRen.Core.AssetService.Objects
{
    /// <summary>
    /// Lifecycle of a live item: Ready, then Available once validated, Downloading, and Updated
    /// once it is ready to replace; Default marks an unset state.
    /// </summary>
    public enum LiveState
    {
        Default = 0, //should not occur
        Ready = 1, //loaded from cache, ready for validation 
        Available = 2, //validated, ready to download
        Updated = 3, //downloaded, published, ready to replace
        Downloading = 4, //downloading from cloud
        NewAdded = 5 //new item added
    }
}
