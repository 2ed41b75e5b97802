using System;
using System.Collections.Generic;

namespace WelmeRen.Server.CoreData.Assets
{
    /// <summary>
    /// The files of one representation of an asset.
    /// </summary>
    public class RepresentationData
    {
        public List<AssetRepresentationContentPiece> Contents { get; set; }

        public DateTime CreatedUTC { get; set; }

        public DateTime UpdatedUTC { get; set; }
    }
}
