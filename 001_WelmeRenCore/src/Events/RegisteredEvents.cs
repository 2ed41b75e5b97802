/*
 * Compile-time string identifiers for two event browsers; being const, their values are embedded
 * in callers when those are compiled.
 */
namespace WelmeRen.Core.Events
{
    public static class RegisteredEvents
    {
        public const string AssetBrowserEventsUniqueId = "Asset-Factory-Events-Browser";
        public const string ResourceBrowserEventsUniqueId = "Resource-Factory-Events-Browser";

    }
}
