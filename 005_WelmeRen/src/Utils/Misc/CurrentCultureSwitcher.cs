/*
 * Switches the current thread's culture and UI culture to one named culture and restores both
 * captured originals on Dispose, so a using block scopes the change to that thread.
 */
using System;
using System.Globalization;
using System.Threading;

namespace WelmeRen.Utils.Misc
{
    /// <summary>
    /// Sets the thread's culture (and UI culture) for a using block; Dispose restores them.
    /// </summary>
    public sealed class CurrentCultureSwitcher : IDisposable
    {
        private readonly CultureInfo m_culture;
        private readonly CultureInfo m_uiCulture;

        public CurrentCultureSwitcher(string cultureName)
        {
            m_culture = Thread.CurrentThread.CurrentCulture;
            m_uiCulture = Thread.CurrentThread.CurrentUICulture;
            // An unknown culture name throws here, before either setting has changed, so nothing
            // needs restoring.
            var culture = new CultureInfo(cultureName);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = m_culture;
            Thread.CurrentThread.CurrentUICulture = m_uiCulture;
        }
    }
}
