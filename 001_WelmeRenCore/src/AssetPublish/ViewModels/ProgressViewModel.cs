/*
 * Holds the state a progress display binds to: a percent-progress child, a step message, completed
 * and total object counts, and a cancel command. Both count setters also raise a change notice for
 * ObjectsCompleteMessage, so the formatted text refreshes whenever either count moves. Setting
 * TotalObjects also turns that message on or off. Cancel turns off further cancelling and shows
 * the cancelling message. It signals CancelTokenSource only if a caller assigned one beforehand,
 * so running work sees no cancellation unless the source is set before the command fires.
 */
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using WelmeRen.Core.Wpf.Controls;
using WelmeRen.Utils.Wpf.MvvmFoundation;

namespace WelmeRen.Core.AssetPublish.ViewModels
{
	public class ProgressViewModel : ObservableObject
	{
		private int m_numTotalObjects;
		private int m_numObjectsComplete;
		private string m_stepMessage;
		private bool m_showCancellingMessage;
		private bool m_showObjectsCompleteMessage;
		private bool m_cancellable = true;
		private Visibility m_visibleStatus;

		public ProgressViewModel()
		{
			PercentProgressViewModel = new PercentProgressViewModel();
			m_visibleStatus = Visibility.Visible; 
			// An empty template makes ObjectsCompleteMessage format to empty text, because
			// string.Format throws on a null format string.
			ObjectsCompleteMessageTemplate = string.Empty;
		}

		public PercentProgressViewModel PercentProgressViewModel
		{
			get;
		}

		public CancellationTokenSource CancelTokenSource
		{
			get; set;
		}

		public bool ShowCancellingMessage
		{
			get
			{
				return m_showCancellingMessage;
			}
			set
			{
				m_showCancellingMessage = value;
				OnPropertyChanged("ShowCancellingMessage");
			}
		}

		public string StepMessage
		{
			get
			{
				return m_stepMessage;
			}
			set
			{
				m_stepMessage = value;
				OnPropertyChanged("StepMessage");
			}
		}

		public string ObjectsCompleteMessageTemplate
		{
			get; set;
		}

		public string ObjectsCompleteMessage
		{
			get
			{
				// Placeholder {0} receives the completed count and {1} the total, so a template
				// "{0} of {1}" with 3 and 10 gives "3 of 10".
				return string.Format(CultureInfo.CurrentCulture, ObjectsCompleteMessageTemplate, NumObjectsComplete, TotalObjects);
			}
		}

		public bool ShowObjectsCompleteMessage
		{
			get
			{
				return m_showObjectsCompleteMessage;
			}
			set
			{
				m_showObjectsCompleteMessage = value;
				OnPropertyChanged("ShowObjectsCompleteMessage");
			}
		}

		public int TotalObjects
		{
			get => m_numTotalObjects;
			set
			{
				m_numTotalObjects = value;
				// A total of zero or less hides the completed-objects message, and any positive
				// total shows it.
				ShowObjectsCompleteMessage = m_numTotalObjects > 0;
				OnPropertyChanged("TotalObjects");
				OnPropertyChanged("ObjectsCompleteMessage");
			}
		}

		public int NumObjectsComplete
		{
			get => m_numObjectsComplete;
			set
			{
				m_numObjectsComplete = value;
				OnPropertyChanged("NumObjectsComplete");
				OnPropertyChanged("ObjectsCompleteMessage");
			}
		}

		public bool Cancellable
		{
			get { return m_cancellable; }
			set
			{
				m_cancellable = value;
				OnPropertyChanged("Cancellable");
			}
		}

		public ICommand CancelCommand
		{
			get
			{
				// Each read builds a new RelayCommand bound to Cancel.
				return new RelayCommand(Cancel);
			}
		}

		public void StepProgressForward(double increaseValue)
		{
			PercentProgressViewModel.StepForward(increaseValue);
		}

		private void Cancel()
		{
			// Cancellable is cleared before the token is signalled, so the cancel option is
			// withdrawn as soon as the request is made.
			Cancellable = false;
			ShowCancellingMessage = true;

			if (this.CancelTokenSource != null)
			{
				// Passing true makes the first exception thrown by a registered callback propagate
				// straight out of Cancel instead of being collected.
				this.CancelTokenSource.Cancel(true);
			}
		}

		public Visibility VisibleStatus
		{
			get => m_visibleStatus;
			set
			{
				m_visibleStatus = value;
				OnPropertyChanged("VisibleStatus");
			}
		}
	}
}
