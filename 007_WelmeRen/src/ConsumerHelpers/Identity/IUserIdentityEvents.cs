namespace ConsumerHelpers.Identity
{
    /// <summary>
    /// Handler to processing logged in action.
    /// </summary>
    public delegate void LoggedInHandler();

    /// <summary>
    /// Handler to processing logged out action.
    /// </summary>
    public delegate void LoggedOutHandler();

    /// <summary>
    /// Event raised when a new account is created
    /// </summary>
    public delegate void AccountCreatedHandler();

    /// <summary>
    /// Event raised before user is logged out
    /// </summary>
    public delegate void AboutToLogoutHandler();
}
