using System.Windows;

namespace Lanlefen
{
    /// <summary>
    /// The flow measurement dialog over a FlowMeasurementVM.
    /// </summary>
    public partial class FlowMeasurementControl : Window
    {
        public FlowMeasurementControl()
        {
            InitializeComponent();
        }
    }
}
