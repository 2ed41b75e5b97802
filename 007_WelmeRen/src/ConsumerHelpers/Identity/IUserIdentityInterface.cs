using System;

namespace ConsumerHelpers.Identity
{
    /// <summary>
    /// Represents the Identity interface.
    /// </summary>
    public interface IUserIdentity
    {
        /// <summary>
        /// The signed-in user's id.
        /// </summary>
        string UserId
        {
            get;
        }

        string Name
        {
            get;
        }

        string FirstName
        {
            get;
        }

        string LastName
        {
            get;
        }

        string Email
        {
            get;
        }

        /// <summary>
        /// IsLoggedIn, IsLoginExpired and IsLoginValid are three separate states.
        /// </summary>
        bool IsLoggedIn
        {
            get;
        }

        bool IsLoginExpired
        {
            get;
        }

        bool IsLoginValid
        {
            get;
        }

        /// <summary>
        /// Gets datetime when Login expires.
        /// </summary>
        DateTime LoginExpiryDate { get;}
        /// <summary>
        /// Both Login overloads return whether sign-in succeeded.
        /// </summary>
        bool Login();

        /// <summary>
        /// parentWindow is the owner window handle for the login UI.
        /// </summary>
        bool Login(IntPtr parentWindow);

        /// <summary>
        /// Returns whether sign-out succeeded.
        /// </summary>
        bool Logout();

        /// <summary>
        /// Event raised when the login is successful
        /// </summary>
        event LoggedInHandler OnLoggedIn;

        /// <summary>
        /// Event raised when the user is logged out
        /// </summary>
        event LoggedOutHandler OnLoggedOut;

        /// <summary>
        /// Event raised when the new account is created
        /// </summary>
        event AccountCreatedHandler OnAccountCreated;

        /// <summary>
        /// Event raised before the user is logged out
        /// </summary>
        event AboutToLogoutHandler OnAboutToLogout;
    }
}
