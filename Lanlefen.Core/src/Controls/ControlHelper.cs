/*
 * Resolves the culture a WPF value converter should use: the ConverterCulture of the binding on
 * the given property, or else the current thread's UI culture.
 */
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Data;

namespace Lanlefen.Controls
{
    public class ControlHelper
    {
        public static CultureInfo GetConverterCulture(DependencyObject control, DependencyProperty property)
        {
            CultureInfo converterCulture = null;
            Binding binding = BindingOperations.GetBinding(control, property);
            if (binding != null) converterCulture = binding.ConverterCulture;
            // Falls back when the property has no binding or its ConverterCulture is unset.
            return converterCulture ?? Thread.CurrentThread.CurrentUICulture;
        }
    }
}
