using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Diagnostics;
using System.Text;
using System.Windows;
using WelmeRen.Core.AssetPublish.Views;
using WelmeRen.Core.Main;
using WelmeRen.Core.Properties;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Web.Storage.CaaS;

namespace WelmeRen.Core.AssetService.Utility
{
    /// <summary>
    /// Checks and prompts for acceptance of the online terms of use. All URLs are built on Host, so
    /// the cancel and continue URLs the dialog navigates to must match the ones built here.
    /// </summary>
    public static class TermsOfUseUtil
    {
        private const string _termsOfUseRelativeUrl = "TermsOfUse?";
        private const string _termsOfUseCheckRelativeUrl = "TermsOfUse/UserInfo?";
        private const string _cancelRelativeUrl = "cancel";
        private const string _continueRelativeUrl = "continue";
        private const string _userIdName = "userid";
        private const string _langName = "lang";
        private static string Host
        {
            get { return string.Format(CultureInfo.InvariantCulture, "http://{0}/", NitrogenService.AssetManagerHost); }
        }
       /// <summary>
       /// Checks whether given user id has accepted terms of use or not 
       /// </summary>
        public static bool IsTermsOfUseAccepted(string userId)
        {
            WebRequest request = WebRequest.Create(GetTermsOfUseCheckUrl(userId));
            try
            {
                using (WebResponse response = request.GetResponse())
                {
                    string responseString;
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        responseString = reader.ReadToEnd();
                    }
                    
                    // The value is the text after the name and one more character (the colon), up
                    // to the next comma or closing brace. For example, "Accepted":true, gives "true". Only
                    // WebException is caught here, so a FormatException from Parse reaches the
                    // caller.
                    return Boolean.Parse(GetTermFromJsonString(responseString, "\"Accepted\""));
                }
            }
            catch (WebException)
            {
                Trace.WriteLine("--- Failed to check whether user has accepted terms of use ---");
            }

            // A failed request counts as not accepted.
            return false;
            
        }

        /// <summary>
        /// A reachability check only: any response counts and its content is ignored. GetResponse
        /// throws WebException for HTTP error statuses, so those count as unreachable.
        /// </summary>
        public static bool CanAcessToHost(string userId)
        {
            WebRequest request = WebRequest.Create(GetTermsOfUseCheckUrl(userId));
            try
            {
                using (WebResponse response = request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException)
            {
            }

            return false;

        }

        static bool userAcceptedTerms = false;

        // We need -lock object to control a potential race condition.  To test it, make
        // sure user hasn't accepted the TOU (since nothing happens otherwise) and sign
        // out and sign in immediately after the TOU popup appears
        private static object _lock = new object();

        public static bool PromptUserToAcceptTermsOfUse(string userID)
        {
            // If we were called twice in two different threads because the two signin methods
            // are nearly simultaneous, then we should only show the Terms of Use dialog once.
            lock (_lock)
            {
               
                // Reset before the dialog opens, so closing it without reaching the cancel or
                // continue URL returns false, and a second caller never sees an earlier answer.
                userAcceptedTerms = false;

                if (CanAcessToHost(userID))
                {
                    ShowTermsOfUseDialog(userID);
                }
                else
                {
                    FactoryCore.DialogService.ShowMessageBox(null,
                        Resource.IDS_CLOUD_DOWNLOAD_FAILED,
                        Resource.IDS_CLOUD_DOWNLOAD_FAILED_CAPTION,
                        MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }

                return userAcceptedTerms;
            }
        }

        static TermsOfUseDialog termsOfUseDialog;

        /// <summary>
        /// The dialog is kept in a static field so TermsOfUseNavigating can close it. ShowDialog
        /// blocks until then, and the handler is detached before Dispose.
        /// </summary>
        static private void ShowTermsOfUseDialog(string userID)
        {
            termsOfUseDialog = new TermsOfUseDialog(userID);
            termsOfUseDialog.Navigating += TermsOfUseNavigating;
            termsOfUseDialog.ShowDialog();
            termsOfUseDialog.Navigating -= TermsOfUseNavigating;
            termsOfUseDialog.Dispose();

            termsOfUseDialog = null;
        }

        static private void TermsOfUseNavigating(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
        {
            // Any other navigation, such as the terms page itself, is let through. Only the cancel
            // and continue URLs end the dialog.
            if (e.Url != CancelTermsOfUseUrl && e.Url != AcceptTermsOfUseUrl)
                return;

            userAcceptedTerms = e.Url == AcceptTermsOfUseUrl;
            termsOfUseDialog.Close();
        }

        /// <summary>
        /// The name match ignores case. For {"Accepted":true,"X":1} with the 10-character name
        /// "Accepted" in quotes, the match is at 1, the start is 1+10+1=12, the next comma is at
        /// 16, and the result is "true". Spaces after the colon stay in the result.
        /// </summary>
        private static string GetTermFromJsonString(string jsonString, string termName)
        {
            int nameStartPosition = jsonString.IndexOf(termName, StringComparison.OrdinalIgnoreCase);
            if (nameStartPosition < 0)
                return string.Empty;
            
            nameStartPosition = nameStartPosition + termName.Length + 1;

            int nameEndPosition = jsonString.IndexOfAny(new[] { ',', '}' }, nameStartPosition);

            if (nameEndPosition < 0)
                nameEndPosition = jsonString.Length;
            
            return jsonString.Substring(nameStartPosition, nameEndPosition - nameStartPosition);
        }

        internal static Uri GetTermsOfUseCheckUrl(string userId)
        {
            StringBuilder builder = new StringBuilder(Host);
            builder.Append(_termsOfUseCheckRelativeUrl);
            // userId is appended as is, so it must already be valid in a query string.
            builder.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}", _userIdName, userId);

            return new Uri(builder.ToString());
        }

        public static Uri GetTermsOfUseUrl(string userId)
        {
            StringBuilder builder = new StringBuilder(Host);
            builder.Append(_termsOfUseRelativeUrl);
            builder.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}&", _userIdName, userId);
            builder.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}", _langName, AssetConfiguration.LanguageName);
            return new Uri(builder.ToString());
        }

        public static Uri CancelTermsOfUseUrl
        {
            get{ return new Uri(Host + _cancelRelativeUrl); }
        }

        public static Uri AcceptTermsOfUseUrl
        {
            get { return new Uri(Host + _continueRelativeUrl); }
        }
    }
}
