using System;

namespace WelmeRen.Server.CoreData
{
    /// <summary>
    /// A connector class definition file stored on the factory server.
    /// </summary>
    public class ConnectorClass
    {
        public string Name { get; set; }

        public string AbsolutePath { get; set; }

        public long Size { get; set; }

        public string CRC { get; set; }

        public DateTime UpdatedUTC { get; set; }
    }
}
