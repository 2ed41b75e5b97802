/*
 * Result codes for publish readiness checks: zero is Pass, and each nonzero value names one
 * prerequisite that is not ready.
 */
namespace WelmeRen.Core.AssetService.Adapters
{
    public enum PublishAssetCheckResult
    {
        Pass = 0,
        LoginNotReady = 1,
        ServerNotReady = 2,
        PermissionNotReady = 3,
        SourceFileNotReady = 4,
        FamilyFileNotReady = 5,
        ConnectorFileNotReady = 6,
    }
}
