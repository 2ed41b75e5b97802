/*
 * Checks the message broker in four cases. Listeners registered under one message name are called
 * in the order they were registered. A listener tied to a source object hears only notifications
 * from that source, and a listener without a source hears only notifications whose source is null.
 * A notification whose argument count does not match the registered callback throws. Each test
 * builds its own Messenger and reads back what the callbacks wrote into the shared list.
 */
using System.Collections.Generic;
using System.Reflection;
using WelmeRen.Utils.Wpf.MvvmFoundation;
using Xunit;

namespace WelmeRen.Tests.Utils
{
    public class MessengerTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test starts with this list empty.
        /// </summary>
        private readonly List<string> _received = new List<string>();

        private void OnText(string text) { _received.Add(text); }
        /// <summary>
        /// Joins the two arguments, so "mine" and 2 are recorded as "mine2".
        /// </summary>
        private void OnPair(string a, int b) { _received.Add(a + b); }

        [Fact]
        public void NotifyColleaguesReachesListenersInRegistrationOrder()
        {
            var messenger = new Messenger();
            messenger.Register<string>("Renamed", OnText);
            messenger.Register<string>("Renamed", t => _received.Add("second " + t));
            // A null source reaches the listeners registered without a source, and the one extra
            // argument matches their single string parameter.
            messenger.NotifyColleagues("Renamed", null, "pump");
            Assert.Equal(new[] { "pump", "second pump" }, _received);
        }

        [Fact]
        public void ASourcedListenerHearsOnlyItsSource()
        {
            var messenger = new Messenger();
            var mine = new object();
            messenger.Register<string, int>("Moved", mine, OnPair);
            // This notification comes from a different object than the registered source, so
            // OnPair is not called and nothing is recorded.
            messenger.NotifyColleagues("Moved", new object(), "other", 1);
            messenger.NotifyColleagues("Moved", mine, "mine", 2);
            Assert.Equal(new[] { "mine2" }, _received);
        }

        [Fact]
        public void AListenerWithoutSourceHearsOnlyNotificationsWithoutSource()
        {
            var messenger = new Messenger();
            messenger.Register<string>("Renamed", OnText);
            messenger.NotifyColleagues("Renamed", new object(), "sourced");
            messenger.NotifyColleagues("Renamed", null, "plain");
            Assert.Equal(new[] { "plain" }, _received);
        }

        [Fact]
        public void AWrongArgumentCountIsRefused()
        {
            var messenger = new Messenger();
            messenger.Register<string>("Renamed", OnText);
            // Zero arguments and two arguments both mismatch the one-parameter callback, and each
            // throws instead of being dropped.
            Assert.Throws<TargetParameterCountException>(() => messenger.NotifyColleagues("Renamed"));
            Assert.Throws<TargetParameterCountException>(() => messenger.NotifyColleagues("Renamed", null, "a", "b"));
            // Registering under an empty message name is refused at registration time.
            Assert.Throws<System.ArgumentException>(() => messenger.Register("", () => { }));
        }
    }
}
