using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using WelmeRen.Core.AssetPublish.ViewModels;
using WelmeRen.Core.AssetPublish.Views;
using WelmeRen.Core.Misc.WinAPI;
using WelmeRen.Core.Properties;
using WelmeRen.Core.AssetService.Objects;
using static WelmeRen.FactoryHost.Host;

namespace WelmeRen.Core.AssetService.Utility
{
	/// <summary>
    /// Progress bar class for all process handlers
    /// </summary>
    public class ProgressBar
	{
		#region params

		int m_fraction;
		ProgressViewModel m_progressVM;
		Window m_progressDialog;
		ManualResetEventSlim m_dialogReadyEvent;
		double m_progress;
		readonly object m_locker = new object();
		readonly object m_dialogLocker = new object();
		bool m_closing;

		#endregion

		#region Public properties

		/// <summary>
		/// Total count of asset
		/// </summary>
		public int TotalCount { get; set; }

		/// <summary>
		/// Handler name display on the progress view.
		/// </summary>
		public string HandlerDisplayName { get; set; }

		/// <summary>
		/// Progress message on the step level.
		/// </summary>
		public string HandlerProcessingMessage { get; set; }

		/// <summary>
		/// Whether to show cancel button.
		/// </summary>
		public Visibility ShowCancelButton { get; set; }

		/// <summary>
		/// Whether to show progress bar indeterminate status.
		/// </summary>
		public bool IsIndeterminate { get; set; }

		/// <summary>
		/// Save progress bar cancellation token.
		/// </summary>
		public CancellationTokenSource CancellationTokenSource { get; set; }

		#endregion

		#region Constructor

		/// <summary>
		/// Initialize
		/// </summary>
		/// <param name="handlerDisplayName">The displayed handler name to be on the progress view</param>
		/// <param name="handlerProcessingMessage">The displayed handler messsage to be on the progress view</param>
		/// <param name="showCancelButton">Whether display the cancellation button</param>
		void Initial(string handlerDisplayName, string handlerProcessingMessage, bool showCancelButton)
		{
			HandlerDisplayName = handlerDisplayName;
			if (string.IsNullOrEmpty(HandlerDisplayName))
			{
				HandlerDisplayName = Resource.SyncDownloadAsset_ProgressView_Title;
			}

			HandlerProcessingMessage = handlerProcessingMessage;
			if (string.IsNullOrEmpty(HandlerProcessingMessage))
			{
				HandlerProcessingMessage = Resource.DownloadAsset_ProgressView_Lable;
			}

			ShowCancelButton = showCancelButton ? Visibility.Visible : Visibility.Collapsed;

			CancellationTokenSource = new CancellationTokenSource();
		}

