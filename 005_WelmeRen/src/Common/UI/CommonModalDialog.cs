/*
 * Builds the shared modal dialog shell. The constructor lays out the OK/Cancel strip and binds
 * Enter and Escape to those buttons, and the two Show properties toggle the buttons. The load and
 * close overrides restore and save the window bounds. Persistence is switched on by
 * PersistWindowStateAttribute on the dialog's type. Bounds are kept per concrete type under HKCU,
 * as a Location value of the form left,top,width,height.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.Win32;

namespace WelmeRen.Common.UI
{
    /// <summary>
    /// Base of the modal WinForms dialogs: an OK and a Cancel button along the bottom, each
    /// shown or hidden by ShowOkButton / ShowCancelButton. A dialog class marked
    /// [PersistWindowState] gets its last location (and size) back, kept in the user registry.
    /// </summary>
    public class CommonModalDialog : Form
    {
        private const string WindowStateRegistryPath = @"Software\WelmeRen\WindowState";

        private readonly FlowLayoutPanel m_buttonPanel;
        private readonly Button m_okButton;
        private readonly Button m_cancelButton;

        public CommonModalDialog()
        {
            m_okButton = new Button { Name = "okButton", Text = "OK", DialogResult = DialogResult.OK };
            m_cancelButton = new Button { Name = "cancelButton", Text = "Cancel", DialogResult = DialogResult.Cancel };
            // With RightToLeft flow, the first control added sits at the right edge, so Cancel
            // ends up rightmost and OK to its left.
            m_buttonPanel = new FlowLayoutPanel
            {
                Name = "buttonPanel",
                Dock = DockStyle.Bottom,
                FlowDirection = FlowDirection.RightToLeft,
                AutoSize = true,
            };
            m_buttonPanel.Controls.Add(m_cancelButton);
            m_buttonPanel.Controls.Add(m_okButton);
            Controls.Add(m_buttonPanel);
            // Enter clicks OK and Escape clicks Cancel; because their DialogResult is set, either
            // click closes the modal dialog with that result.
            AcceptButton = m_okButton;
            CancelButton = m_cancelButton;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
        }

        public bool ShowOkButton
        {
            get { return m_okButton.Visible; }
            set { m_okButton.Visible = value; UpdateButtonPanel(); }
        }

        public bool ShowCancelButton
        {
            get { return m_cancelButton.Visible; }
            set { m_cancelButton.Visible = value; UpdateButtonPanel(); }
        }

        /// <summary>
        /// Hides the whole bottom strip when both buttons read as hidden, so the strip takes no
        /// room.
        /// </summary>
        private void UpdateButtonPanel()
        {
            m_buttonPanel.Visible = m_okButton.Visible || m_cancelButton.Visible;
        }

        /// <summary>
        /// GetCustomAttribute searches base classes too, so a subclass of a marked dialog also
        /// persists, under its own type name.
        /// </summary>
        private PersistWindowStateAttribute PersistState =>
            (PersistWindowStateAttribute)Attribute.GetCustomAttribute(GetType(), typeof(PersistWindowStateAttribute));

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var persist = PersistState;
            if (persist == null)
            {
                return;
            }
            using (var key = Registry.CurrentUser.OpenSubKey(WindowStateRegistryPath + "\\" + GetType().FullName))
            {
                if (key?.GetValue("Location") is string location)
                {
                    var values = Array.ConvertAll(location.Split(','), v => int.Parse(v, CultureInfo.InvariantCulture));
                    // Manual is needed, or the CenterParent start position set in the constructor
                    // would override the restored location. For "100,200,640,480" the dialog opens
                    // at (100,200), and at 640x480 unless LocationOnly is set.
                    StartPosition = FormStartPosition.Manual;
                    Location = new Point(values[0], values[1]);
                    if (!persist.LocationOnly && values.Length == 4)
                    {
                        Size = new Size(values[2], values[3]);
                    }
                }
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Bounds are saved only in the normal state, because a minimized or maximized window's
            // Left, Top, Width and Height are not the ones it should reopen with.
            if (PersistState != null && WindowState == FormWindowState.Normal)
            {
                using (var key = Registry.CurrentUser.CreateSubKey(WindowStateRegistryPath + "\\" + GetType().FullName))
                {
                    key.SetValue("Location", string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Left, Top, Width, Height));
                }
            }
            base.OnFormClosed(e);
        }
    }
}
