/*
 * Shows a delayed hover popup that lists name/value rows in a flow-document table, with links in
 * values opened through the system shell. Show arms a one-shot show timer, and its tick opens the
 * popup and then, directly or through a second timer, appends the cached second-level rows sorted
 * by name. Hide does not close at once: it starts a 200 ms timer that closes the popup only once
 * the pointer has left it. Clear stops all three timers and drops every row, so a caller can
 * refill the same instance for the next target.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using WelmeRen.Core.Misc.WinAPI;
using WelmeRen.Core.Properties;
using WelmeRen.Utils.Misc;

namespace WelmeRen.Core.Wpf.Controls
{
    public partial class AnnotationPopup : Popup
    {
        private System.Drawing.Point Position { get; set; }
        private bool m_bShow2nd;
        /// <summary>
        /// Delays are kept as numbers so that a zero delay can skip its timer entirely and act at
        /// once.
        /// </summary>
        private double m_timerDelay;
        private double m_2ndTimerDelay;
        private DispatcherTimer m_showTimer;
        private DispatcherTimer m_show2ndTimer;
        private DispatcherTimer m_hideTimer;
        /// <summary>
        /// Second-level rows are only cached here until Show2ndLevelProperties appends them to the
        /// table.
        /// </summary>
        private List<KeyValuePair<string, string>> m_secondLevelProperties = new List<KeyValuePair<string, string>>();

        internal AnnotationPopup(bool bShow2nd, int showDelay, int show2ndDelay)
        {
            InitializeComponent();
            m_bShow2nd = bShow2nd;
            m_timerDelay = showDelay;
            m_2ndTimerDelay = show2ndDelay;
            m_showTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(showDelay)
            };
            m_showTimer.Tick += showTimer_Tick;
            m_show2ndTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(show2ndDelay)
            };
            m_show2ndTimer.Tick += show2ndTimer_Tick;
            m_hideTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(200)
            };
            // The hide timer runs at a fixed 200 ms and is not changed by UpdateShowTimers.
            m_hideTimer.Tick += hideTimer_Tick;
        }

        public void UpdateShowTimers(bool bShow2nd, int showDelay, int show2ndDelay)
        {
            m_bShow2nd = bShow2nd;
            m_timerDelay = showDelay;
            m_2ndTimerDelay = show2ndDelay;
            m_showTimer.Interval = TimeSpan.FromMilliseconds(showDelay);
            m_show2ndTimer.Interval = TimeSpan.FromMilliseconds(show2ndDelay);
        }

        /// <summary>
        /// After the popup opens, its native window is resized to the control's Width and Height,
        /// keeping the current left and top from GetWindowRect; if that call fails, nothing is
        /// changed.
        /// </summary>
        protected override void OnOpened(EventArgs e)
        {
            HwndSource source = PresentationSource.FromVisual(Child) as HwndSource;
            nint handle = source.Handle;
            if (NativeMethods.GetWindowRect(handle, out RECT myRect))
                NativeMethods.SetWindowPos(handle, new IntPtr(-2),
                    myRect.left, myRect.top, (int)Width, (int)Height, 26u);
        }

        public void Show(System.Drawing.Point pos)
        {
            Position = pos;
            // With a zero show delay the popup opens right away, and the cached rows are added
            // either now (zero second delay) or when the second timer fires.
            if (m_timerDelay == 0)
            {
                if (m_2ndTimerDelay == 0)
                    Show2ndLevelProperties();
                else
                    m_show2ndTimer.Start();

                IsOpen = true;
            }
            else
            {
                m_showTimer.Start();
            }
        }

        public void Hide()
        {
            // An open popup is closed only through the hide timer, which gives the pointer time to
            // move into it; a popup not yet open just has its pending show cancelled.
            if (IsOpen)
            {
                m_hideTimer.Start();
            }
            else
            {
                m_showTimer.Stop();
                m_show2ndTimer.Stop();
            }
        }

        public void Clear()
        {
            m_showTimer.Stop();
            m_show2ndTimer.Stop();
            m_hideTimer.Stop();
            IsOpen = false;
            m_secondLevelProperties.Clear();
            table.RowGroups.Clear();
        }

        private void link_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // The URI is handed to the shell, and the popup closes only when the launch
                // succeeds; a failure shows the exception message instead.
                System.Diagnostics.Process.Start(e.Uri.ToString());
                IsOpen = false;
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, Resource.PopupURLLaunchErrorCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #region private slots

        private void showTimer_Tick(object sender, System.EventArgs e)
        {
            // Stopping first makes each Show produce a single tick.
            m_showTimer.Stop();
            if (m_bShow2nd)
            {
                if (m_2ndTimerDelay == 0)
                    Show2ndLevelProperties();
                else
                    m_show2ndTimer.Start();
            }
            IsOpen = true;
        }

        private void show2ndTimer_Tick(object sender, System.EventArgs e)
        {
            m_show2ndTimer.Stop();
            Show2ndLevelProperties();
        }

        private void hideTimer_Tick(object sender, System.EventArgs e)
        {
            // While the pointer is over the popup the timer keeps running, so the check repeats
            // every 200 ms until the pointer leaves.
            if (!this.IsMouseOver)
            {
                m_hideTimer.Stop();
                IsOpen = false;
            }
        }

        #endregion

        #region public function
        public string Title
        {
            get
            {
                return title.Text;
            }
            set
            {
                title.Text = value;
            }
        }

        public void AddProperty(string name, string value, bool bCheckMarkDown = false)
        {
            // Each row goes in its own TableRowGroup, and its value cell is built by
            // HyperLinkParseUtil with link_RequestNavigate attached, so any links it makes open
            // through that handler.
            TableRow row = new TableRow();
            row.Cells.Add(new TableCell(new Paragraph(new Run(name))));
            row.Cells.Add(new TableCell(HyperLinkParseUtil.ProcessTextForURLs(value, link_RequestNavigate, bCheckMarkDown)));
            TableRowGroup group = new TableRowGroup();
            group.Rows.Add(row);
            table.RowGroups.Add(group);
        }

        public void Cache2ndLevelProperty(string name, string value)
        {
            m_secondLevelProperties.Add(new KeyValuePair<string, string>(name, value));
        }

        private void Show2ndLevelProperties()
        {
            // OrderBy is stable, so equal names keep their cached order; for example, cached ("b",
            // x) and ("a", y) are appended as a then b, after the rows already added.
            m_secondLevelProperties = m_secondLevelProperties.OrderBy(x => x.Key).ToList();
            foreach (var item in m_secondLevelProperties)
                AddProperty(item.Key, item.Value, true);
        }


        #endregion



    }
}
