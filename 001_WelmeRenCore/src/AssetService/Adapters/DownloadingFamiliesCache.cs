using System;
using System.Collections.Concurrent;
using WelmeRen.Core.AssetService.Objects;

namespace WelmeRen.Core.AssetService.Adapters
{
    /// <summary>
    /// The cloud families being downloaded, by id; one cache is shared by every cloud adapter.
    /// </summary>
    public class DownloadingFamiliesCache : ConcurrentDictionary<Guid, ServerFamily>
    {
    }
}
