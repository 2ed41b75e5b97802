/*
 * Base event arguments that add a handled flag, an explicit sender and a timing value.
 */
using System;

namespace WelmeRen.Core.Events {

    public class CoreEventArgs : EventArgs {
        public bool Handled { get; set; }

        public object Sender { get; set; }

        public EventContextTiming Timing { get; set; }
    }

}
