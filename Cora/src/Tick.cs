/*
 * Change-notifying value holder for one tick of a ruler: a numeric Value, a DisplayOffset and a
 * MarginTop that can be bound and updated, plus an orientation fixed at construction. Each setter
 * raises PropertyChanged with its own name only when the new double differs from the stored one.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Lanlefen
{
    public class Tick : INotifyPropertyChanged
    {
        double value;
        double displayOffset;
        double marginTop;
        public event PropertyChangedEventHandler PropertyChanged;

        public double Value
        {
            get { return value; }
            set
            {
                // Uses an exact != on doubles, so NaN always counts as a change and raises the
                // event every time it is assigned.
                if (this.value != value)
                {
                    this.value = value;
                    OnPropertyChanged();
                }
            }
        }

        public double DisplayOffset
        {
            get { return displayOffset; }
            set
            {
                if (displayOffset != value)
                {
                    displayOffset = value;
                    OnPropertyChanged();
                }
            }
        }

        public double MarginTop
        {
            get { return marginTop; }
            set
            {
                if (marginTop != value)
                {
                    marginTop = value;
                    OnPropertyChanged();
                }
            }
        }

        public Ruler.RulerOrientation Orientation { get; private set; }

        /// <summary>
        /// Writes the fields directly, so construction raises no PropertyChanged. The int
        /// displayOffset is widened to double.
        /// </summary>
        public Tick(double value, int displayOffset, double marginTop, Ruler.RulerOrientation orientation)
        {
            this.value = value;
            this.displayOffset = displayOffset;
            this.marginTop = marginTop;
            Orientation = orientation;
        }

        /// <summary>
        /// Shorthand that sets both the offset and the margin to zero.
        /// </summary>
        public Tick(double value, Ruler.RulerOrientation orientation) : this(value, 0, 0, orientation) { }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, and derived classes can override
        /// this to react to changes.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
