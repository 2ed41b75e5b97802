namespace ConsumerHelpers.Identity
{
    using System;

    /// <summary>
    /// This provides a way for the owning external tool to connect to the AutoCAD Online
    /// user identity service and get profile data.
    /// </summary>
    public interface IUserIdentity
    {
        #region Properties

        /// <summary>
        /// Gets the unique User ID
        /// </summary>
        String UserId { get; }
        
        /// <summary>
        /// Gets the full name of the user
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Gets the first name of the user
        /// </summary>
        String FirstName { get; }

        /// <summary>
        /// Gets the last name of the user
        /// </summary>
        String LastName { get; }

        /// <summary>
        /// Gets the email address of the logged in user
        /// </summary>
        String Email { get; }

        /// <summary>
        /// Returns true if the user is logged in
        /// </summary>
        bool IsLoggedIn { get; }

        /// <summary>
        /// Returns true if the users login is expired.
        /// </summary>
        bool IsLoginExpired { get; }

        /// <summary>
        /// Returns true if the user has a valid login
        /// </summary>
        bool IsLoginValid { get; }

        /// <summary>
        /// Gets the login expiry date - as the Login Provider sees it. This is an approximation since daylight savings and time zones are computed.
        /// The recommmendation is not to compute this but rather call IsLoginExpired and if its expired call Login() to attempt to log the user in.
        /// IsLoginExpired should always be accurate and its better not to depend on this
        /// </summary>
        /// <value>The login expiry date.</value>
        DateTime LoginExpiryDate { get; }
        #endregion

        #region Methods

        /// <summary>
        /// Initiates to login against the Identity Management Service
        /// </summary>
        bool Login();

        /// <summary>
        /// Initiates to login against the Identity Management Service, 
        /// parentWindow is the window that will be the parent of any UI that displays
        /// </summary>
        bool Login(IntPtr parentWindow);

        /// <summary>
        /// Logs out the user from the Identity Management service
        /// </summary>
        bool Logout();

        #endregion

        #region Events

        /// <summary>
        /// Called when the user has logged in, after any dialogs have been completed
        /// </summary>
        event LoggedInHandler OnLoggedIn;
        
        /// <summary>
        /// Called when the user has logged out
        /// </summary>
        event LoggedOutHandler OnLoggedOut;

        /// <summary>
        /// Called when the user account has been created
        /// </summary>
        event AccountCreatedHandler OnAccountCreated;

        /// <summary>
        /// Called when the user is about to be logged out
        /// </summary>
        event AboutToLogoutHandler OnAboutToLogout;
        #endregion
    }


    /// <summary>
    /// Called when the user has logged in, after any dialogs have been completed
    /// </summary>
    public delegate void LoggedInHandler();

    /// <summary>
    /// Called when the user has logged out
    /// </summary>
    public delegate void LoggedOutHandler();

    /// <summary>
    /// Called when the user account has been created
    /// </summary>
    public delegate void AccountCreatedHandler();

    /// <summary>
    /// Called when the user is about to be logged out
    /// </summary>
    public delegate void AboutToLogoutHandler();

}
