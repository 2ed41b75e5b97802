/*
 * Wraps an ISearchHit for display, and each property reads straight through to the wrapped hit on
 * every get.
 */
using WelmeRen.Core.Search.Interfaces;

namespace WelmeRen.Core.Search.ViewModels
{
    class SearchHitViewModel
    {
        private ISearchHit hit;

        internal SearchHitViewModel(ISearchHit hit)
        {
            // Nothing is checked here, so a null hit fails only when a property is first read.
            this.hit = hit;
        }

        public string Name
        {
            get { return hit.Name; }
        }

        public string MatchingText
        {
            get { return hit.MatchingText; }
        }

        public object InstanceKey
        {
            get { return hit.InstanceKey; }
        }
    }
}
