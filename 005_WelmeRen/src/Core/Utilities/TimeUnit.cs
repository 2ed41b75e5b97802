/*
 * Lists time units; Minutes aliases Minute, and the members are not ordered by duration.
 */
namespace WelmeRen.Core.Utilities
{
    public enum TimeUnit
    {
        Minute,
        Minutes = Minute,
        Hour,
        Day,
        Second
    }
}
