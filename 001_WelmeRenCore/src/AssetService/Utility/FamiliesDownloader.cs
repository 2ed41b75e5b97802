/*
 * Downloads a fixed list of ServerFamily objects in parallel and reports their combined progress
 * through events. The constructors copy the chosen families into a list and subscribe to the
 * messenger's "CloudFamilyDownloadProgressUpdated" messages from AssetDataService. Each message
 * for a listed family recomputes the average progress and raises OnDownloadProgressChanged.
 * DownloadImpl serves both the blocking Download and the background DownloadAsync, and ends by
 * raising OnDownloadFinished or OnDownloadCanceled. CancelDownloadAsync and
 * WaitDownloadAsyncComplete act only on a task that DownloadAsync started and that has not yet
 * been cleared by its continuation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Main;
using WelmeRen.Linq;
using WelmeRen.Server.Storage;

namespace WelmeRen.Core.AssetService.Utility
{
    public sealed class FamiliesDownloader
    {
        
        public IEnumerable<ServerFamily> Families
        {
            get { return m_families; }
        }
        /// <summary>
        /// The task and its token source are both set by DownloadAsync and both cleared by the
        /// task's continuation, so they are non-null only while a background download is tracked.
        /// </summary>
        private Task m_downloadTask = null;
        private CancellationTokenSource m_downloadTokenSource = null;
        private List<ServerFamily> m_families;
        
        
        /// <summary>
        /// Ids are resolved through AssetDataService.SearchResult, and any result that is not a
        /// ServerFamily is dropped without error.
        /// </summary>
        public FamiliesDownloader(IEnumerable<Guid> familyIds)
        {
            var families =
                FactoryCore.AssetDataService.SearchResult(familyIds)
                .Where(it => it is ServerFamily).Cast<ServerFamily>();
            InitFamiliesDownloader(families);
        }
        public FamiliesDownloader(IEnumerable<ServerFamily> families, bool downloadAll = true)
        {
            if (downloadAll)
            {
                InitFamiliesDownloader(families);
            }
            else
            {
                // With downloadAll false, families whose LiveState is already Ready are skipped.
                // The lazy filter runs once, when InitFamiliesDownloader copies it into the list.
                var applicableFamilies = families.Where(it => it.LiveState != LiveState.Ready);
                InitFamiliesDownloader(applicableFamilies);
            }
        }

        private void InitFamiliesDownloader(IEnumerable<ServerFamily> families)
        {
            // Copying into a list fixes the set that Parallel.ForEach, the Contains check and the
            // progress average all enumerate.
            m_families = new List<ServerFamily>(families);
            FactoryCore.Messenger.Register<object>("CloudFamilyDownloadProgressUpdated", FactoryCore.AssetDataService, OnFamilyDownloadProgressed);
        }

        public void Download()
        {
            // Runs on the caller's thread with no cancellation. Events are raised on this thread,
            // and exceptions other than the ones DownloadImpl maps to cancellation reach the
            // caller.
            DownloadImpl(CancellationToken.None);
        }

        public void DownloadAsync()
        {
            // A second call throws only while a task is still tracked; once the continuation has
            // cleared the field, the method can start a new download.
            if (m_downloadTask != null)
            {
                throw new System.InvalidOperationException("StartAsync can only be called once.");
            }
            m_downloadTokenSource = new CancellationTokenSource();
            m_downloadTask = Task.Factory.StartNew(() =>
            {
                DownloadImpl(m_downloadTokenSource.Token);
            });

            // After the task ends, this disposes the task and token source and nulls both fields,
            // so a later CancelDownloadAsync does nothing and WaitDownloadAsyncComplete returns at
            // once.
            m_downloadTask.ContinueWith(task =>
            {
                m_downloadTask.Dispose();
                m_downloadTask = null;
                if(null != m_downloadTokenSource)
                {
                    m_downloadTokenSource.Dispose();
                    m_downloadTokenSource = null;
                }
            });
        }
        
        
        public void CancelDownloadAsync()
        {
            if (m_downloadTokenSource != null)
            {
                // This only signals the token and returns without waiting; DownloadImpl notices at
                // its next token check or inside fm.Download.
                m_downloadTokenSource.Cancel();
            }
        }

        public void WaitDownloadAsyncComplete()
        {
            if (m_downloadTask == null)
            {
                return;
            }
            try
            {
                m_downloadTask.Wait();
            }
            catch (AggregateException aggregateEX)
            {
                // Exceptions thrown out of the task arrive wrapped in an AggregateException; the
                // wrapper is flattened so nested ones are traced individually, and none are
                // rethrown.
                foreach (Exception e in aggregateEX.Flatten().InnerExceptions)
                {
                    FCD.TraceWriteLine(e.Message);
                }
            }
        }

        private void DownloadImpl(CancellationToken cancellationToken)
        {
            // An empty list returns without raising either event.
            if (Families.IsEmpty())
                return;

            try 
            {
                var opts = ParallelUtils.CreateDefaultDownloadParallelOption();
                Parallel.ForEach(Families, opts, fm =>
                    {
                        // The check at the start of each item stops new family downloads from
                        // starting after a cancel.
                        cancellationToken.ThrowIfCancellationRequested();
                        fm.Download(cancellationToken);
                    });
                // A cancel that arrives after the last item still reports canceled instead of
                // finished.
                cancellationToken.ThrowIfCancellationRequested();
                if (OnDownloadFinished != null)
                {
                    OnDownloadFinished(this, null);
                }
            }
            catch(Exception e)
            {
                // Parallel.ForEach wraps exceptions thrown by the loop body in an
                // AggregateException. Any failed family download therefore raises
                // OnDownloadCanceled, and only other exception types are rethrown.
                if (e is OperationCanceledException || e is ObjectDisposedException || e is AggregateException)
                {
                    if (OnDownloadCanceled != null)
                    {
                        OnDownloadCanceled(this, null);
                    }
                }
                else
                {
                    throw;
                }
            }
        }
       
        public event EventHandler<DownloadProgressArgs> OnDownloadProgressChanged;
        public event EventHandler OnDownloadFinished;
        public event EventHandler OnDownloadCanceled;
        
        private void OnFamilyDownloadProgressed(object param)
        {
            // The messenger passes an untyped object; anything that is not a ServerFamily is
            // ignored.
            var fm = param as ServerFamily;
            if (fm == null)
                return;

            //исключить из подсчета различные виды фейков: NonExistedFamily, DeletedFamily и т.д.
            if (!Families.Contains(fm))
                return;

            // The average is recomputed over all families on every message, not updated
            // incrementally.
            var ratio = CalcOverallDownloadRatio();

            if (OnDownloadProgressChanged != null)
            {
                var args = new DownloadProgressArgs()
                {
                    OverallRatio = ratio,
                    ActiveFamily = fm
                };
                OnDownloadProgressChanged(this, args);
            }
        }

        /// <summary>
        /// Averages DownloadProgress over the list. For example, three families at 1.0, 0.5 and 0.0
        /// sum to 1.5, and 1.5 / 3 gives 0.5. An empty list reports 1.0 instead of dividing by
        /// zero.
        /// </summary>
        private double CalcOverallDownloadRatio()
        {
            double overallRatio = 0.0;
            foreach(var fm in Families)
                overallRatio += fm.DownloadProgress;

            var count = Families.Count();
            if (count == 0)
            {
              overallRatio = 1.0;  
            }
            else
            {
                overallRatio /= count;
            }
            return overallRatio;
        }
    }

    public class DownloadProgressArgs : EventArgs
    {
        /// <summary>
        /// 一个0~1.0的数值，表达了所有要下载的族的进度
        /// </summary>
        public double OverallRatio { get; set; }
        /// <summary>
        /// The family whose progress message triggered this event.
        /// </summary>
        public ServerFamily ActiveFamily { get; set; }
    }
    
}
