/*
 * Bit flags for asset availability, with each member one bit so values combine with OR; All is its
 * own bit, 1024, not the union of the others.
 */
using System;
using System.Reflection;

namespace WelmeRen.Web.Storage.CaaS
{
    [Flags]
    [Obfuscation]
    public enum CaasAvailabilityType
    {
        None = 0,
        Default = 1 << 0,
        System = 1 << 1,
        Shared = 1 << 2,
        Private = 1 << 3,
        Trash = 1 << 4,
        Processing = 1 << 5,
        // Availabilities of the factory server's assets (004, 001).
        Public = 1 << 6,
        PrivatePreview = 1 << 7,
        Plant = 1 << 8,
        Company = 1 << 9,
        All = 1 << 10,
    }
}
