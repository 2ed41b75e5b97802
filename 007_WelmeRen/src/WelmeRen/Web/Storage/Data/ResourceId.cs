using WelmeRen.Utils;

namespace WelmeRen.Web.Storage.Data
{
    /// <summary>
    /// The id of a stored folder or file, used as a value; Null holds no id.
    /// </summary>
    [ReviewedByUnitTest]
    public struct ResourceId
    {
        public static readonly ResourceId Null = new ResourceId(null);

        #region Properties
        /// <summary>
        /// Gets the id.
        /// </summary>
        public string Value { get; private set; }

        /// <summary>
        /// True when no id is held.
        /// </summary>
        public bool IsNull
        {
            get { return string.IsNullOrEmpty(Value); }
        }

        #endregion

        #region Void functions
        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceId" /> struct.
        /// </summary>
        /// <param name="value">The id.</param>
        public ResourceId(string value)
            : this()
        {
            // The value is not checked, so it can be null.
            this.Value = value;
        }
        #endregion

        public static implicit operator string(ResourceId id)
        {
            return id.Value;
        }

        public static implicit operator ResourceId(string value)
        {
            return new ResourceId(value);
        }

        public static bool operator ==(ResourceId left, ResourceId right)
        {
            return left.Value == right.Value;
        }

        public static bool operator !=(ResourceId left, ResourceId right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is ResourceId && this == (ResourceId)obj;
        }

        public override int GetHashCode()
        {
            return Value == null ? 0 : Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
