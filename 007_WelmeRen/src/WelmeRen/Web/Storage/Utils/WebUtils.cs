using System;
using System.Net;
using System.Threading;

namespace WelmeRen.Web.Storage.Utils
{
    public static class WebUtils
    {
        private const int MaxAttempts = 3;

        /// <summary>
        /// Runs the web call and returns its result; with retry, a call that got no answer from the server
        /// (a WebException other than an HTTP error status) is tried again, up to three times in all.
        /// </summary>
        public static object ExecuteWebMethod(Func<object> webMethod, bool retry)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    return webMethod();
                }
                catch (WebException ex)
                {
                    if (!retry || attempt >= MaxAttempts || ex.Status == WebExceptionStatus.ProtocolError)
                    {
                        throw;
                    }
                    Thread.Sleep(500 * attempt);
                }
            }
        }
    }
}
