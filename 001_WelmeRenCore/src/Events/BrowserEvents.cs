/*
 * Exposes browser actions — double click, selection, key press, the check before placing, drag and
 * drop, and asset preview — as events. Outside code subscribes to them, and code in this assembly
 * triggers them through the internal On/Raise methods. Each event keeps its handlers in a private
 * delegate field that is combined and split with the CoreEvents helpers. Each raiser calls that
 * delegate synchronously, with this object as the sender, and does nothing when no handler is
 * attached. The identifier given at construction is the key under which an EventService stores and
 * finds this instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Browser;

namespace WelmeRen.Core.Events {

    public class BrowserEvents : CoreEvents {
        /// <summary>
        /// Keep the identifier unique among the groups added to one EventService, because its Add
        /// throws on a second group with the same key.
        /// </summary>
        public BrowserEvents(string uniqueIdenfifier) {
            m_uniqueIdenfifier = uniqueIdenfifier;
        }

        /// <summary>
        /// Holds the combined double-click handlers; it is null while none are attached.
        /// </summary>
        private EventHandler<BrowserEventArgs> m_onDoubleClick;

        public event EventHandler<BrowserEventArgs> DoubleClicked {
            add {
                // Adding the same handler twice subscribes it twice, and it then runs twice for
                // each raise.
                m_onDoubleClick = (EventHandler<BrowserEventArgs>)this.IncrementListeners(m_onDoubleClick, value);
            }
            remove {
                // Removing a handler that was never added leaves the chain unchanged. Removing the
                // last handler sets the field back to null, so the raiser's null check skips the
                // call.
                m_onDoubleClick = (EventHandler<BrowserEventArgs>)this.DecrementListeners(m_onDoubleClick, value);
            }
        }

        /// <summary>
        /// Handlers run in the order they subscribed, on the calling thread. An exception from one
        /// handler stops the rest and reaches the caller.
        /// </summary>
        internal void OnDoubleClicked(BrowserEventArgs args) {
            if (m_onDoubleClick != null)
                m_onDoubleClick(this, args);
        }

        private EventHandler<BrowserEventArgs> m_onSelectNode;

        /// <summary>
        /// Note this function is not to be used to drive the current state of the tool. 
        /// It's just a function that's invoked as a node is selected, and may be multiple selected.
        /// Use <see cref="WelmeRen.Core.Events.BrowserEvents.SelectedItemChanged"/> instead.
        /// </summary>
        [Obsolete()]
        public event EventHandler<BrowserEventArgs> NodeSelected
        {
            add
            {
                m_onSelectNode = (EventHandler<BrowserEventArgs>)this.IncrementListeners(m_onSelectNode, value);
            }
            remove
            {
                m_onSelectNode = (EventHandler<BrowserEventArgs>)this.DecrementListeners(m_onSelectNode, value);
            }
        }

        /// <summary>
        /// This raiser is separate from RaiseSelectedItemChanged. Calling either one does not raise
        /// the other event, so subscribers to the obsolete event hear nothing from the newer
        /// raiser.
        /// </summary>
        internal void OnNodeSelected(BrowserEventArgs args) {
            if (m_onSelectNode != null)
                m_onSelectNode(this, args);
        }

        private EventHandler<BrowserEventArgs> m_onSelectedItemChanged;

        public event EventHandler<BrowserEventArgs> SelectedItemChanged
        {
            add
            {
                m_onSelectedItemChanged = (EventHandler<BrowserEventArgs>)this.IncrementListeners(m_onSelectedItemChanged, value);
            }
            remove
            {
                m_onSelectedItemChanged = (EventHandler<BrowserEventArgs>)this.DecrementListeners(m_onSelectedItemChanged, value);
            }
        }

        internal void RaiseSelectedItemChanged(BrowserEventArgs args)
        {
            if (m_onSelectedItemChanged != null)
                m_onSelectedItemChanged(this, args);
        }

        private EventHandler<BrowserKeyEventArgs> m_onKeyDown;

        /// <summary>
        /// All key handlers receive the same BrowserKeyEventArgs instance. A Handled value set by
        /// an earlier handler is therefore visible to later handlers and to the caller.
        /// </summary>
        public event EventHandler<BrowserKeyEventArgs> OnKeyDown {
            add {
                m_onKeyDown = (EventHandler<BrowserKeyEventArgs>)this.IncrementListeners(m_onKeyDown, value);
            }
            remove {
                m_onKeyDown = (EventHandler<BrowserKeyEventArgs>)this.DecrementListeners(m_onKeyDown, value);
            }
        }

        internal void RaiseOnKeyDown(BrowserKeyEventArgs args) {
            if (m_onKeyDown != null)
                m_onKeyDown(this, args);
        }

        private EventHandler<BrowserValidateEventArgs> m_onBeforePlace;

        public event EventHandler<BrowserValidateEventArgs> BeforePlace
        {
            add
            {
                m_onBeforePlace = (EventHandler<BrowserValidateEventArgs>)this.IncrementListeners(m_onBeforePlace, value);
            }
            remove
            {
                m_onBeforePlace = (EventHandler<BrowserValidateEventArgs>)this.DecrementListeners(m_onBeforePlace, value);
            }
        }

        /// <summary>
        /// Every BeforePlace handler gets the same BrowserValidateEventArgs. A StopEvent set by one
        /// handler is seen by later handlers and by the caller after this returns, but it does not
        /// skip any remaining handler.
        /// </summary>
        internal void RaiseOnBeforePlace(BrowserValidateEventArgs args)
        {
            if (m_onBeforePlace!= null)
                m_onBeforePlace(this, args);
        }

        private EventHandler<BrowserEventArgs> m_onStartDrag;

        /// <summary>
        /// This event carries only the base arguments; BrowserStartDragDrop carries the drag object
        /// and its source object.
        /// </summary>
        public event EventHandler<BrowserEventArgs> DragStarted
        {
            add
            {
                m_onStartDrag = (EventHandler<BrowserEventArgs>)this.IncrementListeners(m_onStartDrag, value);
            }
            remove
            {
                m_onStartDrag = (EventHandler<BrowserEventArgs>)this.DecrementListeners(m_onStartDrag, value);
            }
        }

        internal void RaiseOnStartDrag(BrowserEventArgs args)
        {
            if (m_onStartDrag != null)
                m_onStartDrag(this, args);
        }

        private EventHandler<BrowserEventArgs> m_onAssetPreview;

        public event EventHandler<BrowserEventArgs> PreviewingAsset
        {
            add
            {
                m_onAssetPreview = (EventHandler<BrowserEventArgs>)this.IncrementListeners(m_onAssetPreview, value);
            }
            remove
            {
                m_onAssetPreview = (EventHandler<BrowserEventArgs>)this.DecrementListeners(m_onAssetPreview, value);
            }
        }

        internal void RaiseOnAssetPreview(BrowserEventArgs args)
        {
            if (m_onAssetPreview != null)
                m_onAssetPreview(this, args);
        }

        private EventHandler<BrowserStartDragDropEventArgs> m_onBrowserStartDragDrop;
        public event EventHandler<BrowserStartDragDropEventArgs> BrowserStartDragDrop
        {
            add
            {
                m_onBrowserStartDragDrop = (EventHandler<BrowserStartDragDropEventArgs>)this.IncrementListeners(m_onBrowserStartDragDrop, value);
            }
            remove
            {
                m_onBrowserStartDragDrop = (EventHandler<BrowserStartDragDropEventArgs>)this.DecrementListeners(m_onBrowserStartDragDrop, value);
            }
        }

        internal void RaiseOnStartBrowserDragDrop(BrowserStartDragDropEventArgs args)
        {
            if (m_onBrowserStartDragDrop != null)
                m_onBrowserStartDragDrop(this, args);
        }

        private EventHandler<BrowserDragDropEventArgs> m_onBrowserDragOver;
        /// <summary>
        /// Drag over, drag leave and drop each keep their own field, so a handler that needs to
        /// follow a whole drag must subscribe to all three.
        /// </summary>
        public event EventHandler<BrowserDragDropEventArgs> BrowserDragOver
        {
            add
            {
                m_onBrowserDragOver = (EventHandler<BrowserDragDropEventArgs>)this.IncrementListeners(m_onBrowserDragOver, value);
            }
            remove
            {
                m_onBrowserDragOver = (EventHandler<BrowserDragDropEventArgs>)this.DecrementListeners(m_onBrowserDragOver, value);
            }
        }

        internal void RaiseOnBrowserDragOver(BrowserDragDropEventArgs args)
        {
            if (m_onBrowserDragOver != null)
                m_onBrowserDragOver(this, args);
        }

        private EventHandler<BrowserDragDropEventArgs> m_onBrowserDragLeave;
        public event EventHandler<BrowserDragDropEventArgs> BrowserDragLeave
        {
            add
            {
                m_onBrowserDragLeave = (EventHandler<BrowserDragDropEventArgs>)this.IncrementListeners(m_onBrowserDragLeave, value);
            }
            remove
            {
                m_onBrowserDragLeave = (EventHandler<BrowserDragDropEventArgs>)this.DecrementListeners(m_onBrowserDragLeave, value);
            }
        }

        internal void RaiseOnBrowserDragLeave(BrowserDragDropEventArgs args)
        {
            if (m_onBrowserDragLeave != null)
                m_onBrowserDragLeave(this, args);
        }

        private EventHandler<BrowserDragDropEventArgs> m_onBrowserDrop;
        public event EventHandler<BrowserDragDropEventArgs> BrowserDropped
        {
            add
            {
                m_onBrowserDrop = (EventHandler<BrowserDragDropEventArgs>)this.IncrementListeners(m_onBrowserDrop, value);
            }
            remove
            {
                m_onBrowserDrop = (EventHandler<BrowserDragDropEventArgs>)this.DecrementListeners(m_onBrowserDrop, value);
            }
        }

        internal void RaiseOnBrowserDrop(BrowserDragDropEventArgs args)
        {
            if (m_onBrowserDrop != null)
                m_onBrowserDrop(this, args);
        }

        /// <summary>
        /// Returns the identifier passed to the constructor. Only the constructor assigns it, so
        /// the key an EventService stored stays valid.
        /// </summary>
        public override string UniqueIdentifier {
            get {
                return m_uniqueIdenfifier;
            }
        }

        string m_uniqueIdenfifier;

    }
}
