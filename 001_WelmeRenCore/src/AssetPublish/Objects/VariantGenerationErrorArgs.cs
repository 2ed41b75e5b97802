/*
 * Event data listing the variants whose generation failed, passed to
 * PublishContext.VariantGenerationErrors handlers along with a cancel flag.
 */
using System;
using System.Collections.Generic;

namespace WelmeRen.Core.AssetPublish.Objects
{
    public sealed class VariantGenerationErrorArgs : EventArgs
    {
        public IEnumerable<VariantParallelProcessData> FailedVariantList
        {
            get; set;
        }
        /// <summary>
        /// PublishContext.OnVariantGenerationErrors sets this to true before invoking handlers, so
        /// a handler sees true unless it resets it.
        /// </summary>
        public bool CancelPublish
        {
            get; set;
        }
    }
}
