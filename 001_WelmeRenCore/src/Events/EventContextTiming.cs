/*
 * Event timing relative to the context: None is 0, Before is 1, After is 2.
 */
namespace WelmeRen.Core.Events
{
    public enum EventContextTiming
    {
        None = 0,
        Before = 1,
        After = 2
    }
}
