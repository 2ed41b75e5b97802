/*
 * Hosts guide pages in an embedded web browser and drives it from the toolbar buttons and search
 * box. Navigation is intercepted: "ext" links go to handlers registered per host, and http/https
 * links open in the default browser instead of inside the window. A search scans the folder above
 * the home page's directory, writes the results as a numbered temporary HTML page in a
 * "GuideSearch" temp folder, and navigates to it. Every .htm file in that folder is deleted
 * whenever the home page changes and when the form closes. HomePage must be set before searching,
 * because the search paths are derived from it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using System.IO;
using WelmeRen.Core.Misc;
using WelmeRen.Common.UI;

namespace WelmeRen.Core.Guidance
{
    /// <summary>
    /// A window to display guide content.
    /// </summary>
    public partial class GuideWindow : Form
    {
        /// <summary>
        /// Initializes a new instance of the GuideWindow class.
        /// </summary>
        public GuideWindow()
        {
            // InitializeComponent has to run first, since it creates webBrowserGuide; the two
            // handlers then keep the back and forward buttons enabled in step with the browser
            // history.
            InitializeComponent();
            webBrowserGuide.CanGoBackChanged += webBrowserGuide_CanGoBackChanged;
            webBrowserGuide.CanGoForwardChanged += webBrowserGuide_CanGoForwardChanged;
        }

        /// <summary>
        /// Raises the native <see cref="Form.Closed"/> event.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Deletes every .htm file in the search folder, including result pages written earlier
            // by any window that shares it.
            CleanSearchPages();
        }

        /// <summary>
        /// Raises the native <see cref="Form.Load"/> event.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            DockableWindowChildAdapter.AdaptToDockableWindow(this);
        }      

        /// <summary>
        /// Registers an object to handle clicks on guide links from a certain source (host)
        /// </summary>
        /// <param name="host"></param>
        /// <param name="guideInterface"></param>
        public void RegisterExternalLinkHandler(string host, IGuideLinkHandler guideInterface)
        {
            // Assigning through the indexer replaces any earlier handler for the same host, and
            // hosts are matched case-insensitively because of the dictionary's comparer.
            m_externalLinkHandlers[host] = guideInterface;
        }

        private const string LinkSeparator = "<br/><br/>";     
        private const string SearchLinkCode = "<a class=\"lnk\" href=\"{0}\">{1}</a>";
        /// <summary>
        /// CreateSearchPageFile replaces $$PATH$ with the parent of the home page directory, so the
        /// stylesheet must sit in that folder, and replaces $$LINKS$ with the joined result links.
        /// </summary>
        private const string SearchPageTemplate = @"<html>
<head>
    <title>Search Results</title>
    <link href=""$$PATH$\cpm.css"" type=""text/css"" rel=""Stylesheet"" />
</head>

<body>
    <div class=""head-text"">
        <span>Search</span></div>
    <p>Results:</p>
    <p>$$LINKS$</p>
  </body>
</html>";

        Uri _homePage;
        Dictionary<string, IGuideLinkHandler> m_externalLinkHandlers = new Dictionary<string, IGuideLinkHandler>(StringComparer.OrdinalIgnoreCase);

        #region Properties

        /// <summary>
        /// Gets or sets the landing page of the Guide.
        /// </summary>
        public Uri HomePage
        {
            get { return _homePage; }
            set { _homePage = value; HomePageChanged(); }
        }

        DirectoryInfo HomePageDirectory
        {
            get { return new DirectoryInfo(Path.GetDirectoryName(_homePage.LocalPath)); }
        }

        void HomePageChanged()
        {
            webBrowserGuide.Url = _homePage;
            // Both buttons start disabled for the new page; the CanGoBackChanged and
            // CanGoForwardChanged handlers enable them again once the history allows.
            backButton.Enabled = forwardButton.Enabled = false;
            CleanSearchPages();
        }

        /// <summary>
        /// Gets or sets a value indicating whether to a button to refresh the
        /// web content is shown.
        /// </summary>
        public bool AllowRefresh
        {
            get { return refreshButton.Visible; }
            set { refreshButton.Visible = value; }
        }

        #endregion

        #region Event Handling

        #region Guide WebBrowser Most of the event handling code is done here

        private void webBrowserGuide_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // Any other scheme, such as file, is not cancelled and loads in the embedded browser.
            switch (e.Url.Scheme)
            {
                // Handles the known links
                case "ext":
                    IGuideLinkHandler guideInterface;
                    // check if the host has been registered to get called on its own
                    if (m_externalLinkHandlers.TryGetValue(e.Url.Host, out guideInterface))
                    {
                        guideInterface.ExternalLinkClicked(e.Url.LocalPath);
                    }
                    // The navigation is cancelled even when no handler is registered, so a link to
                    // an unknown ext host simply does nothing.
                    e.Cancel = true;
                    break;

                // Opens web links in the default browser
                case "http":
                case "https":
                    // Cancelling after Process.Start keeps the web page from also loading inside
                    // the guide window.
                    Process.Start(e.Url.AbsoluteUri);
                    e.Cancel = true;
                    break;
            }
        }

        #endregion

        #region Button Click Events

        void DoSearch(string searchText)
        {
            var search = new HtmlFileSearch(HomePageDirectory.Parent);
            var results = search.DoSearch(searchText);

            var resultText = new StringBuilder();
            foreach (var result in results)
            {
                // Add link separator if there were previous links
                if (resultText.Length > 0)
                    resultText.AppendLine(LinkSeparator);
                // Each link points at the result file's full path and shows the excerpt as its
                // text.
                resultText.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, SearchLinkCode, result.File.FullName, result.Excerpt);
            }

            var searchPageFile = CreateSearchPageFile(resultText.ToString());
            webBrowserGuide.Navigate(searchPageFile.FullName);
        }

        FileInfo CreateSearchPageFile(string resultText)
        {
            string spath = GetNextSearchPageFilePath();

            var text = SearchPageTemplate;
            text = text.Replace("$$PATH$", HomePageDirectory.Parent.FullName);
            text = text.Replace("$$LINKS$", resultText);
            File.WriteAllText(spath, text, Encoding.UTF8);

            return new FileInfo(spath);
        }

        DirectoryInfo GetSearchFileDirectory(bool createIfDoesntExist)
        {
            var result = new DirectoryInfo(Path.Combine(PathUtilities.GetFactoryTempPath(), "GuideSearch"));
            if (createIfDoesntExist && !result.Exists)
                result.Create();

            return result;
        }

        string GetNextSearchPageFilePath()
        {
            var dir = GetSearchFileDirectory(createIfDoesntExist: true);

            // Probes 1.htm, 2.htm and so on, and returns the first name not yet in the folder;
            // with 1.htm and 2.htm present it returns 3.htm.
            int i = 1;
            string testName = null;
            while (true)
            {
                testName = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.htm", i++);
                if (dir.GetFiles(testName).Length == 0)
                    break;
            }

            return Path.Combine(dir.FullName, testName);
        }

        void CleanSearchPages()
        {
            // Passing false avoids creating the folder only to find it empty.
            var dir = GetSearchFileDirectory(createIfDoesntExist: false);
            if (!dir.Exists)
                return;

            // Delete all temp html files
            foreach (var file in dir.GetFiles("*.htm"))
                file.Delete();
        }

        private void searchTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // In KeyPress the Enter key arrives as '\r', so pressing Enter searches just as the
            // search button does.
            if (e.KeyChar == '\r')
                DoSearch(searchTextBox.Text);
        }

        void webBrowserGuide_CanGoForwardChanged(object sender, EventArgs e)
        {
            forwardButton.Enabled = webBrowserGuide.CanGoForward;
        }

        void webBrowserGuide_CanGoBackChanged(object sender, EventArgs e)
        {
            backButton.Enabled = webBrowserGuide.CanGoBack;
        }

        private void backButton_Click(object sender, EventArgs e)
        {
            webBrowserGuide.GoBack();
        }

        private void forwardButton_Click(object sender, EventArgs e)
        {
            webBrowserGuide.GoForward();
        }

        private void homeButton_Click(object sender, EventArgs e)
        {
            // Unlike setting HomePage, this keeps the browser history and leaves the search pages
            // in place.
            webBrowserGuide.Navigate(HomePage);
        }

        private void refreshButton_Click(object sender, EventArgs e)
        {
            // Completely reloads the page and ignores any cached copy, so edited guide files show
            // their current content.
            webBrowserGuide.Refresh(WebBrowserRefreshOption.Completely);
        }

        private void searchButton_Click(object sender, EventArgs e)
        {
            DoSearch(searchTextBox.Text);
        }

        #endregion

        #endregion



    }
}
