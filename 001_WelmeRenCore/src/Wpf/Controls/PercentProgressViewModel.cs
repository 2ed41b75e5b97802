/*
 * Holds progress as a fraction from 0 to 1 for binding, raising PropertyChanged for Value and
 * raising ProgressFinished once the value reaches 1. StepForward adds to Value and caps the result
 * at 1.
 */
using System.Windows;
using WelmeRen.Core.Utilities;
using WelmeRen.Utils.Wpf.MvvmFoundation;

namespace WelmeRen.Core.Wpf.Controls
{
    public class PercentProgressViewModel : ObservableObject
    {
        private const double g_minimum = 0;
        private const double g_maximum = 1;

        public double Maximum
        {
            get { return g_maximum; }
        }

        public double Minimum
        {
            get { return g_minimum; }
        }

        private double m_value;
        public double Value
        {
            get { return m_value; }
            // The setter does not clamp. ProgressFinished fires before PropertyChanged, and fires
            // again on every later set while Value stays at or above Maximum.
            set
            {
                m_value = value;

                if (Finished)
                {
                    OnProgressFinished();
                }
                OnPropertyChanged("Value");
            }
        }

        public bool IsIndeterminate { get; set; }
        public bool ShowValue { get { return false == IsIndeterminate; } }

        /// <summary>
        /// Forward the progress according to the increasing value
        /// </summary>
        /// <param name="increaseValue">The increasing value</param>
        public void StepForward(double increaseValue)
        {
            // Example: a Value of 0.9 stepped by 0.25 gives 1.15, which is capped to 1.0 and marks
            // the progress finished. Negative steps are not held at Minimum.
            var result = Value + increaseValue;
            if (result > Maximum)
            {
                result = Maximum;
            }
            Value = result;
        }

        public bool Finished { get { return Value.LargerOrEqual(Maximum); } }

        public event NotifyProgressFinished ProgressFinished;

        private void OnProgressFinished()
        {
            if (null != ProgressFinished)
            {
                ProgressFinished.Invoke(this);
            }
        }
    }
}
