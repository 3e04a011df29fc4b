/*
 * Defines the abstract base for pressure items. Subclasses supply the duration, deep copying,
 * comparison and visitor dispatch. The base holds two flags whose setters raise PropertyChanged
 * only when the value really changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Lanlefen.PressureItems
{
    public abstract class PressureItem : INotifyPropertyChanged
    {
        private bool isActive;
        private bool preemptsSequence;
        
        public abstract Time Duration { get; set; }

        public abstract PressureItem DeepCopy();
        public abstract bool IsSame(PressureItem other);
        /// <summary>
        /// Lets a visitor walk an item tree without type checks; the plotter in this document
        /// reaches each item only through this call.
        /// </summary>
        internal abstract void Accept(IPressureItemVisitor visitor);

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsActive
        {
            get => isActive;
            set
            {
                // Skipping an equal value keeps bound views from being notified when nothing
                // changed.
                if (Equals(isActive, value)) return;
                isActive = value;
                NotifyPropertyChanged(nameof(IsActive));
            }
        }

        public bool PreemptsSequence
        {
            get => preemptsSequence;
            set
            {
                if (Equals(preemptsSequence, value)) return;
                preemptsSequence = value;
                NotifyPropertyChanged(nameof(PreemptsSequence));
            }
        }

        protected void NotifyPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
