using System;
using System.Windows.Forms;

namespace WelmeRen.Utils.WinForms
{
    /// <summary>
    /// A tool strip that can act on the first click into an inactive window (ClickThrough);
    /// a plain tool strip only activates the window with that click.
    /// </summary>
    public class ToolStripEx : ToolStrip
    {
        private const int WM_MOUSEACTIVATE = 0x21;
        private const int MA_ACTIVATE = 1;
        private const int MA_ACTIVATEANDEAT = 2;

        public bool ClickThrough { get; set; }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (ClickThrough && m.Msg == WM_MOUSEACTIVATE && m.Result == (IntPtr)MA_ACTIVATEANDEAT)
            {
                m.Result = (IntPtr)MA_ACTIVATE;
            }
        }
    }

    /// <summary>
    /// A tool strip text box that, with StretchToFit, takes the width its tool strip has left.
    /// </summary>
    public class ToolStripTextBoxEx : ToolStripTextBox
    {
        public bool StretchToFit { get; set; }

        public override System.Drawing.Size GetPreferredSize(System.Drawing.Size constrainingSize)
        {
            var size = base.GetPreferredSize(constrainingSize);
            ToolStrip owner = Owner;
            if (!StretchToFit || owner == null || owner.Orientation == Orientation.Vertical)
            {
                return size;
            }
            int width = owner.DisplayRectangle.Width - Margin.Horizontal;
            foreach (ToolStripItem item in owner.Items)
            {
                if (item != this && item.Visible && !item.IsOnOverflow)
                {
                    width -= item.Width + item.Margin.Horizontal;
                }
            }
            return new System.Drawing.Size(Math.Max(width, size.Width), size.Height);
        }
    }
}
