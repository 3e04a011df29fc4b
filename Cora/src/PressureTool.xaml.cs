/*
 * Hosts a pressure plot and the list of pressure sets for a PressureControlVM taken from the
 * DataContext. When the DataContext is set, the view model gets DrawMultiPath as its plotting
 * callback and the control's current size, and later canvas size changes are forwarded the same
 * way. On load, 64 polylines are placed in canvasGrid, and DrawMultiPath spreads each plotted
 * point list over them on the UI thread. Button handlers read the PressureItem from the clicked
 * element's DataContext and then activate, edit, remove or clone it in vm.PressureSets. Adding and
 * editing go through a modal PressureEditControl.
 */
using Lanlefen.PressureItems;
using Microsoft.Surface.Presentation.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Lanlefen
{

    /// <summary>
    /// Interaction logic for PressureTool.xaml
    /// </summary>
    public partial class PressureTool : UserControl
    {
        #region Variables
        /// <summary>
        /// Pool of polylines that DrawMultiPath fills in order. It stays empty until the control
        /// loads with a view model, and until then plotting does nothing.
        /// </summary>
        private List<Polyline> segments = new List<Polyline>();
        private PressureControlVM vm;

        /// <summary>
        /// Created by the first non-empty call of DrawSinglePath and reused by later calls.
        /// </summary>
        private Path singlePath;
        /// <summary>
        /// Both ranges are read through vm, so they can be used only once a view model is set. They
        /// are passed to each PressureEditVM that the add and edit dialogs use.
        /// </summary>
        private Range<Pressure> PressureRange { get { return vm.Range; } }
        private Range<Time> DurationRange { get { return vm.DurationRange; } }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public PressureTool()
        {
            InitializeComponent();

            Loaded += PressureTool_Loaded;
            DataContextChanged += PressureTool_DataContextChanged;
        }

        private void PressureTool_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext that is null or not a PressureControlVM leaves nothing to plot.
            vm = e.NewValue as PressureControlVM;
            if (vm == null) return;
            // Registering the callback when the view model attaches lets it plot at once.
            // DrawMultiPath ignores calls until the polylines exist.
            vm.SetPlottingAction(DrawMultiPath);
            vm.SetPlotSize(this.RenderSize);
        }

        #region Events
        private void PressureTool_Loaded(object sender, EventArgs e)
        {
            if (vm == null) return;
            vm.BannerBoxVM.SetBannerBoxMaxHeight(100);
            vm.BannerBoxVM.BeginShowBanner(AdornerDecorator, Dispatcher);


            // Replaces the list made at construction or at an earlier load, so the drawing code
            // sees the polylines that are actually in the grid.
            foreach (var old in segments) canvasGrid.Children.Remove(old);
            segments = new List<Polyline>();
            for (var i = 0; i < 64; i++)
            {
                // Each polyline takes its stroke from the CytoBlue resource, and FindResource
                // throws if that resource is not in scope.
                var p = new Polyline() { Stroke = (Brush)FindResource("CytoBlue"), StrokeThickness = 1 };
                segments.Add(p);
                canvasGrid.Children.Add(p);
            }
        }

        /// <summary>
        /// Manages drawing in the canvas
        /// </summary>
        /// <param name="points"></param>
        private void DrawSinglePath(IEnumerable<Point> points)
        {
            // An empty list clears the existing path instead of building a geometry with no start
            // point.
            if (!points.Any())
            {
                if (singlePath == null) return;

                Dispatcher.Invoke(new Action(() => { singlePath.Data = null; }));
                return;
            }

            if (singlePath == null)
            {
                // The Path is created inside the dispatcher call because it is added to canvasGrid
                // there.
                Dispatcher.Invoke(new Action(() =>
                {
                    singlePath = new Path()
                    {
                        Stroke = new SolidColorBrush(Color.FromRgb(0x81, 0xCF, 0xF4)),
                        StrokeThickness = 1
                    };

                    canvasGrid.Children.Add(singlePath);
                }));
            }
            // The geometry is built on the calling thread and frozen, which is what lets a WPF
            // Freezable made on one thread be assigned on the dispatcher thread. BeginFigure
            // starts at the first point, and PolyLineTo runs through all points, the first
            // included, with the figure neither filled nor closed.
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure(points.First(), false, false);
                context.PolyLineTo(points.ToArray(), true, false);
            }
            geometry.Freeze();

            Dispatcher.Invoke(new Action(() => { singlePath.Data = geometry; }));
        }

        private void DrawMultiPath(IEnumerable<Point> points)
        {
            if (!this.segments.Any())
                return;

            int segmentIndex = 0;
            var pointCount = points.Count();
            Application application = Application.Current;
            if (application == null) return;
            // Invoke is synchronous, so the call returns only after the polylines have been
            // updated on the UI thread.
            application.Dispatcher.Invoke(new Action(() =>
            {
                // Chunks start every 63 points but take 64, so each polyline begins at the last
                // point of the one before it and the curve has no gaps. For example, 130 points
                // give chunks 0–63, 63–126 and 126–129 in three polylines.
                for (int i = 0; i < pointCount; i += 63)
                    this.segments[segmentIndex++].Points = new PointCollection(points.Skip(i).Take(64));
                // Polylines left over from a longer earlier plot are emptied. The loop stops at
                // the first one that is already null, because filled polylines always form a run
                // from the start. With zero points, every filled polyline is cleared.
                while (segmentIndex < this.segments.Count && this.segments[segmentIndex].Points != null)
                    this.segments[segmentIndex++].Points = null;
            }));
        }

        /// <summary>
        /// Handles Canvas size change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (vm == null)
                return;
            // Keeps the view model's plot size in step with the canvas.
            vm.SetPlotSize(e.NewSize);
        }

        /// <summary>
        /// Applies selected pressure set
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ApplyPressure_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement src = sender as FrameworkElement;
            if (src == null) return;
            // The clicked element's DataContext is the item it was templated for, and the cast
            // throws if it is anything other than a PressureItem.
            PressureItem pressureSet = (PressureItem)src.DataContext;
            vm.Activate(pressureSet);
        }

        /// <summary>
        /// Adds a new PressureItem
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddPressure_Click(object sender, RoutedEventArgs e)
        {
            // A new item starts from an edit model built from the current pressure and duration
            // ranges.
            var pressureEditVM = new PressureEditVM(PressureRange, DurationRange);
            var dialog = new PressureEditControl() { DataContext = pressureEditVM, Owner = Window.GetWindow(this) };
            // ShowDialog returns null or false when the dialog is not accepted, and in both cases
            // nothing is added.
            if (!(dialog.ShowDialog() ?? false))
                return;
            var pressureSet = pressureEditVM.GetResult();
            vm.PressureSets.Add(pressureSet);
        }
        private void UpdatePressure_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement src = sender as FrameworkElement;
            if (src == null) return;
            PressureItem pressureSet = (PressureItem)src.DataContext;

            var pressureEditVM = new PressureEditVM(pressureSet, PressureRange, DurationRange);
            var dialog = new PressureEditControl() { DataContext = pressureEditVM, Owner = Window.GetWindow(this) };
            if (!(dialog.ShowDialog() ?? false))
                return;
            // Replacing the item at the same index keeps the edited set in its place in the list,
            // now as the new object from GetResult.
            var i = vm.PressureSets.IndexOf(pressureSet);
            vm.PressureSets.RemoveAt(i);
            vm.PressureSets.Insert(i, pressureEditVM.GetResult());
        }

        /// <summary>
        /// Removes a PressureItem
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemovePressure_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement src = sender as FrameworkElement;
            if (src == null) return;
            PressureItem pressureSet = (PressureItem)src.DataContext;
            vm.PressureSets.Remove(pressureSet);
        }

        private void ClonePressure_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement src = sender as FrameworkElement;
            if (src == null) return;
            PressureItem pressureSet = (PressureItem)src.DataContext;
            // The copy is appended at the end of the list, not next to its source.
            vm.PressureSets.Add(pressureSet.DeepCopy());
        }

        private void SurfaceTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return pushes the text into the bound property at once, since a TextBox Text binding
            // by default updates its source only on focus loss. The text is then selected for the
            // next entry.
            if (e.Key == Key.Return)
            {
                var textBox = (TextBox)sender;
                var bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);
                if (bindingExpression != null)
                    bindingExpression.UpdateSource();
                textBox.SelectAll();
                textBox.Focus();
            }
        }

        private void SurfaceTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            // Selecting all the text on focus and on load lets typed input replace the old value.
            textBox.SelectAll();
            textBox.Focus();
        }

        private void SurfaceTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            var textBox = (TextBox)sender;
            textBox.SelectAll();
            textBox.Focus();
        }

        private void TextBlock_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var block = sender as UIElement;
            if (block == null)
                return;
            // Fades the element in over 150 ms each time it gets a new DataContext.
            block.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(150))));
        }
        #endregion

    }
}
