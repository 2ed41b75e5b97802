namespace WelmeRen.Server.CoreData.Assets
{
    /// <summary>
    /// The representations an asset can have. The member name is the last segment of the
    /// representation URL ({asset url}/Representations/{format}).
    /// </summary>
    public enum RepresentationFormat
    {
        Family = 0,
        Image2d,
        Image3d,
        BimImage2d,
        OverViewVideo,
        CollapsedVideo,
        ExtendedVideo,
        DisassemblyVideo,
        ReassemblyVideo
    }
}
