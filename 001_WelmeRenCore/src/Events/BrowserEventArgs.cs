/*
 * Argument types for the browser events. The base carries the data object and the browser node
 * view model. Derived types add a pressed key, a drop target with its drag effects, a drag object
 * with its source, or a StopEvent flag for the placement check.
 */
using System.Windows.Input;
using WelmeRen.Core.Browser;

namespace WelmeRen.Core.Events {

    public class BrowserEventArgs : CoreEventArgs {
        public object DataObject { get; set; }

        public BrowserNodeViewModel BrowserNodeViewModel { get; set; }
    }

    public class BrowserKeyEventArgs : BrowserEventArgs {
        public Key Key { get; set; }
    }

    public class BrowserDragDropEventArgs : BrowserEventArgs {
        public BrowserNodeViewModel DragDropTarget { get; set; }

        public System.Windows.DragDropEffects DragDropEffects { get; set; }
    }

    public class BrowserStartDragDropEventArgs : BrowserEventArgs {
        public object DragDropObject { get; set; }

        public System.Windows.DependencyObject DragDropDataSource { get; set; }
    }

    public class BrowserValidateEventArgs: BrowserEventArgs
    {
        public bool StopEvent { get; set; }
    }
}