		/// <summary>
		///  Constructor
		/// </summary>
		/// <param name="handlerDisplayName">The displayed handler name to be on the progress view</param>
		/// <param name="handlerProcessingMessage">The displayed handler messsage to be on the progress view</param>
		/// <param name="showCancelButton">Whether the process can be cancelled</param>
		public ProgressBar(string handlerDisplayName, string handlerProcessingMessage, bool showCancelButton = true)
		{
			Initial(handlerDisplayName, handlerProcessingMessage, showCancelButton);
			IsIndeterminate = false;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Start Progress Dialog
		/// </summary>
		/// <param name="startOnCurrentThread">Whether to show the Progress Dialog on the current thread; by default it is shown on a new thread.</param>
		public void StartProgressDialog(bool startOnCurrentThread = false)
		{
			// The event is created before either path so waiters in other threads block until the
			// dialog is activated.
			m_dialogReadyEvent = new ManualResetEventSlim();
			if (startOnCurrentThread)
			{
				// On the current thread ShowDialog blocks, so this call returns only once the
				// dialog has closed.
				ShowProgressDialog();
				return;
			}
			var progressBarThread = new Thread(ShowProgressDialog) { Name = "Progress Bar Thread" };
			// WPF windows need an STA thread; background makes the thread end with the process
			// instead of keeping it alive.
			progressBarThread.SetApartmentState(ApartmentState.STA);
			progressBarThread.IsBackground = true;
			// Copies the caller's UI culture so resource strings on the dialog use the same
			// language.
			progressBarThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
			progressBarThread.Start();
		}

        /// <summary>
        /// Show progress dialog
        /// </summary>
        void ShowProgressDialog()
        {
            try
            {
                var progressView = new ProgressView();
                m_progressVM = (ProgressViewModel)progressView.DataContext;
                m_progressVM.StepMessage = HandlerProcessingMessage;
                m_progressVM.ShowObjectsCompleteMessage = false;
                m_progressVM.Cancellable = true;
                m_progressVM.VisibleStatus = ShowCancelButton;
                m_progressVM.CancelTokenSource = CancellationTokenSource;
                m_progressVM.PercentProgressViewModel.IsIndeterminate = IsIndeterminate;

                // A close requested before the window exists skips creating it; the ready event is
                // then never set.
                lock (m_dialogLocker)
                {
                    if (m_closing) return;

                    m_progressDialog = new Window()
                    {
                        Title = HandlerDisplayName,
                        Content = progressView,
                        SizeToContent = SizeToContent.WidthAndHeight,
                        ResizeMode = ResizeMode.NoResize,
                        ShowInTaskbar = false,
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    };
                }

                var helper = new WindowInteropHelper(m_progressDialog);
                var topWindow = HostApplicationUtility.MainWindowHandle;
                m_progressDialog.Loaded += ProgressDialog_Loaded;
                // Owning the dialog by the host window keeps it above the host and modal to it.
                helper.Owner = HostApplicationUtility.MainWindowHandle;
                m_progressDialog.Activated += ProgressDialog_Shown;
                m_progressDialog.Closing += ProgressDialog_Closing;
                // ShowDialog runs the message loop for this thread until the dialog closes.
                m_progressDialog.ShowDialog();
            }
            catch (System.InvalidOperationException)
            {
                // Swallow this exception when the cancel command was executed before the dispatcher invoke.
            }
        }

		/// <summary>
		/// Initialize the progress status
		/// </summary>
		public void InitialProgressStatus()
		{
			// Blocks until the dialog has been activated, so the view model exists before it is
			// reset.
			m_dialogReadyEvent.Wait();

			if (m_progressVM != null)
			{
				m_progressVM.PercentProgressViewModel.Value = 0.0;
                m_progress = 0.0;
                // The fraction counts handler passes; it starts at 1 and is raised by
                // PreCompleteProgressStatus.
                m_fraction = 1;
			}
		}

		/// <summary>
		/// Count progress if the handler is complete.
		/// </summary>
		public void PreCompleteProgressStatus()
		{
			m_dialogReadyEvent.Wait();
			if (m_progressVM != null)
			{
				m_fraction++;
			}
		}

		/// <summary>
		/// Close the progress dialog, waiting until it has been opened up.
		/// </summary>
		public void CloseProgressDialog()
		{
			lock (m_locker)
			{
				// Set under the lock so a dialog still being built sees it and does not open.
				lock (m_dialogLocker)
				{
					m_closing = true;
				}

				if (m_progressDialog != null)
				{
	                // The Closing handler cancels every close, so it is removed first or Close
	                // would be ignored.
                    InvokeToProgressDialog(() =>
                    {
                        m_progressDialog.Closing -= ProgressDialog_Closing;
                        m_progressDialog.Close();
                    });
					m_progressDialog = null;
				}
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Progress dialog loaded: remove the system menu and parent the dialog to the host main window.
		/// </summary>
		void ProgressDialog_Loaded(object sender, EventArgs e)
		{
            IntPtr hWnd = new WindowInteropHelper(m_progressDialog).Handle;
			// Clearing WS_SYSMENU removes the title-bar close button, so the user can only stop
			// through the cancel command.
			NativeMethods.SetWindowLong(hWnd, NativeMethods.GWL_STYLE, NativeMethods.GetWindowLong(hWnd, NativeMethods.GWL_STYLE) & (~NativeMethods.WS_SYSMENU));
				
			NativeMethods.SetParent(hWnd,HostApplicationUtility.MainWindowHandle);
		}

		/// <summary>
		/// Ignore all close attempt events.
		/// </summary>
		void ProgressDialog_Closing(object sender, CancelEventArgs e)
		{
			e.Cancel = true;
		}

		/// <summary>
		/// Progress dialog is opened to ready for display.
		/// </summary>
		void ProgressDialog_Shown(object sender, EventArgs e)
		{
			// Unhooked after the first activation so later refocusing does not set the event
			// again.
			m_dialogReadyEvent.Set();
			m_progressDialog.Activated -= this.ProgressDialog_Shown;
		}
		#endregion
		/// <summary>
		/// Invoke action to progress dialog thread safely.
		/// </summary>
		/// <param name="func">Action to be invoked</param>
		void InvokeToProgressDialog(Action func)
		{
			// Waits for activation so the window's dispatcher is running before work is sent to
			// it.
			m_dialogReadyEvent.Wait();
            if (m_progressDialog != null)
            {
                m_progressDialog.Dispatcher.Invoke(func);
            }
		}

        /// <summary>
        /// Update the step label.
        /// </summary>
        /// <param name="label">the step lable</param>
        public void UpdateProgressDialogStepLabel(string label)
        {
            lock (m_locker)
            {
                if (CancellationTokenSource.Token.IsCancellationRequested)
                {
                    return;
                }

                InvokeToProgressDialog(() =>
                {
                    m_progressVM.StepMessage = label;
                });
            }
        }

		/// <summary>
		/// Update progress dialog proccess
		/// </summary>
		/// <param name="increaseRatio">The ratio that the progress is completed, 0 ~1.0</param>
		/// <param name="callbackData">Callback data (not used)</param>
		public void UpdateProgressDialog(double increaseRatio, object callbackData )
		{
			lock (m_locker)
			{
				if (CancellationTokenSource.Token.IsCancellationRequested)
				{
					return;
				}

                double tmpProgress = 0;
				if (TotalCount != 0)
				{
                    // Scales a step ratio to the overall total, e.g. ratio 0.5 on pass 2 of 4
                    // gives 0.5*2/4 = 0.25.
                    tmpProgress = increaseRatio * m_fraction / TotalCount;
				}
				else
				{
                    tmpProgress = increaseRatio;
				}

                // Progress only moves forward; only the gain over the last shown value is passed
                // on, e.g. 0.25 after 0.2 steps by 0.05.
                if (tmpProgress > m_progress)
                {
                    increaseRatio = tmpProgress - m_progress;
                    InvokeToProgressDialog(() =>
                    {
                        m_progressVM.StepProgressForward(increaseRatio);
                    });
                    m_progress = tmpProgress;
				}
			}
		}

        /// <summary>
        /// method triggered on progress items when the cancel button is on the progress bar and pushed
        /// </summary>
        public void CancelProcess(object obj)
        {
            lock (m_locker)
            {
                if (CancellationTokenSource.Token.IsCancellationRequested)
                {
                    return;
                }
                InvokeToProgressDialog(() =>
                {
                    m_progressVM.CancelCommand.Execute(null);
                });
				// repeate to throw it at the main control for better handling
				throw new Objects.DownloadFailedException("user can cancel downloading assets.", null);
            }
        }
	}
}
