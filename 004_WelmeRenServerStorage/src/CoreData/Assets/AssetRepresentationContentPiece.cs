namespace WelmeRen.Server.CoreData.Assets
{
    /// <summary>
    /// One stored file of an asset representation; AbsolutePath is the URL that serves its bytes.
    /// </summary>
    public class AssetRepresentationContentPiece
    {
        public string Name { get; set; }

        public string AbsolutePath { get; set; }

        public long Size { get; set; }

        public string CRC { get; set; }
    }
}
