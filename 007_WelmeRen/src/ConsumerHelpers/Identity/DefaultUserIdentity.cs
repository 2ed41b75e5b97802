namespace ConsumerHelpers.Identity
{
    #region !!! Important - Copy this to a new file before making any edits !!!

    /// <summary>
    /// !!! Important - Copy this file, rename it and then implement it. Change the code in the constructor to create the desired implementation !!!
    /// </summary>

    #endregion
    using System;

    /// <summary>
    /// Template that reports a signed-out user: every profile getter returns null, the login checks
    /// return false, and the remaining members throw until replaced.
    /// </summary>
    public sealed class DefaultUserIdentity : IUserIdentity
    {
        #region Properties

        /// <summary>
        /// Gets the unique User ID
        /// </summary>
        public String UserId
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the full name of the user
        /// </summary>
        public String Name
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Gets the first name of the user
        /// </summary>
        public String FirstName
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the last name of the user
        /// </summary>
        public String LastName
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the email address of the logged in user
        /// </summary>
        public String Email
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Returns true if the user is logged in
        /// </summary>
        public bool IsLoggedIn
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true if login has expired
        /// </summary>
        public bool IsLoginExpired
        {
            // Throws rather than answering, so callers must check IsLoggedIn first; reading this
            // on the template always raises NotLoginException.
            get { throw new NotLoginException(); }
        }

        /// <summary>
        /// Determines if the user has a valid login
        /// </summary>
        public bool IsLoginValid
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the login expiry date - as the Login Provider sees it. This is an approximation since daylight savings and time zones are computed.
        /// The recommmendation is not to compute this but rather call IsLoginExpired and if its expired call Login() to attempt to log the user in.
        /// IsLoginExpired should always be accurate and its better not to depend on this
        /// </summary>
        /// <value>The login expiry date.</value>
        public DateTime LoginExpiryDate
        {
            // Throws on every read; callers should rely on IsLoginExpired instead of computing
            // from this date.
            get { throw new NotImplementedException(); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initiates to login against the Identity Management Service
        /// </summary>
        public bool Login()
        {
            // Both Login overloads and Logout throw, so the events below are never raised by this
            // template.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Initiates to login against the Identity Management Service
        /// </summary>
        public bool Login(IntPtr parentWindow)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Logs out the user from the Identity Management service
        /// </summary>
        public bool Logout()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// These events are declared only to satisfy IUserIdentity; the template only raises them
        /// through its private helpers, and nothing here calls those helpers.
        /// </summary>
        public event LoggedInHandler OnLoggedIn;
        public event LoggedOutHandler OnLoggedOut;
        public event AccountCreatedHandler OnAccountCreated;
        public event AboutToLogoutHandler OnAboutToLogout;

        /// <summary>
        /// This is called when the user has logged in
        /// </summary>
        private void OnUserLoggedIn()
        {
            // The null check skips raising when no handler is attached, which would otherwise
            // throw NullReferenceException.
            if (OnLoggedIn != null)
                OnLoggedIn();
        }

        /// <summary>
        /// This is called when the user has logged out
        /// </summary>
        private void OnUserLoggedOut()
        {
            if (OnLoggedOut != null)
                OnLoggedOut();
        }
        /// <summary>
        /// This is called when the user account has been created
        /// </summary>
        private void OnUserAccountCreated()
        {
            if (OnAccountCreated != null)
                OnAccountCreated();
        }

        /// <summary>
        /// Called right before logout is about to occur
        /// </summary>
        private void OnUserAboutToLogout()
        {
            // Must run before the logout itself, so subscribers can still read the profile.
            if (OnAboutToLogout != null)
                OnAboutToLogout();
        }

        #endregion
    }
}
