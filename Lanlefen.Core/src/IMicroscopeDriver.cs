using System;
using System.Xml;
using System.Xml.Serialization;

namespace Lanlefen
{
    public interface IMicroscopeDriver : IDriver
    {
        /// <summary>
        /// A range of focus positions.
        /// </summary>
        Range<Length> FocusPositionRange { get; }

        /// <summary>
        /// Raised when the focus moves without a call to SetFocusPosition, so cached positions must
        /// be reread.
        /// </summary>
        event Action OnExternalZPositionChange;

        event Action OnMagnificationChange;

        /// <summary>
        /// Returns the absolute position in the coordinate system of the focus driver.
        /// </summary>
        /// <returns></returns>
        Length GetFocusPosition();

        /// <summary>
        /// Sets the focus position.
        /// </summary>
        /// <param name="focusPosition"></param>
        void SetFocusPosition(Length focusPosition);

        /// <summary>
        /// Tell the focus drivers to start moving the focus in a certain direction, at a certain speed.
        /// This function must return immediately, to avoid stalling the microscope.
        /// </summary>
        void BeginMoveFocus(double umPerS);

        /// <summary>
        /// Tell the focus driver to stop moving the focus.
        /// This function must return immediately, to avoid stalling the microscope.
        /// </summary>
        void StopMoveFocus();

        /// <summary>
        /// Gets the currently mounted lens
        /// </summary>
        /// <returns></returns>
        LensInfo GetActiveLens();

        /// <summary>
        /// Gets the current optovar magnification factor. Returning null will be interpret as if no optovar is present in the optical pathway. Only relevant for inverted driver.
        /// </summary>
        /// <returns></returns>
        double? GetOptovarMagnification();

        /// <summary>
        /// Magnification of the camera adapter. Only relevant for inverted driver.
        /// </summary>
        double CameraAdapterMagnification { get; }

        /// <summary>
        /// Loads the active settings from unit. This may include default settings 
        /// that are only valid for the loaded parts of the device combination.
        /// </summary>
        IMicroscopeSettings ReadActiveSettings();

        /// <summary>
        /// Returns true, iff the device can change settings on runtime.
        /// This is the case for loadable technical combinations of microscope bodies and optical tables.
        /// </summary>
        /// <returns></returns>
        bool CanApplySettings(XmlNode node);

        /// <summary>
        /// Switches the microscope to the active session settings encoded in the node.
        /// </summary>
        void ApplySettings(XmlNode node, Action<string> errorReporter);

        /// <summary>
        /// Re-evaluate dynamic properties of the specified configuration.
        /// </summary>
        void BindSettings(IMicroscopeSettings settings);
    }
}
