namespace ConsumerHelpers.Identity
{
    /// <summary>
    /// General Utility methods for dealing with user identity.
    /// </summary>
    public static class UserIdentityExtension
    {
        /// <summary>
        /// Gets the users full name. Useful for any kind of greeting.
        /// </summary>
        /// <param name="userIdentity"></param>
        /// <returns></returns>
        public static string UserFullName(this IUserIdentity userIdentity)
        {
            // Null names format as empty text, so a user with no names gives a single space, and a
            // missing last name leaves a trailing space.
            return string.Format("{0} {1}", userIdentity.FirstName, userIdentity.LastName);
        }
    }
}
