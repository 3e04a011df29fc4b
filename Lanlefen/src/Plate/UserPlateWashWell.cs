using System.Windows;

namespace Lanlefen.Plate
{
    /// <summary>
    /// A class representing a <see cref="Lanlefen.Plate.UserPlate"/> wash well
    /// </summary>
    public class UserPlateWashWell : IWashWell
    {
        /// <summary>
        /// Gets or sets the shape of the <see cref="UserPlateWashWell"/>.
        /// </summary>
        /// <value>
        /// The <see cref="Shape"/>.
        /// </value>
        public Shape Shape { get; private set; }

        /// <summary>
        /// Gets the name of the UserPlate the <see cref="UserPlateWashWell"/> belongs to.
        /// </summary>
        /// <value>
        /// The name of the user plate.
        /// </value>
        public string UserPlateName { get; private set; }

        /// <summary>
        /// Gets the ui location.
        /// </summary>
        /// <value>
        /// The ui location.
        /// </value>
        public System.Windows.Point UILocation { get; private set; }

        /// <summary>
        /// Gets the name of the UI.
        /// </summary>
        /// <value>
        /// The name of the UI.
        /// </value>
        public string UIName { get; set; }

        /// <summary>
        /// Gets the target position.
        /// </summary>
        /// <value>
        /// The target position.
        /// </value>
        public PlatePos2D WashPosition { get; private set; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="UserPlateWashWell"/> class.
        /// </summary>
        /// <param name="plateName">Name of the plate.</param>
        /// <param name="shape">The <see cref="Lanlefen.Plate.Shape"/>.</param>
        /// <param name="uiName">Name of the UI.</param>
        /// <param name="uiLocation">Location of the UI.</param>
        /// <param name="washPosition">The target position.</param>
        public UserPlateWashWell(string plateName, Shape shape, string uiName, System.Windows.Point uiLocation,
            PlatePos2D washPosition)
        {
            UserPlateName = plateName;
            Shape = shape;
            UIName = uiName;
            UILocation = uiLocation;
            WashPosition = washPosition;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserPlateWashWell"/> class.
        /// </summary>
        /// <param name="plateName">Name of the plate.</param>
        /// <param name="shape">The <see cref="Lanlefen.Plate.Shape"/>.</param>
        /// <param name="uiLocation">Location of the UI.</param>
        /// <param name="washPosition">The target position.</param>
        public UserPlateWashWell(string plateName, Shape shape, System.Windows.Point uiLocation,
            PlatePos2D washPosition) : this(plateName, shape, string.Empty, uiLocation, washPosition) { }

        /// <inheritdoc />
        public bool IsMergedFrom(IWashWell other)
        {
            // Wells of other IWashWell types never count as merged.
            var well = other as UserPlateWashWell;
            if(well == null)
            {
                return false;
            }

            // Identity is the plate name plus the UI name; shape and position are not compared.
            // Two wells with an empty UIName on the same plate therefore match each other.
            return well.UserPlateName == UserPlateName && well.UIName == UIName;
        }
    }
}
