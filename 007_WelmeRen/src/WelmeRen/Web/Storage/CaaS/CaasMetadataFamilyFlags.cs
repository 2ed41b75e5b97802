/*
 * Bit flags for family metadata traits; None is 0 and each other member is one bit.
 */
using System;
using System.Reflection;

namespace WelmeRen.Web.Storage.CaaS
{
    [Flags]
    [Obfuscation]
    public enum CaasMetadataFamilyFlags
    {
        None = 0,
        AssetChain = 1 << 0,
        HasSim = 1 << 1,
        Has2D = 1 << 2,
        Has3D = 1 << 3,
    }
}
