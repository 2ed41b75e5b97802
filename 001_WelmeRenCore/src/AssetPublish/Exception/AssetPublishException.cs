using System;

namespace WelmeRen.Core.AssetPublish.Exception
{
    /// <summary>
    /// A publish, move or tool failure with the message shown to the user; MessageID names the
    /// message for logs.
    /// </summary>
    public class AssetPublishException : ApplicationException
    {
        public AssetPublishException(string message)
            : base(message)
        {
        }

        public AssetPublishException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }

        public string MessageID { get; set; }
    }
}
