/*
 * Holds the application's view models and loads saved user settings into them. The constructor
 * creates the video, barcode, pressure and update view models once. ApplySettings then copies
 * values from the application settings into those children and into its own properties, ending
 * with the leak-check threshold. Setters raise PropertyChanged, and the error setter also raises
 * it for the two properties derived from it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Lanlefen
{
    public class AppVM : INotifyPropertyChanged, IErrorProvider
    {
        private bool stayOnTop=false;
        private bool isCompactMode;
        private Exception error;

        public VideoVM VideoVM { get; private set; }
        public BarcodeVM BarcodeVM { get; private set; }
        public PressureControlVM PressureControlVM { get; private set; }
        public UpdateVM UpdateVM { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public AppVM()
        {
            VideoVM = new VideoVM();
            BarcodeVM = new BarcodeVM();
            PressureControlVM = new PressureControlVM();
            IsCompactMode = false;
            UpdateVM = new UpdateVM();
        }
        public void ApplySettings()
        {
            StayOnTop = Properties.Settings.Default.window_ontop;
            BarcodeVM.PortName = Properties.Settings.Default.bc_port;
            // The tool is shown only when the saved flag and CanChangeBarcodeTool are both true.
            BarcodeVM.IsBarcodeToolShown = Properties.Settings.Default.window_showbc && BarcodeVM.CanChangeBarcodeTool;
            // The favourite camera is loaded before the next line because setting IsVideoToolShown
            // to true starts camera initialization, which reads FavoriteCamera to choose the
            // device.
            VideoVM.SetFavoriteCameraConfig(Properties.Settings.Default.favoriteCamera);
            VideoVM.IsVideoToolShown = Properties.Settings.Default.window_showcam;
            PressureControlVM.SetPressureSetConfig(Properties.Settings.Default.pressureItems);
            PressureControlVM.BannerBoxVM.ServerUri = Properties.Settings.Default.Banners_ServerUri;
            UpdateIndexLocation = Properties.Settings.Default.Updates_ServerUri;
            ApplyThresholds();
        }

        private void ApplyThresholds()
        {
            Pressure parsed;
            // The stored threshold is a string; if it does not parse as a Pressure, 0.2 pascal is
            // used, so the threshold is assigned either way.
            if (Pressure.TryParse(Properties.Settings.Default.flowLeakCheckThreshold, out parsed))
            {
                PressureControlVM.FlowLeakCheckThreshold.QuantifiedValue = parsed;
            }
            else
            {
                PressureControlVM.FlowLeakCheckThreshold.QuantifiedValue = Pressure.FromPascal(0.2);
            }
        }

        public bool StayOnTop
        {
            get { return stayOnTop; }
            set
            {
                stayOnTop = value;
                NotifyPropertyChanged();
            }
        }

        #region generic code
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters pass no argument; with
        /// no subscribers the method returns early.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged == null)
            {
                return;
            }

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
        public bool IsCompactMode
        {
            get { return isCompactMode; }
            set
            {
                isCompactMode = value;
                NotifyPropertyChanged();
            }
        }
        public bool HasError
        {
            get { return Error != null; }
        }

        public string ErrorMessage
        {
            get { return Error?.Message; }
        }

        /// <summary>
        /// HasError and ErrorMessage have no setters, so this setter raises their notifications; a
        /// null error makes HasError false and ErrorMessage null.
        /// </summary>
        public Exception Error
        {
            get { return error; }
            private set
            {
                error = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged("HasError");
                NotifyPropertyChanged("ErrorMessage");
            }
        }

        /// <summary>
        /// Assigned in ApplySettings, and raises no change notification.
        /// </summary>
        public Uri UpdateIndexLocation { get; private set; }
    }
}
