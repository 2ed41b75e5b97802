using System;
using System.Windows.Input;

namespace WelmeRen.Core.Misc
{
    /// <summary>
    /// Shows the wait cursor for a using block; Dispose restores the cursor before it.
    /// </summary>
    public sealed class WaitCursor : IDisposable
    {
        private readonly Cursor m_previous;

        public WaitCursor()
        {
            m_previous = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = m_previous;
        }
    }
}
