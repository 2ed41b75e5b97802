/*
 * Checks FactoryServerRequests rules that run without a reachable server.
 * CreateAssetServerFileInfo derives a file's unit and relative type from its name and format.
 * DownloadFile reuses a cached copy whose CRC matches, and it refuses target names that escape the
 * target folder. Each test instance gets its own temporary target folder, and Dispose removes it
 * together with any cache file a test created. Sha256Hex builds a cache file name from a URL, and
 * FactoryServerJobsTests uses it as well.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using WelmeRen.Core.Misc;
using WelmeRen.Server.CoreData.Assets;
using WelmeRen.Server.Storage;
using WelmeRen.Web.Storage.IO;
using Xunit;

namespace WelmeRen.Tests.ServerStorage
{
    /// <summary>
    /// Rules of FactoryServerRequests that need no server: where files of a representation go,
    /// the download cache and the target-name check. URLs point at a closed local port.
    /// </summary>
    [Collection("FactoryServerStatics")]
    public class DownloadRulesTests : IDisposable
    {
        /// <summary>
        /// A fresh folder name per test instance, so repeated runs never see each other's
        /// downloads. The test never creates it itself, which the refusal test relies on when it
        /// checks the folder is still missing.
        /// </summary>
        private readonly string _target = Path.Combine(Path.GetTempPath(), "download-rules-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Set only by the cache test. The cache file lives outside _target in the shared factory
        /// temp path, so it has to be deleted on its own.
        /// </summary>
        private string _cacheFile;

        public void Dispose()
        {
            if (Directory.Exists(_target)) Directory.Delete(_target, true);
            if (_cacheFile != null && File.Exists(_cacheFile)) File.Delete(_cacheFile);
        }

        [Fact]
        public void RepresentationFilesAreSortedByUnitAndKind()
        {
            // The name holds IMPERIAL in capitals and the expected unit is Imperial, so the unit
            // word is matched without regard to case and rewritten. The Metric argument does not
            // win over a unit in the name.
            var unitFile = new AssetRepresentationContentPiece { Name = "family.unit.IMPERIAL.xml", AbsolutePath = "http://h/f1", Size = 3, CRC = "7" };
            var info = FactoryServerRequests.CreateAssetServerFileInfo(unitFile, RepresentationFormat.Family, DateTime.UtcNow, "Metric");
            Assert.Equal("Imperial", info.EntityUnit);
            Assert.Equal(string.Empty, info.EntityRelType);
            Assert.Equal("http://h/f1", info.FileUrl);

            // With no unit word in the name, EntityUnit comes out as Metric even though the next
            // call passes no default unit.
            unitFile.Name = "family.unit.xml";
            Assert.Equal("Metric", FactoryServerRequests.CreateAssetServerFileInfo(unitFile, RepresentationFormat.Family, DateTime.UtcNow).EntityUnit);

            // Image2d files get no unit at all (null, not empty) and get the 2d relative type.
            var image = new AssetRepresentationContentPiece { Name = "family.unit.png" };
            var imageInfo = FactoryServerRequests.CreateAssetServerFileInfo(image, RepresentationFormat.Image2d, DateTime.UtcNow);
            Assert.Null(imageInfo.EntityUnit);
            Assert.Equal("2d", imageInfo.EntityRelType);
        }

        [Fact]
        public void AFileIsServedFromTheCacheNamedByTheUrlHashWhenItsCrcMatches()
        {
            const string url = "http://127.0.0.1:9/API/factory/v3/files/pump.ipt";
            // The cache file sits in CloudCache under the factory temp path and is named by the
            // lowercase hex SHA-256 of the full URL. The test writes it so that DownloadFile finds
            // a ready copy.
            _cacheFile = Path.Combine(PathUtilities.GetFactoryTempPath(), "CloudCache", Sha256Hex(url));
            Directory.CreateDirectory(Path.GetDirectoryName(_cacheFile));
            File.WriteAllText(_cacheFile, "cached pump");
            // The CRC is taken from the cached file, so the entry counts as current. FileSize 11
            // is the length of "cached pump".
            var serverFile = new ServerFileInfo { FileUrl = url, CRC = CrcUtil.CalcCrc(_cacheFile), FileSize = 11 };

            // This succeeds with nothing listening, because the content is copied from the cache.
            FactoryServerRequests.DownloadFile(serverFile, _target, "pump.ipt");
            Assert.Equal("cached pump", File.ReadAllText(Path.Combine(_target, "pump.ipt")));

            // A changed file on the server (another CRC) is fetched again; nothing listens there.
            serverFile.CRC = "0";
            // ThrowsAny accepts a WebException subtype, since the failure comes from the
            // connection attempt.
            Assert.ThrowsAny<WebException>(() => FactoryServerRequests.DownloadFile(serverFile, _target, "pump.ipt"));
        }

        [Fact]
        public void ANameLeavingTheTargetFolderIsRefusedBeforeAnythingIsWritten()
        {
            var serverFile = new ServerFileInfo { FileUrl = "http://127.0.0.1:9/x" };
            // Both a path that climbs out with .. and the target folder itself (.) are rejected
            // with ArgumentException.
            Assert.Throws<ArgumentException>(() => FactoryServerRequests.DownloadFile(serverFile, _target, Path.Combine("..", "x.ipt")));
            Assert.Throws<ArgumentException>(() => FactoryServerRequests.DownloadFile(serverFile, _target, "."));
            // The target folder was never made, so the name check runs before any directory or
            // file is created.
            Assert.False(Directory.Exists(_target));
        }

        /// <summary>
        /// Two lowercase hex characters per hash byte give 64 characters. This predicts the cache
        /// file name for a given URL.
        /// </summary>
        internal static string Sha256Hex(string text)
        {
            using (var sha = SHA256.Create())
            {
                var sb = new StringBuilder();
                foreach (var b in sha.ComputeHash(Encoding.UTF8.GetBytes(text))) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
