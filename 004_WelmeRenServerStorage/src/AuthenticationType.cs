namespace WelmeRen.Server.Storage
{
    /// <summary>
    /// Describes whether web requests are signed.
    /// </summary>
    public enum AuthenticationType
    {
        /// <summary>
        /// When doing a web request, request headers aren't added.
        /// </summary>
        None = 0,

        /// <summary>
        /// Requests must be signed; failing to prepare a signed request is an error.
        /// </summary>
        MustSign = 1,

        /// <summary>
        /// Requests are signed when possible and otherwise sent unsigned.
        /// </summary>
        SignIfPossible = 2,

        /// <summary>
        /// Requests for private preview materials; they must be signed.
        /// </summary>
        Materials = MustSign,

        /// <summary>
        /// The same as None.
        /// </summary>
        NoAuthentication = None
    }

}
