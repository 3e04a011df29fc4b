using System.Windows.Controls;

namespace Lanlefen
{
    /// <summary>
    /// Shows the last cantilever barcode a BarcodeVM read.
    /// </summary>
    public partial class BarcodeTool : UserControl
    {
        public BarcodeTool()
        {
            InitializeComponent();
        }
    }
}
