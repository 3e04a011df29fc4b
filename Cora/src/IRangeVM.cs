/*
 * Exposes a pressure range and a margin factor, with change notification.
 */
using System.ComponentModel;

namespace Lanlefen
{
    public interface IRangeVM : INotifyPropertyChanged
    {
        Range<Pressure> Range { get; }
        double PressureMarginFactor { get; }
    }
}
