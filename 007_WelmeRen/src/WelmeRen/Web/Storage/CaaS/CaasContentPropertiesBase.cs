namespace WelmeRen.Web.Storage.CaaS
{
    /// <summary>
    /// CaaS content properties base.
    /// </summary>
    public abstract class CaasContentPropertiesBase
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the language.
        /// </summary>
        /// <value>
        /// The language.
        /// </value>
        public string Language { get; set; }
    }

    /// <summary>
    /// CaaS family content properties.
    /// </summary>
    public class CaasFamilyProperties : CaasContentPropertiesBase
    {
        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the author id.
        /// </summary>
        /// <value>
        /// The author id.
        /// </value>
        public string AuthorId { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the author.
        /// </summary>
        /// <value>
        /// The author.
        /// </value>
        public string Author { get; set; }

        /// <summary>
        /// Gets or sets the owner.
        /// </summary>
        /// <value>
        /// The owner.
        /// </value>
        public string Owner { get; set; }

        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        /// <value>
        /// The category.
        /// </value>
        public string Category { get; set; }

        /// <summary>
        /// Gets or sets the collection id.
        /// </summary>
        /// <value>
        /// The collection id.
        /// </value>
        public string CollectionId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [use as default].
        /// </summary>
        /// <value>
        /// <c>true</c> if [use as default]; otherwise, <c>false</c>.
        /// </value>
        public bool UseAsDefault { get; set; }

        /// <summary>
        /// Gets or sets the availability.
        /// </summary>
        /// <value>
        /// The availability.
        /// </value>
        public CaasAvailabilityType Availability { get; set; }

        /// <summary>
        /// Gets or sets the visibility.
        /// </summary>
        /// <value>
        /// The visibility.
        /// </value>
        public string[] Visibility { get; set; }

        /// <summary>
        /// Gets or sets the list of product versions.
        /// </summary>
        /// <value>
        /// The list of product versions.
        /// </value>
        public string[] ProductVersions { get; set; }
    }

    /// <summary>
    /// CaaS payload content properties.
    /// </summary>
    public class CaasPayloadProperties : CaasContentPropertiesBase
    {
        /// <summary>
        /// Gets or sets the unit of measure.
        /// </summary>
        /// <value>
        /// The unit of measure.
        /// </value>
        public CaasMeasureType UnitOfMeasure { get; set; }

        /// <summary>
        /// Gets or sets the product code generation version.
        /// </summary>
        /// <value>
        /// The product code generation version.
        /// </value>
        public CaasProductVersion ProductVersion { get; set; }

        /// <summary>
        /// Gets or sets the parent ids.
        /// </summary>
        /// <value>
        /// The parent ids.
        /// </value>
        public string[] ParentIds { get; set; }
    }

    /// <summary>
    /// CaaS collection content properties.
    /// </summary>
    public class CaasCollectionProperties : CaasContentPropertiesBase
    {
        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the owner.
        /// </summary>
        /// <value>
        /// The owner.
        /// </value>
        public string Owner { get; set; }
    }

    /// <summary>
    /// CaaS comment content properties.
    /// </summary>
    public class CaasCommentProperties : CaasContentPropertiesBase
    {
        /// <summary>
        /// Gets or sets the parent id.
        /// </summary>
        /// <value>
        /// The parent id.
        /// </value>
        public string ParentId { get; set; }

        /// <summary>
        /// Gets or sets the rating.
        /// </summary>
        /// <value>
        /// The rating.
        /// </value>
        public double Rating { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [rating specified].
        /// </summary>
        /// <value>
        /// <c>true</c> if [rating specified]; otherwise, <c>false</c>.
        /// </value>
        public bool RatingSpecified { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the author.
        /// </summary>
        /// <value>
        /// The author.
        /// </value>
        public string Author { get; set; }

        /// <summary>
        /// Gets or sets the author id.
        /// </summary>
        /// <value>
        /// The author id.
        /// </value>
        public string AuthorId { get; set; }

        /// <summary>
        /// Gets or sets the publish status.
        /// </summary>
        /// <value>
        /// The publish status.
        /// </value>
        public string PublishStatus { get; set; }
    }
}
