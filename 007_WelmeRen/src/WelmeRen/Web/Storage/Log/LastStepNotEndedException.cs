/*
 * Raised when a step is appended while the previous one has not ended.
 */
using System;

namespace WelmeRen.Web.Storage.Log
{
    public class LastStepNotEndedException : Exception
    {
        public LastStepNotEndedException() : base("Last step is not ended.")
        {
        }
    }
}
