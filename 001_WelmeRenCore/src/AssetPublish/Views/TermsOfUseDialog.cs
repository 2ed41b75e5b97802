using WelmeRen.Common.UI;
using WelmeRen.Core.AssetService.Utility;
using WelmeRen.Common.Utility;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace WelmeRen.Core.AssetPublish.Views
{
    // This class is used to show the terms of use. It contains a WebBrowser control and 
    // passes the event of this control to outside.
    [PersistWindowState(LocationOnly = true)]
    public class TermsOfUseDialog : CommonModalDialog
    {
        /// <summary>
        /// This event is rised when the user navigates the web browser, just like the corresponding
        /// event of the web browser control.
        /// </summary>
        public event EventHandler<WebBrowserNavigatingEventArgs> Navigating;

        /// <summary>
        /// This event is rised after the user has navigated the web browser, just like the corresponding
        /// event of the web browser control.
        /// </summary>
        public event EventHandler<WebBrowserNavigatedEventArgs> Navigated;

        /// <summary>
        /// This event is rised when a document completes loading in the WebBrowser control. Please
        /// refer to WebBrowserDocumentCompleted event for detail information.
        ///  </summary>
        public event EventHandler<WebBrowserDocumentCompletedEventArgs> LoadCompleted;

        // Required for designer support - this method cannot be in an #ifdef section. 
        // Do not use code to manipulate Controls collection in this method.
        private IContainer components = null;
        // A System.Windows.Forms.WebBrowser control
        private WebBrowser m_webBrowser = null;

        /// <summary>
        /// The default constructor
        /// </summary>
        public TermsOfUseDialog()
        {
            InitializeComponent();
            // Handlers are attached only after InitializeComponent, because m_webBrowser is null
            // until it runs.
            m_webBrowser.Navigating += new WebBrowserNavigatingEventHandler(WebBrowserNavigating);
            m_webBrowser.Navigated += new WebBrowserNavigatedEventHandler(WebBrowserNavigated);
            m_webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(
                WebBrowserLoadCompleted);
        }

        /// <summary>
        /// Another constructor with one parameter
        /// </summary>
        public TermsOfUseDialog(string userId)
            : this()
        {
            // This runs after this(), so the browser exists and the handlers are already attached
            // when the URL is set.
            m_webBrowser.Url = TermsOfUseUtil.GetTermsOfUseUrl(userId);
        }

        /// <summary>
        /// The event handler of the WebBrowserNavigating event it then calls the outside delegate to 
        /// deliver this event to others
        /// </summary>
        private void WebBrowserNavigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // The sender passed on is the WebBrowser, not the dialog. Without subscribers the
            // event is dropped, and the same holds for Navigated and LoadCompleted.
            if (this.Navigating != null)
            {
                Navigating(sender, e);
            }
        }
        
        /// <summary>
        /// The method is to handle WebBrowserNavigated event of the WebBrowser control. It will call
        /// the outside delegate to deliver this event to others
        /// </summary>
        private void WebBrowserNavigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            if (Navigated != null)
            {
                Navigated(sender, e);
            }
        }

        /// <summary>
        /// The handler of the DocumentCompleted event of the WebBrowser control 
        /// </summary>
        private void WebBrowserLoadCompleted(Object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (LoadCompleted != null)
            {
                LoadCompleted(sender, e);
            }
        }
        
        /// <summary>
        /// Releases the resources used by the dialog
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here. The WebBrowser is in Controls, which
            // the base form disposes along with the dialog.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        // Required method for Designer support - do not modify the contents of this method with the 
        // code editor.
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TermsOfUseDialog));
            this.m_webBrowser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // m_webBrowser
            // 
            resources.ApplyResources(this.m_webBrowser, "m_webBrowser");
            this.m_webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.m_webBrowser.Name = "m_webBrowser";
            this.m_webBrowser.ScrollBarsEnabled = false;
            this.m_webBrowser.WebBrowserShortcutsEnabled = false;
            // 
            // TermsOfUseDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_webBrowser);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "TermsOfUseDialog";
            this.ShowCancelButton = false;
            this.ShowIcon = true;
            this.ShowOkButton = false;
            this.Controls.SetChildIndex(this.m_webBrowser, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
