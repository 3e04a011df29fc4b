using System.Windows;

namespace Lanlefen
{
    /// <summary>
    /// The dialog to add or edit a pressure or a pressure sequence over a PressureEditVM.
    /// </summary>
    public partial class PressureEditControl : Window
    {
        public PressureEditControl()
        {
            InitializeComponent();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Plot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            (DataContext as PressureEditVM)?.UpdatePlot(e.NewSize);
        }
    }
}
