namespace Lanlefen.Worktable {
	/// <summary>
	/// Labels positions on the work surface by role. None comes first, so it is the value of a
	/// default or unset field.
	/// </summary>
	public enum WorktableDataType {
		/// <summary>
		/// Means no position role is assigned.
		/// </summary>
		None,
		/// <summary>
		/// Single source position.
		/// </summary>
		SourcePosition,

		/// <summary>
		/// Single target position, for example closed wells are mapped to this type
		/// on export. (The termination data type is the associated source type)
		/// </summary>
		TargetPosition,

		/// <summary>
		/// Single position referring to a spectroscopy measurement.
		/// </summary>
		MeasurementPosition,

		/// <summary>
		/// Position used as an approach point for a measurement, not itself measured.
		/// </summary>
		ApproachPosition,

		/// <summary>
		/// Position referring to an AFM surface scan.
		/// </summary>
		Scan,

		/// <summary>
		/// Collection of positions referring to a spectroscopy spotting list.
		/// </summary>
		Spotting,

		/// <summary>
		/// Position referring to a heat map scan (scan operation on the thermal expansion map).
		/// </summary>
		HeatMap
	};
}
