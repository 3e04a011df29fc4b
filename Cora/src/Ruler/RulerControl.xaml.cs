/*
 * Builds a ruler model from the pressure range of an IRangeVM data context and keeps it current.
 * Each change of the context moves the PropertyChanged subscription, and each Range change builds
 * a new RulerViewModel from the range bounds in the chosen Unit, the margin factor, the height and
 * the orientation. Size and tick-panel events only adjust the model already built.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Lanlefen.Ruler
{
    public partial class RulerControl : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(RulerOrientation), typeof(RulerControl),
                new PropertyMetadata(RulerOrientation.Right));

        public static readonly DependencyProperty UnitProperty =
            DependencyProperty.Register("Unit", typeof(Pressure.PressureUnits), typeof(RulerControl),
                new PropertyMetadata(default(Pressure.PressureUnits)));

        /// <summary>
        /// Kept so the handler for the old view model can be removed again, since the lambda that
        /// captures it can't be rebuilt later.
        /// </summary>
        private PropertyChangedEventHandler updateModelDelegate;

        public RulerControl()
        {
            InitializeComponent();

            DataContextChanged += RulerControl_DataContextChanged;
        }

        public RulerOrientation Orientation
        {
            get => (RulerOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public Pressure.PressureUnits Unit
        {
            get => (Pressure.PressureUnits)GetValue(UnitProperty);
            set => SetValue(UnitProperty, value);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void RulerControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is IRangeVM oldvm && updateModelDelegate != null) oldvm.PropertyChanged -= updateModelDelegate;
            if (e.NewValue is IRangeVM newvm)
            {
                updateModelDelegate = (_, args) => { UpdateModel(newvm, args); };
                newvm.PropertyChanged += updateModelDelegate;
                // A view model whose range is already there gets its model at once.
                if (newvm.Range != null) UpdateModel(newvm, new PropertyChangedEventArgs(nameof(newvm.Range)));
            }
        }
        private void UpdateModel(IRangeVM rangeVM, PropertyChangedEventArgs args)
        {
            // Only a Range change rebuilds the model; any other property of the view model is
            // ignored.
            if(args.PropertyName == nameof(rangeVM.Range))
            {
                Pressure.PressureUnits unit = default;
                RulerOrientation orientation = default;

                // Dependency properties must be read on the control's own thread, and
                // PropertyChanged may be raised from another thread, so the values are fetched
                // through the dispatcher.
                this.Dispatcher.Invoke(() =>
                {
                    unit = Unit;
                    orientation = Orientation;
                });
                Model = new RulerViewModel(rangeVM.Range.Min.To(unit), rangeVM.Range.Max.To(unit), rangeVM.PressureMarginFactor, ActualHeight, orientation);
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Until a Range has produced a model, size changes are dropped; the next model takes
            // ActualHeight instead.
            if (model != null) model.RulerHeight = e.NewSize.Height;
        }

        private void StackPanel_Loaded(object sender, RoutedEventArgs e)
        {
            if (model != null) model.TickHeight = ((StackPanel)e.Source).ActualHeight;
        }

        /// <summary>
        /// Raising PropertyChanged lets bindings switch to each newly built model instance.
        /// </summary>
        public RulerViewModel Model
        {
            get => model;
            private set
            {
                model = value;
                OnPropertyChanged(nameof(RulerControl.Model));
            }
        }

        private RulerViewModel model;
    }
}
