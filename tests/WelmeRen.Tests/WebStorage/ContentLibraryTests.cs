using System.IO;
using Xunit;

namespace WelmeRen.Tests.WebStorage
{
    [Collection("ContentServer")]
    public class ContentLibraryTests
    {
        public static void Seed(string dataFolder)
        {
            Directory.CreateDirectory(Path.Combine(dataFolder, "storage"));
        }
    }
}
