using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;


namespace Lanlefen
{
    /// <summary>
    /// Shows the message of the IErrorProvider in its DataContext while it has an error.
    /// </summary>
    public class ErrorPresenter : TextBlock
    {
        public ErrorPresenter()
        {
            Foreground = Brushes.Red;
            TextWrapping = TextWrapping.Wrap;
            SetBinding(TextProperty, nameof(IErrorProvider.ErrorMessage));
            SetBinding(VisibilityProperty, new Binding(nameof(IErrorProvider.HasError)) { Converter = new BooleanToVisibilityConverter() });
        }
    }
}
