using System.Windows.Forms;

namespace WelmeRen.Common.UI
{
    public static class DockableWindowChildAdapter
    {
        /// <summary>
        /// Fits a form placed into a host's dockable window (a container control) to it: no
        /// border of its own, filling the container. A form that stands alone is left as it is.
        /// </summary>
        public static void AdaptToDockableWindow(Form form)
        {
            if (form.TopLevel || form.Parent == null)
            {
                return;
            }
            form.FormBorderStyle = FormBorderStyle.None;
            form.Dock = DockStyle.Fill;
        }
    }
}
