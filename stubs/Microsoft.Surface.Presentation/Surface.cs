// Stand-in for the Microsoft Surface SDK 2.0, which no package registry serves. The Surface
// controls are the WPF controls of the same role; drag and drop holds only the members
// OrderableListBox calls, and BeginDragDrop starts no drag (it returns null, which
// OrderableListBox takes as "no drag"), since the Surface input stack is not here.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/surface/2008", "Microsoft.Surface.Presentation.Controls")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/surface/2008", "Microsoft.Surface.Presentation.Controls.Primitives")]

namespace Microsoft.Surface.Presentation.Controls
{
    public class SurfaceButton : Button { }
    public class SurfaceCheckBox : CheckBox { }
    public class SurfaceTextBox : TextBox { }
    public class SurfaceComboBox : ComboBox { }
    public class SurfaceListBox : ListBox { }
    public class SurfaceListBoxItem : ListBoxItem { }
}

namespace Microsoft.Surface.Presentation.Controls.Primitives
{
    public class SurfaceThumb : Thumb { }
}

namespace Microsoft.Surface.Presentation
{
    public class SurfaceDragCursor
    {
        public bool CanRotate { get; set; }
        public bool CanScale { get; set; }
        public DragDropEffects AllowedEffects { get; set; }
        public object Data { get; set; }
        public FrameworkElement CurrentTarget { get; set; }

        /// <summary>
        /// This stub returns the mouse position; the Surface SDK cursor reports its own position,
        /// which follows the contact dragging it.
        /// </summary>
        public Point GetPosition(IInputElement relativeTo)
        {
            return Mouse.GetPosition(relativeTo);
        }
    }

    public class SurfaceDragDropEventArgs : RoutedEventArgs
    {
        public SurfaceDragCursor Cursor { get; set; }
        public DragDropEffects Effects { get; set; }
    }

    public class SurfaceDragCompletedEventArgs : RoutedEventArgs
    {
        public SurfaceDragCursor Cursor { get; set; }
    }

    public class QueryTargetEventArgs : RoutedEventArgs
    {
        public SurfaceDragCursor Cursor { get; set; }
        public FrameworkElement ProposedTarget { get; set; }
    }

    public class TargetChangedEventArgs : RoutedEventArgs
    {
        public SurfaceDragCursor Cursor { get; set; }
    }

    public static class SurfaceDragDrop
    {
        private static readonly RoutedEvent DragOverEvent = Register<SurfaceDragDropEventArgs>("DragOver");
        private static readonly RoutedEvent QueryTargetEvent = Register<QueryTargetEventArgs>("QueryTarget");
        private static readonly RoutedEvent DragCanceledEvent = Register<SurfaceDragDropEventArgs>("DragCanceled");
        private static readonly RoutedEvent DragCompletedEvent = Register<SurfaceDragCompletedEventArgs>("DragCompleted");
        private static readonly RoutedEvent TargetChangedEvent = Register<TargetChangedEventArgs>("TargetChanged");

        /// <summary>
        /// Starts no drag here: returns null.
        /// </summary>
        public static SurfaceDragCursor BeginDragDrop(FrameworkElement dragSource, FrameworkElement draggedElement, FrameworkElement cursorVisual, object data, IEnumerable<InputDevice> devices, DragDropEffects allowedEffects)
        {
            return null;
        }

        /// <summary>
        /// Empty in this stub, whereas the Surface SDK cancels the given drag; with BeginDragDrop
        /// here never giving a cursor, there is no drag to cancel.
        /// </summary>
        public static void CancelDragDrop(SurfaceDragCursor cursor)
        {
        }

        public static void AddDragOverHandler(DependencyObject element, EventHandler<SurfaceDragDropEventArgs> handler) { ((UIElement)element).AddHandler(DragOverEvent, handler); }
        public static void RemoveDragOverHandler(DependencyObject element, EventHandler<SurfaceDragDropEventArgs> handler) { ((UIElement)element).RemoveHandler(DragOverEvent, handler); }
        public static void AddQueryTargetHandler(DependencyObject element, EventHandler<QueryTargetEventArgs> handler) { ((UIElement)element).AddHandler(QueryTargetEvent, handler); }
        public static void RemoveQueryTargetHandler(DependencyObject element, EventHandler<QueryTargetEventArgs> handler) { ((UIElement)element).RemoveHandler(QueryTargetEvent, handler); }
        public static void AddDragCanceledHandler(DependencyObject element, EventHandler<SurfaceDragDropEventArgs> handler) { ((UIElement)element).AddHandler(DragCanceledEvent, handler); }
        public static void AddDragCompletedHandler(DependencyObject element, EventHandler<SurfaceDragCompletedEventArgs> handler) { ((UIElement)element).AddHandler(DragCompletedEvent, handler); }
        public static void AddTargetChangedHandler(DependencyObject element, EventHandler<TargetChangedEventArgs> handler) { ((UIElement)element).AddHandler(TargetChangedEvent, handler); }

        private static RoutedEvent Register<TArgs>(string name)
        {
            return EventManager.RegisterRoutedEvent(name, RoutingStrategy.Bubble, typeof(EventHandler<TArgs>), typeof(SurfaceDragDrop));
        }
    }
}
