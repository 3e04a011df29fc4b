/*
 * Abstract base for bindable values: subclasses supply the text Value, its Title and validation
 * through Error and the column indexer. This class raises PropertyChanged for them and tracks a
 * busy flag.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Lanlefen
{
	/// <summary>
	/// This class represents a value with a title and an unit, which can be displayed to the user.
	/// </summary>
	[DebuggerDisplay("{Title}={Value}; Error={Error}")]
	public abstract class QuantifiedValue : IDataErrorInfo, INotifyPropertyChanged
	{
		#region INotifyPropertyChanged implementation
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Called with no argument from a property setter, CallerMemberName fills in that
		/// property's name, as IsBusy does.
		/// </summary>
		protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Raises one event per name, in the given order, for a change that affects several
		/// properties.
		/// </summary>
		internal void NotifyPropertiesChanged(params string[] propertyNames)
		{
			if (PropertyChanged != null)
				foreach (var propertyName in propertyNames)
					PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		#region Fields

		/// <summary>
		/// This field holds the busy state.
		/// </summary>
		private bool isBusy;

		#endregion

		#region Properties depending on the measurment

		public abstract string Value { get; set; }

		public abstract string Title { get; protected set; }

		public virtual bool IsBusy
		{
			get
			{
				return this.isBusy;
			}
			set
			{
				// Returning early on an unchanged value means bindings are notified only on a real
				// change.
				if (Equals(this.isBusy, value))
					return;

				this.isBusy = value;
                NotifyPropertyChanged();
			}
		}

		#endregion

		#region IDataErrorInfo raising errors according to the given value


		public abstract string Error { get; }

		public abstract string this[string columnName] { get; }

		#endregion
	}
}
