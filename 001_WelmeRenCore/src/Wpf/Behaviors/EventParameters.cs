using System;

namespace WelmeRen.Core.Wpf.Behaviors
{
    /// <summary>
    /// The sender and arguments of a control event handed to a command.
    /// </summary>
    public class EventParameters
    {
        public EventParameters(object sender, EventArgs eventArgs)
        {
            Sender = sender;
            EventArgs = eventArgs;
        }

        public object Sender { get; private set; }

        public EventArgs EventArgs { get; private set; }
    }
}
