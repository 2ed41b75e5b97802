using WelmeRen.Utils;

namespace WelmeRen.Web.Storage.Data
{
    /// <summary>
    /// Pairs a cloud id with a path; both are set once, at construction.
    /// </summary>
    [ReviewedByUnitTest]
    public class ResourceId
    {
        #region Properties
        /// <summary>
        /// Gets the cloud id.
        /// </summary>
        public string CloudId { get; private set; }

        /// <summary>
        /// Gets the path.
        /// </summary>
        public string Path { get; private set; }

        #endregion

        #region Void functions
        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceId" /> class.
        /// </summary>
        /// <param name="cloudId">The cloud id.</param>
        /// <param name="path">The path.</param>
        public ResourceId(string cloudId, string path)
        {
            // Neither value is checked, so either can be null.
            this.CloudId = cloudId;
            this.Path = path;
        }
        #endregion
    }
}
