namespace WelmeRen.Utils.Wpf.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>
    /// A popup that displays when the target is hovered over a period of time.
    /// </summary>
    public class TooltipPopup : Popup
    {
        /// <summary>
        /// Property for whether the popup should be open when hovered over.
        /// </summary>
        public static readonly DependencyProperty EnableOpenProperty = DependencyProperty.Register(
            "EnableOpen", typeof(bool), typeof(TooltipPopup), new UIPropertyMetadata(true));

        /// <summary>
        /// Property for the delay time to show the popup after hovering beginning.
        /// </summary>
        public static readonly DependencyProperty ShowPopupDelayTimeProperty = DependencyProperty.Register(
            "ShowPopupDelayTime", typeof(double), typeof(TooltipPopup), new UIPropertyMetadata(DefaultShowPopupDelay));

        /// <summary>
        /// Property for the delay time to hide the popup after hovering ending.
        /// </summary>
        public static readonly DependencyProperty HidePopupDelayTimeProperty = DependencyProperty.Register(
            "HidePopupDelayTime", typeof(double), typeof(TooltipPopup), new UIPropertyMetadata(DefaultHidePopupDelay));

        /// <summary>
        /// The default delay time to display the popup.
        /// </summary>
        protected const double DefaultShowPopupDelay = 250.0;

        /// <summary>
        /// The default delay time to hide the popup.
        /// </summary>
        protected const double DefaultHidePopupDelay = 100.0;

        /// <summary>
        /// Dispatch timer to help to display the popup.
        /// </summary>
        private DispatcherTimer showPopupTimer;

        /// <summary>
        /// Dispatch timer to help to hide the popup.
        /// </summary>
        private DispatcherTimer hidePopupTimer;

        /// <summary>
        /// Event that fires before opening the popup.
        /// </summary>
        public event EventHandler BeforeOpen;

        /// <summary>
        /// Constructor for tooltip popup class
        /// </summary>
        public TooltipPopup()
            : this(DefaultShowPopupDelay, DefaultHidePopupDelay)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TooltipPopup" /> class.
        /// </summary>
        /// <param name="showPopupDelay">The value of the delay time to display the popup.</param>
        /// <param name="hidePopupDelay">The value of the delay time to hide the popup.</param>
        protected TooltipPopup(double showPopupDelay = DefaultShowPopupDelay, double hidePopupDelay = DefaultHidePopupDelay)
        {
            // This lets the popup show transparent or rounded content without an opaque backing.
            AllowsTransparency = true;

            // Intervals are in milliseconds, so by default the popup opens 250 ms after the
            // pointer enters and closes 100 ms after it leaves. The delay properties keep their
            // own defaults. Delays passed in here hold only until ShowPopupDelayTime or
            // HidePopupDelayTime is set.
            this.showPopupTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(showPopupDelay) };
            this.showPopupTimer.Tick += this.showPopupTimer_Tick;

            this.hidePopupTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(hidePopupDelay) };
            this.hidePopupTimer.Tick += this.hidePopupTimer_Tick;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the popup is enabled to be opened when hovering begins.
        /// </summary>
        public bool EnableOpen
        {
            get { return (bool)this.GetValue(EnableOpenProperty); }
            set { this.SetValue(EnableOpenProperty, value); }
        }

        /// <summary>
        /// Gets or sets the value of the delay time to display the popup.
        /// </summary>
        public double ShowPopupDelayTime
        {
            get { return (double)this.GetValue(ShowPopupDelayTimeProperty); }
            set { this.SetValue(ShowPopupDelayTimeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the value of the delay time to hide the popup.
        /// </summary>
        public double HidePopupDelayTime
        {
            get { return (double)this.GetValue(HidePopupDelayTimeProperty); }
            set { this.SetValue(HidePopupDelayTimeProperty, value); }
        }

        /// <summary>
        /// A method that handle once Popup property name is changed.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The hover handlers follow PlacementTarget. They are removed from the old target so
            // it stops driving this popup. A null new target leaves the popup with no hover
            // trigger.
            if (e.Property == PlacementTargetProperty)
            {
                var oldTarget = e.OldValue as UIElement;
                if (oldTarget != null)
                {
                    oldTarget.MouseEnter -= this.EnteredTarget;
                    oldTarget.MouseLeave -= this.LeftTarget;
                }

                if (this.PlacementTarget != null)
                {
                    this.PlacementTarget.MouseEnter += this.EnteredTarget;
                    this.PlacementTarget.MouseLeave += this.LeftTarget;
                }
            }
            else if (e.Property == ShowPopupDelayTimeProperty)
            {
                this.showPopupTimer.Interval = TimeSpan.FromMilliseconds(this.ShowPopupDelayTime);
            }
            else if (e.Property == HidePopupDelayTimeProperty)
            {
                this.hidePopupTimer.Interval = TimeSpan.FromMilliseconds(this.HidePopupDelayTime);
            }

            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// The method to be called when show timer tick to display the popup.
        /// </summary>
        /// <param name="sender">The show timer.</param>
        /// <param name="e">Event arguments.</param>
        private void showPopupTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the open happen once. Otherwise the timer keeps ticking every
            // interval while the pointer stays.
            this.showPopupTimer.Stop();

            // EnableOpen is checked again at tick time, so turning it off during the delay stops
            // the pending open.
            if (this.EnableOpen)
            {
                // BeforeOpen is raised before IsOpen is set, so handlers can fill or adjust the
                // content before it shows.
                this.OnBeforeOpen(EventArgs.Empty);
                this.IsOpen = true;
            }
        }

        /// <summary>
        /// Invokes Before Open event.
        /// </summary>
        /// <param name="e">Event Args.</param>
        protected virtual void OnBeforeOpen(EventArgs e)
        {
            if (this.BeforeOpen != null)
            {
                this.BeforeOpen(this, e);
            }
        }

        /// <summary>
        /// The method to be called when hide timer tick to hide the popup.
        /// </summary>
        /// <param name="sender">The hide timer.</param>
        /// <param name="e">Event arguments.</param>
        private void hidePopupTimer_Tick(object sender, EventArgs e)
        {
            // Stopping makes the hide happen once per start.
            this.hidePopupTimer.Stop();

            // Only close if it is enabled to open
            this.IsOpen = !this.EnableOpen;
        }

        /// <summary>
        /// The method to be called when mouse hover begins.
        /// </summary>
        /// <param name="sender">The source that attaches this popup.</param>
        /// <param name="e">Event arguments.</param>
        private void EnteredTarget(object sender, MouseEventArgs e)
        {
            if (this.EnableOpen)
            {
                this.showPopupTimer.Start();
            }
        }

        /// <summary>
        /// The method to be called when hover is ended.
        /// </summary>
        /// <param name="sender">The source that attaches this popup.</param>
        /// <param name="e">Event arguments.</param>
        private void LeftTarget(object sender, MouseEventArgs e)
        {
            if (this.EnableOpen)
            {
                // A pointer that leaves before the show delay ends cancels the pending open. An
                // open popup then closes after the hide delay.
                this.showPopupTimer.Stop();
                this.hidePopupTimer.Start();
            }
        }

        /// <summary>
        /// This method will be called when the main window is hovered over.
        /// It will take care the situation that the popup cannot be closed.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // Moving from the target onto the popup within the hide delay cancels the close, so
            // the pointer can reach the popup content.
            if (this.EnableOpen)
            {
                // Prevent the hide timer from ticking.
                this.hidePopupTimer.Stop();
            }

            base.OnMouseEnter(e);
        }

        /// <summary>
        /// This method will be called when the hover leaves the popup window.
        /// It starts the timer that hides the popup.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Going back to the target within this delay does not cancel the close, because
            // EnteredTarget only starts the show timer.
            if (this.EnableOpen)
            {
                // Start the timer that hides the popup.
                this.hidePopupTimer.Start();
            }

            base.OnMouseLeave(e);
        }
    }
}
