/*
 * Code-behind for a user control whose only work is loading its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows;

namespace Lanlefen
{
    /// <summary>
    /// Interaction logic for VideoSettingsControl.xaml
    /// </summary>
    public partial class VideoSettingsControl : UserControl
    {
        public VideoSettingsControl()
        {
            InitializeComponent();
           
        }
    }
}
