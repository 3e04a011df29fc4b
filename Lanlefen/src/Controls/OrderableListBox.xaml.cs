/*
 * Lets users reorder the items of a bound IList by dragging a row's thumb with mouse or touch,
 * using Surface drag-and-drop. StartDrag builds a cursor copy of the row and records
 * dragStartIndex, currentIndex and targetIndex. Per-row drag-over handlers then move the item in
 * the source list, either at once or, when UseAnimation is on, by setting targetIndex for a
 * background AnimationLoop that does the move on the dispatcher. Query-target handling starts
 * background scrolling when the cursor passes the top or bottom edge, and a cancelled or completed
 * drag runs StopDragging, which restores the saved cursor and AllowDrop. The effective
 * ItemTemplate is replaced by a fixed draggable template, while the caller's template is kept in
 * InnerItemTemplate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Lanlefen.Extensions;
using Microsoft.Surface.Presentation;
using Microsoft.Surface.Presentation.Controls;
using Microsoft.Surface.Presentation.Controls.Primitives;

namespace Lanlefen.Controls
{
    public partial class OrderableListBox
    {
        /// <summary>
        /// Defaults to true; when true, moves go through AnimationLoop with height animations, and
        /// when false OnDragOverItem moves items in the list at once.
        /// </summary>
        public static readonly DependencyProperty UseAnimationProperty =
            DependencyProperty.Register("UseAnimation", typeof(bool), typeof(OrderableListBox), new PropertyMetadata(true));
        /// <summary>
        /// When null, StartDrag falls back to InnerItemTemplate for the cursor content.
        /// </summary>
        public static readonly DependencyProperty DragItemTemplateProperty =
            DependencyProperty.Register("DragItemTemplate", typeof(DataTemplate), typeof(OrderableListBox), new PropertyMetadata());
        /// <summary>
        /// Attached to row containers: a locked row cannot start a drag, redirects query targets to
        /// the dragged row and is skipped by delete, and setting it to true on the dragged row
        /// cancels the drag.
        /// </summary>
        public static readonly DependencyProperty LockItemProperty =
            DependencyProperty.RegisterAttached("LockItem", typeof(bool), typeof(OrderableListBox), new PropertyMetadata(false, OnLockChanged));

        /// <summary>
        /// Receives whatever ItemTemplate a caller sets, captured in CoerceItemTemplate, because
        /// the effective ItemTemplate is always overridden.
        /// </summary>
        private static readonly DependencyProperty InnerItemTemplateProperty =
            DependencyProperty.Register("InnerItemTemplate", typeof(DataTemplate), typeof(OrderableListBox), new PropertyMetadata());
        /// <summary>
        /// Marked Inherits, so elements inside the cursor item's template can read the chosen item
        /// template from their ancestors.
        /// </summary>
        private static readonly DependencyProperty DragCursorTemplateProperty =
            DependencyProperty.RegisterAttached("DragCursorTemplate", typeof(DataTemplate), typeof(OrderableListBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        private const int ITEM_ANIMATION_DURATION_MS = 100;
        /// <summary>
        /// Static caches shared by every instance, filled by FindResource on first use; the first
        /// instance to resolve them decides the value for all.
        /// </summary>
        private static DataTemplate overrideItemTemplate;
        private static DataTemplate draggableItemCursorTemplate;
        /// <summary>
        /// Mouse.OverrideCursor from before the drag; StartDrag hides the pointer and StopDragging
        /// puts this back.
        /// </summary>
        private Cursor savedOverrideCursor;
        /// <summary>
        /// AnimationLoop snapshots targetIndex and currentIndex under this lock, and its
        /// shrink-completion handler adjusts them under it.
        /// </summary>
        private readonly object indexLock = new object();
        /// <summary>
        /// Position where the drag began; OnTargetChanged returns the item here when the cursor
        /// leaves every target.
        /// </summary>
        private int dragStartIndex;
        private int currentIndex;
        /// <summary>
        /// Insertion point wanted in animated mode; -1 means no move is pending.
        /// </summary>
        private int targetIndex;
        private InputDevice device;
        private FrameworkElement lastTarget;
        /// <summary>
        /// A new scroll task is not started while this one is unfinished; doScroll is cleared to
        /// stop its loop at the next wake-up.
        /// </summary>
        private Task scrollTask;
        private bool doScroll;
        /// <summary>
        /// Non-null only while a drag is active; handlers treat it as the dragging flag and
        /// AnimationLoop exits once it becomes null.
        /// </summary>
        private SurfaceDragCursor dragCursor;
        /// <summary>
        /// AllowDrop from before the drag; StopDragging restores it, using false if nothing was
        /// saved.
        /// </summary>
        private bool? savedAllowDrop;
        /// <summary>
        /// Holds Single while select-all has switched the list to Multiple, so OnSelectionChanged
        /// can restore it.
        /// </summary>
        private SelectionMode? savedSelectionMode;

        static OrderableListBox()
        {
            // A coerce callback on ItemTemplate means any template set by a caller is moved into
            // InnerItemTemplate and replaced by the draggable template.
            ItemTemplateProperty.OverrideMetadata(typeof(OrderableListBox),
                new FrameworkPropertyMetadata(null, CoerceItemTemplate));
        }

        public OrderableListBox()
        {
            InitializeComponent();
        }

        public bool UseAnimation
        {
            get { return (bool)GetValue(UseAnimationProperty); }
            set { SetValue(UseAnimationProperty, value); }
        }

        public DataTemplate DragItemTemplate
        {
            get { return (DataTemplate)GetValue(DragItemTemplateProperty); }
            set { SetValue(DragItemTemplateProperty, value); }
        }

        public static bool GetLockItem(DependencyObject obj)
        {
            return (bool) obj.GetValue(LockItemProperty);
        }
        public static void SetLockItem(DependencyObject obj, bool value)
        {
            obj.SetValue(LockItemProperty, value);
        }

        private DataTemplate InnerItemTemplate
        {
            get { return (DataTemplate)GetValue(InnerItemTemplateProperty); }
            set { SetValue(InnerItemTemplateProperty, value); }
        }

        /// <summary>
        /// The cast holds because OnItemsSourceChanged lets only an IList or null through.
        /// </summary>
        private IList List
        {
            get { return (IList) ItemsSource; }
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            // Reordering removes and inserts by index in the source, so a source that is not an
            // IList is rejected; null is accepted.
            if (newValue != null && !(newValue is IList))
            {
                throw new ArgumentException(string.Format("{0} must be of type {1}", "ItemsSource", typeof(IList).FullName));
            }
            base.OnItemsSourceChanged(oldValue, newValue);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            DependencyObject container = base.GetContainerForItemOverride();
            var item = container as ListBoxItem;
            if (item != null)
            {
                item.Margin = new Thickness();
                item.BorderThickness = new Thickness(1);
                item.BorderBrush = Brushes.Transparent;
                // MinHeight 0 lets the height animations shrink a row all the way to nothing.
                item.MinHeight = 0.0;
                // Each row's AllowDrop follows the list's, so rows receive the cursor while
                // StartDrag has turned the list's AllowDrop on.
                BindingOperations.SetBinding(item, AllowDropProperty, new Binding("AllowDrop") { Source = this });
                // Per-row drag handlers, detached again in ClearContainerForItemOverride.
                SurfaceDragDrop.AddDragOverHandler(item, OnDragOverItem);
                SurfaceDragDrop.AddQueryTargetHandler(item, OnQueryItem);

                // Containers generated during an animated drag, such as the one for an item
                // AnimationLoop has just inserted, grow from 0 to their desired height over
                // ITEM_ANIMATION_DURATION_MS.
                if (dragCursor != null && UseAnimation)
                {
                    item.Loaded += (s, e) =>
                    {
                        item.BeginAnimation(
                            HeightProperty,
                            new DoubleAnimation(
                                0.0,
                                item.DesiredSize.Height,
                                new Duration(TimeSpan.FromMilliseconds(ITEM_ANIMATION_DURATION_MS))));
                    };
                }
                item.CommandBindings.Add(new CommandBinding(ApplicationCommands.SelectAll, SelectAll_Executed));
            }

            return container;
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            var uiElement = element as UIElement;
            if (uiElement != null)
            {
                // Detaches the handlers added in GetContainerForItemOverride so a cleared
                // container no longer reacts to the cursor.
                SurfaceDragDrop.RemoveDragOverHandler(uiElement, OnDragOverItem);
                SurfaceDragDrop.RemoveQueryTargetHandler(uiElement, OnQueryItem);
            }
            base.ClearContainerForItemOverride(element, item);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.Escape && dragCursor != null)
            {
                // The cancelled drag ends in OnDragCanceled, which runs StopDragging.
                SurfaceDragDrop.CancelDragDrop(dragCursor);
            }
            base.OnKeyUp(e);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // Keeps keyboard focus on the list so OnKeyUp can see Escape during a drag.
            Keyboard.Focus(this);
            // Restores Single mode after select-all switched to Multiple. Example: with 5 items,
            // select-all selects 5; deselecting one leaves 4 of 5, so the mode goes back to Single
            // and the removed items are passed to SetSelectedItems.
            if (SelectionMode != SelectionMode.Multiple) { return; }
            if (!savedSelectionMode.HasValue) { return; }
            if (SelectedItems.Count == Items.Count) { return; }
            SelectionMode = savedSelectionMode.Value;
            savedSelectionMode = null;
            SetSelectedItems(e.RemovedItems);
        }

        private DataTemplate GetOverrideItemTemplate()
        {
            // Loads and caches the template on first call; FindResource searches from this
            // instance up its resource tree.
            return overrideItemTemplate ??
                   (overrideItemTemplate = (DataTemplate) FindResource("draggableItemTemplate"));
        }

        private DataTemplate GetCursorItemTemplate()
        {
            return draggableItemCursorTemplate ??
                   (draggableItemCursorTemplate = (DataTemplate) FindResource("draggableItemCursorTemplate"));
        }

        private void SurfaceThumb_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Resolves the list from the thumb's visual ancestors, so the drag starts on the
            // nearest enclosing OrderableListBox.
            var self = FindList(sender);
            if (self != null)
            {
                self.StartDrag(sender, e.Device);
            }
        }

        private void SurfaceThumb_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            var self = FindList(sender);
            if (self != null)
            {
                self.StartDrag(sender, e.Device);
            }
        }

        private void StartDrag(object sender, InputDevice device)
        {
            this.device = device;
            var thumb = sender as FrameworkElement;
            // The thumb's DataContext is the bound item, which leads to its row container.
            var item = thumb.DataContext;
            var listBoxItem = ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
            // No drag starts for an item without a generated container or for a locked row.
            if (listBoxItem == null || GetLockItem(listBoxItem)) { return; }

            // The cursor copies the row's size, content and style so it looks like the row being
            // dragged.
            var cursorItem = new SurfaceListBoxItem
            {
                Width = listBoxItem.ActualWidth,
                Height = listBoxItem.ActualHeight,
                Content = listBoxItem.Content
            };
            // The inner template goes in through the inherited attached property, while
            // ContentTemplate becomes the shared cursor template resource.
            SetDragCursorTemplate(cursorItem, DragItemTemplate ?? InnerItemTemplate);
            cursorItem.ContentTemplate = GetCursorItemTemplate();
            cursorItem.DataContext = item;
            cursorItem.Style = listBoxItem.Style;
            // Only the device that pressed the thumb drives the drag, with Move as the only
            // effect; a null cursor means no drag began, so nothing else is changed.
            dragCursor = SurfaceDragDrop.BeginDragDrop(thumb, listBoxItem, cursorItem, item, new[] { device }, DragDropEffects.Move);
            if (dragCursor == null) { return; }

            // Cancel and completion handlers sit on the thumb as drag source, and the
            // target-change handler on the cursor item.
            SurfaceDragDrop.AddDragCanceledHandler(thumb, OnDragCanceled);
            SurfaceDragDrop.AddDragCompletedHandler(thumb, OnDragComplete);
            SurfaceDragDrop.AddTargetChangedHandler(cursorItem, OnTargetChanged);

            dragCursor.CanRotate = false;
            dragCursor.CanScale = false;
            currentIndex = List.IndexOf(item);
            dragStartIndex = currentIndex;
            // -1 keeps AnimationLoop idle until a drag-over sets a real insertion point.
            targetIndex = -1;
            SelectedIndex = currentIndex;

            // The visual drag cursor stands in for the hidden system pointer.
            savedOverrideCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.None;

            // When the background loop cannot be queued, the drag is cancelled and AllowDrop is
            // left unchanged.
            if (UseAnimation && !ThreadPool.QueueUserWorkItem(AnimationLoop))
            {
                SurfaceDragDrop.CancelDragDrop(dragCursor);
                return;
            }

            // Forcing AllowDrop on lets the rows, bound to it, receive drag-over events.
            savedAllowDrop = AllowDrop;
            AllowDrop = true;
            Keyboard.Focus(this);
        }

        /// <summary>
        /// Runs on a thread-pool thread until dragCursor becomes null; each pass moves the dragged
        /// item once if needed, then waits for its animation to finish.
        /// </summary>
        private void AnimationLoop(object state)
        {
            var animating = false;
            while (dragCursor != null)
            {
                var insertIndex = 0;
                var removeIndex = 0;
                lock (indexLock)
                {
                    insertIndex = targetIndex;
                    removeIndex = currentIndex;
                }

                // A move is needed only if the insertion point is outside removeIndex and
                // removeIndex+1, both of which leave the item in place. Example: item at 2 needs
                // no move for target 2 or 3, but does for 1 or 4.
                if (insertIndex >= 0 && (insertIndex < removeIndex || insertIndex > removeIndex + 1))
                { 
                    var toRemove = (ListBoxItem)ItemContainerGenerator.ContainerFromIndex(removeIndex);
                    // Invoke blocks until the UI thread has inserted the item and started the
                    // animation, so the wait below already sees animating as true.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        var data = toRemove.DataContext;
                        var animation = new DoubleAnimation(
                            toRemove.ActualHeight,
                            0.0,
                            new Duration(TimeSpan.FromMilliseconds(ITEM_ANIMATION_DURATION_MS)));
                        animation.Completed += (s, e1) =>
                        {
                            lock (indexLock)
                            {
                                // If the shrinking row was locked meanwhile and the dragged data
                                // sits at insertIndex, the indices swap so the new copy is removed
                                // and the old row kept.
                                if (GetLockItem(toRemove))
                                {
                                    if (List[insertIndex] == data)
                                    {
                                        var tmp = removeIndex;
                                        removeIndex = insertIndex;
                                        insertIndex = tmp;
                                    }
                                }
                                // The old entry is removed only after the shrink ends. Example:
                                // item at 1 to insert 4 puts data at 1 and 4 with currentIndex 4;
                                // removing at 1 gives currentIndex 3, and targetIndex 4 drops to
                                // 3.
                                List.RemoveAt(removeIndex);
                                if (removeIndex < currentIndex)
                                {
                                    --currentIndex;
                                }
                                if (targetIndex != currentIndex && targetIndex > removeIndex)
                                {
                                    --targetIndex;
                                }
                            }
                            // Clearing this ends the wait so the next pass can start.
                            animating = false;
                        };
                        toRemove.BeginAnimation(HeightProperty, animation);
                        animating = true;
                        // The item is inserted before the old row is removed, so both exist during
                        // the shrink; inserting above the old row pushes it down one. Example:
                        // item at 3 to insert 1 makes removeIndex 4.
                        List.Insert(insertIndex, data);
                        if (insertIndex < removeIndex)
                        {
                            ++removeIndex;
                        }
                        currentIndex = insertIndex;
                        SelectedIndex = insertIndex;
                    }), null);
                }
                do
                {
                    // Polls every 20 ms; each pass sleeps at least once even when nothing moves.
                    Thread.Sleep(20);
                } while (animating);
            }
        }

        private void OnDragOverItem(object sender, SurfaceDragDropEventArgs e)
        {
            // Only this list's own drag cursor is handled.
            if (e.Cursor != dragCursor) { return; }
            e.Handled = true;
            e.Effects = e.Cursor.AllowedEffects;

            // The sender may be an element inside the row, so the search walks up to its
            // ListBoxItem.
            var item = (sender as DependencyObject)?.FindVisualParent<ListBoxItem>();
            if (item == null || !item.IsEnabled) { return; }

            var index = ItemContainerGenerator.IndexFromContainer(item);
            var position = e.Cursor.GetPosition(item);
            // Positions outside the row are ignored, and the lower half aims at the slot after the
            // row. Example: row 2 of height 40 with Y 30 gives index 3.
            if (position.Y < 0.0 || position.Y > item.ActualHeight) { return; }
            if (position.Y > item.ActualHeight / 2.0) { ++index; }
            // In animated mode only the insertion point is recorded; AnimationLoop performs the
            // move.
            if (UseAnimation)
            {
                if (targetIndex == index) { return; }
                targetIndex = index;
            }
            else
            {
                // The decrement turns an insertion point after the item into its final position;
                // it runs only when index is not below currentIndex. Example: current 1 over the
                // lower half of row 3 gives 4, then 3, so the item lands at 3.
                if (index < currentIndex || --index > currentIndex)
                {
                    List.RemoveAt(currentIndex);
                    List.Insert(index, e.Cursor.Data);
                    SelectedIndex = index;
                    currentIndex = index;
                }
            }
        }

        private void OnQueryItem(object sender, QueryTargetEventArgs e)
        {
            // Over a locked row the dragged item's own row is proposed, so the cursor cannot
            // target the locked row.
            if (GetLockItem(sender as DependencyObject))
            {
                e.ProposedTarget = (FrameworkElement)ItemContainerGenerator.ContainerFromIndex(currentIndex);
                return;
            }
            // Past the list's bottom or top edge, the target stays on the current row and
            // auto-scrolling starts; back inside, scrolling stops.
            var pos = e.Cursor.GetPosition(this);
            if (pos.Y >= ActualHeight)
            {
                e.ProposedTarget = (FrameworkElement)ItemContainerGenerator.ContainerFromIndex(currentIndex);
                StartScrollingDown();
            }
            else if (pos.Y <= 0.0)
            {
                e.ProposedTarget = (FrameworkElement)ItemContainerGenerator.ContainerFromIndex(currentIndex);
                StartScrollingUp();
            }
            else
            {
                doScroll = false;
            }
        }

        private void OnTargetChanged(object sender, TargetChangedEventArgs e)
        {
            // With no target left, the item returns to dragStartIndex: through targetIndex in
            // animated mode, otherwise at once.
            if (e.Cursor.CurrentTarget == null)
            {
                if (UseAnimation)
                {
                    targetIndex = dragStartIndex;
                }
                else
                {
                    List.Remove(e.Cursor.Data);
                    List.Insert(dragStartIndex, e.Cursor.Data);
                    SelectedIndex = currentIndex = dragStartIndex;
                }
            }
            else
            {
                lastTarget = e.Cursor.CurrentTarget;
            }
        }

        private void OnDragCanceled(object sender, SurfaceDragDropEventArgs e)
        {
            StopDragging();
            e.Handled = true;
        }

        private void OnDragComplete(object sender, SurfaceDragCompletedEventArgs e)
        {
            StopDragging();
            e.Handled = true;
        }

        private void StopDragging()
        {
            // Runs on both cancel and completion; uses false if nothing was saved.
            AllowDrop = savedAllowDrop ?? false;
            savedAllowDrop = null;
            // Clearing this ends AnimationLoop and marks the drag as over for every handler.
            dragCursor = null;
            Mouse.OverrideCursor = savedOverrideCursor;
            savedOverrideCursor = null;
            doScroll = false;
            ScrollIntoView(List[currentIndex]);
        }

        private void StartScrollingDown()
        {
            // An unfinished earlier task blocks a new one.
            if (scrollTask != null && scrollTask.Status != TaskStatus.RanToCompletion) { return; }
            // Scans upward for the last row whose bottom edge lies inside the list and steps to
            // the row after it; rows without containers are skipped. Example: 10 rows with row 5
            // ending inside gives 6.
            var startIndex = List.Count - 1;
            while (startIndex >= 0)
            {
                var element = (FrameworkElement) ItemContainerGenerator.ContainerFromIndex(startIndex);
                if (element != null && element.TranslatePoint(new Point(0, element.ActualHeight), this).Y < ActualHeight)
                {
                    ++startIndex;
                    break;
                }
                --startIndex;
            }
            // When the last row already ends inside the list, startIndex equals Count and nothing
            // scrolls.
            if (startIndex >= List.Count) { return; }
            doScroll = true;
            // Every 500 ms, until doScroll is cleared or the list ends, brings the next row into
            // view on the UI thread.
            scrollTask = Task.Run(() =>
            {
                do
                {
                    var item = List[startIndex];
                    Thread.Sleep(500);
                    if (!doScroll) { break; }
                    Dispatcher.BeginInvoke(new Action(() => ScrollIntoView(item)));
                } while (++startIndex < List.Count);
                // Clearing the field lets the next query start a fresh task.
                scrollTask = null;
            });
        }

        private void StartScrollingUp()
        {
            if (scrollTask != null && scrollTask.Status != TaskStatus.RanToCompletion) { return; }
            // Scans down for the first row whose top edge lies below the list's top and steps back
            // to the row above it.
            var startIndex = 0;
            while (startIndex < List.Count)
            {
                var element = (FrameworkElement)ItemContainerGenerator.ContainerFromIndex(startIndex);
                if (element != null && element.TranslatePoint(new Point(), this).Y > 0)
                {
                    --startIndex;
                    break;
                }
                ++startIndex;
            }
            // When row 0 already starts inside the list, startIndex is -1 and nothing scrolls.
            if (startIndex < 0) { return; }
            doScroll = true;
            scrollTask = Task.Run(() =>
            {
                do
                {
                    var item = List[startIndex];
                    Thread.Sleep(500);
                    if (!doScroll) { break; }
                    Dispatcher.BeginInvoke(new Action(() => ScrollIntoView(item)));
                } while (--startIndex >= 0);
                scrollTask = null;
            });
        }

        private static OrderableListBox FindList(object sender)
        {
            // Senders that are not a SurfaceThumb yield null.
            var thumb = sender as SurfaceThumb;
            if (thumb == null) { return null; }
            return thumb.FindVisualParent<OrderableListBox>();
        }
        
        private static DataTemplate GetDragCursorTemplate(DependencyObject obj)
        {
            return (DataTemplate) obj.GetValue(DragCursorTemplateProperty);
        }
        private static void SetDragCursorTemplate(DependencyObject obj, DataTemplate value)
        {
            obj.SetValue(DragCursorTemplateProperty, value);
        }

        /// <summary>
        /// Acts only when a ListBoxItem inside a list is locked while it is being dragged, and then
        /// cancels that drag.
        /// </summary>
        private static void OnLockChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as ListBoxItem;
            if (item == null) { return; }
            if (!(e.NewValue is bool) || !(bool) e.NewValue) { return; }
            var list = item.FindVisualParent<OrderableListBox>();
            if (list == null) { return; }
            if (list.dragCursor != null && list.dragCursor.Data == item.DataContext)
            {
                SurfaceDragDrop.CancelDragDrop(list.dragCursor);
            }
        }

        /// <summary>
        /// Always returns the draggable template, keeping the requested one in InnerItemTemplate.
        /// </summary>
        private static object CoerceItemTemplate(DependencyObject d, object baseValue)
        {
            var self = (OrderableListBox)d;
            self.InnerItemTemplate = baseValue as DataTemplate;
            return self.GetOverrideItemTemplate();
        }

        private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The binding sits on each row container, so the sender is a row and not the list.
            // Select-all is ignored during a drag.
            if (dragCursor != null) { return; }
            // Multiple and Extended select every item; Single is switched to Multiple for the
            // select-all and remembered so OnSelectionChanged can restore it; any other value
            // throws.
            switch (SelectionMode)
            {
                case SelectionMode.Multiple:
                case SelectionMode.Extended:
                    SetSelectedItems(List);
                    break;
                case SelectionMode.Single:
                    savedSelectionMode = SelectionMode;
                    SelectionMode = SelectionMode.Multiple;
                    SetSelectedItems(List);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("SelectionMode");
            }
            e.Handled = true;
            Keyboard.Focus(this);
        }

        private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Removes the selected items, skipping locked rows and items without a container; the
            // selection is copied first because removing from the source changes SelectedItems.
            var self = sender as OrderableListBox;
            if (self == null || self.SelectedItems.Count == 0) { return; }
            if (self.dragCursor != null) { return; }
            var items = new List<object>(self.SelectedItems.Count);
            foreach (var item in self.SelectedItems) { items.Add(item); }
            foreach (var item in items)
            {
                var container = self.ItemContainerGenerator.ContainerFromItem(item);
                if (container == null) { continue; }
                if (!GetLockItem(container))
                {
                    self.List.Remove(item);
                }
            }
        }
    }
}
