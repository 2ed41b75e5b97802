namespace Microsoft.Drawing
{
    //
    // Struct:  PixelData
    // BGR Pixel container for direct pixel manipulation
    //
    public struct PixelData
    {
        /// <summary>
        /// Fields are in blue, green, red order to match BGR pixel memory, so reordering them
        /// breaks direct pixel access.
        /// </summary>
        public byte B;
        public byte G;
        public byte R;
    }
}
