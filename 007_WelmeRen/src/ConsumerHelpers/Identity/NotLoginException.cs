/*
 * Exception with a fixed message, thrown when a call needs a logged-in user and none is present.
 */
using System;

namespace ConsumerHelpers.Identity
{
    public class NotLoginException : Exception
    {
        public NotLoginException() : base("User hasn't logged in yet.")
        {
        }
    }
}
