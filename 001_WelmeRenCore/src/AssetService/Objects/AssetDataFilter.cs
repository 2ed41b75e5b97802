/*
 * Combinable filter bits: each value is a distinct power of two, so they can be ORed together,
 * with None as 0.
 */
using System;

namespace WelmeRen.Core.AssetService.Objects
{
    [Flags]
    public enum AssetDataFilter
    {
        None = 0x00,
        Require2D = 0x01,
        Require3D = 0x02,
        ShowAssetChain = 0x04,
        RequireSimulation = 0x08,
        FilterByVersion = 0x10
    }
}
