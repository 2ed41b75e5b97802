/*
 * Checks that UseNotifyPropertyChangedSwitcher turns property-change notifications off or on for
 * the span of a using block. When the block ends, the setting that held before it comes back, and
 * this also holds when blocks are nested. The help address is also checked to be an absolute web
 * URL.
 */
using System;
using System.Collections.Generic;
using WelmeRen.Utils.Misc;
using WelmeRen.Utils.Wpf.MvvmFoundation;
using Xunit;

namespace WelmeRen.Tests.Utils
{
    public class NotifyAndHelpTests
    {
        private class Observed : ObservableObject
        {
            private string m_name;

            public string Name
            {
                get { return m_name; }
                // Raises the event through the base class, which is where the switcher's setting
                // takes effect.
                set { m_name = value; OnPropertyChanged("Name"); }
            }
        }

        [Fact]
        public void TheSwitcherSilencesNotificationsForItsBlockAndRestoresThem()
        {
            var observed = new Observed();
            var changes = new List<string>();
            // Records the property name with its value at the moment the event fires.
            observed.PropertyChanged += (s, e) => changes.Add(e.PropertyName + "=" + observed.Name);

            using (new UseNotifyPropertyChangedSwitcher(observed, false))
            {
                observed.Name = "quiet";
                // The inner switcher turns notifications back on, and disposing it restores the
                // outer "off" setting, so "quiet again" is not heard.
                using (new UseNotifyPropertyChangedSwitcher(observed, true))
                {
                    observed.Name = "inner";
                }
                observed.Name = "quiet again";
            }
            observed.Name = "heard";

            Assert.Equal(new[] { "Name=inner", "Name=heard" }, changes);
            // After the outer block the flag is back to true, the value it had before any
            // switcher.
            Assert.True(observed.UseNotifyPropertyChanged);
        }

        [Fact]
        public void OnlineHelpNamesTheWebPageItOpens()
        {
            // Execute hands this URL to the shell; the shell's browser is not started here.
            Assert.True(Uri.TryCreate(OnlineHelp.OnlineHelpUrl, UriKind.Absolute, out Uri url));
            Assert.StartsWith("http", url.Scheme);
        }
    }
}
