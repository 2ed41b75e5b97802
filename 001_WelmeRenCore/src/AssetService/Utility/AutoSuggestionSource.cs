/*
 * Runs keyword suggestion lookups as background tasks and raises SuggestionRetrieved with merged
 * results for the most recent keyword. AutoSuggestion records the newest keyword and skips
 * keywords already pending or running. Otherwise it starts a task, or, once the running count
 * reaches the limit, replaces the pending stack with this keyword. Each task's continuation
 * removes its entry, then either starts the popped pending keyword or, when nothing is pending,
 * publishes only if its keyword is still the newest.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using WelmeRen.Core.AssetService.Adapters;
using WelmeRen.Core.Main;
using System.Collections.Generic;

namespace WelmeRen.Core.AssetService.Utility
{
    public class AutoSuggestionEventArgs : EventArgs
    {
        public IEnumerable<string> Results { get; set; }
    }

    public class AutoSuggestionSource
    {
        /// <summary>
        /// Guards only the two scalar fields below; the concurrent collections do their own
        /// synchronization.
        /// </summary>
        private object m_syncObj = new object();

        private ConcurrentStack<string> m_pendingKeywords = new ConcurrentStack<string>();
        private ConcurrentDictionary<string, Task> m_executingTasks = new ConcurrentDictionary<string, Task>();

        private string m_newestKeyword;
        private bool m_suggestionCompleted;

        /// <summary>
        /// Limit on simultaneous lookups, twice the processor count, e.g. 8 on a 4-core machine.
        /// </summary>
        static private readonly int g_maxTasks = (Environment.ProcessorCount * 2);

        public event EventHandler<AutoSuggestionEventArgs> SuggestionRetrieved;

        private string NewestKeyword
        {
            get
            {
                lock (m_syncObj)
                {
                    return m_newestKeyword;
                }
            }

            set
            {
                lock (m_syncObj)
                {
                    m_newestKeyword = value;
                }
            }
        }

        public bool SuggestionCompleted
        {
            get
            {
                lock (m_syncObj)
                {
                    return m_suggestionCompleted;
                }
            }

            set
            {
                lock (m_syncObj)
                {
                    m_suggestionCompleted = value;
                }
            }
        }

        public void AutoSuggestion(string keyword)
        {
            NewestKeyword = keyword;
            SuggestionCompleted = false;

            // if the keyword on the top of the stack is equal to NewestKeyword, do nothing.
            string earliest = null;
            // Only the top entry is compared, ignoring case; the executing-task check below uses
            // the dictionary's default case-sensitive comparison.
            if (m_pendingKeywords.TryPeek(out earliest) && string.Equals(NewestKeyword, earliest, StringComparison.OrdinalIgnoreCase))
            {
                Trace.WriteLine("** Keyword = " + keyword + ", but it is in pending stack.");
                return;
            }

            // if there is a task searching with the same keyword doing, do nothing.
            if (m_executingTasks.ContainsKey(NewestKeyword))
            {
                Trace.WriteLine("** Keyword = " + keyword + ", but it is in executing tasks.");
                return;
            }

            if (m_executingTasks.Count >= g_maxTasks)
            {
                Trace.WriteLine("** Keyword = " + keyword + ", tasks is up to limit, push it to pending stack.");

                
                // Clearing first keeps only the newest waiting keyword, so after a burst of typing
                // only the last one is searched when a slot frees up.
                m_pendingKeywords.Clear();
                m_pendingKeywords.Push(keyword);
                return;
            }

            StartWebSearchingTask(keyword);
        }

        // start searching with given keyword
        private void StartWebSearchingTask(string keyword)
        {
            Trace.WriteLine("** Keyword = " + keyword + ", start searching task.");
            // The keyword is passed as the task's state object to GetSearchSuggestions.
            Task<string[]> cloudSearchTask = Task.Factory.StartNew<string[]>(FactoryServerAssetDataAdapter.GetSearchSuggestions, keyword);
            // Added before the continuation is attached, so the completion handler's TryRemove
            // runs after this entry exists.
            m_executingTasks.TryAdd(keyword, cloudSearchTask);

            // A faulted or cancelled search yields an empty array, so the completion path still
            // runs and frees its slot.
            cloudSearchTask.ContinueWith((task) => { WebSearchingTaskCompleted(keyword, (task.Exception == null && !task.IsCanceled) ? task.Result : new string[0]); });
        }

        // already searched out the suggestions, that may be the answer.
        private void WebSearchingTaskCompleted(string keyword, IEnumerable<string> cloudResults)
        {
            Trace.WriteLine("** Keyword = " + keyword + ", searching is completed.");
            Task removedTask = null;
            // don't forget to remove itself from executing task
            if (!m_executingTasks.TryRemove(keyword, out removedTask))
            {
                Trace.WriteLine("** Keyword = " + keyword + "but failed to remove task from executing task dictionary.");
            }

            // if there is keyword in the pending stack, use the latest one
            if (m_pendingKeywords.Count > 0)
            {
                string pendingKeyword;
                if (m_pendingKeywords.TryPop(out pendingKeyword))
                {
                    Trace.WriteLine("** Keyword = " + pendingKeyword + ", pop it from pending keyword stack.");

                    // The finished search's own results are dropped; the pending keyword's search
                    // takes over and publishes if it is still the newest.
                    StartWebSearchingTask(pendingKeyword);
                    return;
                }
                else
                {
                    Trace.WriteLine("** Failed to pop keyword from pending keyword stack.");
                }
            }
            else
            {
                // Now, we can populate the drop-down list
                if (SuggestionRetrieved != null && string.Equals(keyword, NewestKeyword) && !SuggestionCompleted)
                {
                    Trace.WriteLine("** Keyword = " + keyword + ", begin to populate auto-complete box.");
                    // SearchAutoComplement is called here, but the concatenation and Distinct run
                    // only when the handler enumerates Results. The keyword check above is
                    // case-sensitive, so results for "abc" are not published when the newest
                    // keyword is "ABC".
                    var fullResult = FactoryCore.AssetDataService.IndexServer.SearchAutoComplement(keyword).Concat(cloudResults).Distinct();
                    SuggestionRetrieved(this, new AutoSuggestionEventArgs()
                    {
                        Results = fullResult
                    });
                }
                else
                {
                    Trace.WriteLine("** Keyword = " + keyword + ", needn't populate auto-complete box.");
                }
            }
        }
    }
}
