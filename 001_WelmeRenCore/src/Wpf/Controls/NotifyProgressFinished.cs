/*
 * Delegate type for callbacks told that progress has finished, given the sender.
 */
using System.Runtime.Remoting.Messaging;

namespace WelmeRen.Core.Wpf.Controls
{
    public delegate void NotifyProgressFinished(object sender);
}
