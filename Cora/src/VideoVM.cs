using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Lanlefen.Drivers;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Xml;
using System.Windows.Threading;

namespace Lanlefen
{
    /// <summary>
    /// ViewModel for a video feed.
    /// It has a reference (which can be set) also it can compute the difference to a reference.
    /// </summary>
    public class VideoVM : IDisposable, INotifyPropertyChanged, IErrorProvider
    {
        #region fields

        /// <summary>
        /// When true, the next captured frame is copied into the reference before the difference is
        /// computed. The constructor sets it, so the first frame of the first session becomes the
        /// reference.
        /// </summary>
        private bool resetDiffOnNextImg = false;

        private const string FAV_CAM_NODE = "FavoriteCamera";
        private const DispatcherPriority Priority = DispatcherPriority.Background;

        private FrameworkElement videoSettings = null;

        private bool isVideoRunning = false;
        private bool isVideoToolShown = false;
        private bool canChangeVideoTool;
        /// <summary>
        /// The capture loop in RunVideo runs only while this is true. BeginCloseCam clears it, and
        /// InitCam sets it before starting the loop.
        /// </summary>
        private bool runVideo = false;         // set to false to stop loop of "RunVideo*"
        private Int32Rect frameRect;
        private int frameSize;

        private IVideoDriver video = null;

        private WriteableBitmap videoFeedWB;
        private WriteableBitmap diffFeedWB;

        private ImageSettings settings;

        private byte[] referenceImage;
        private byte[] diffImage;
        private byte[] currentImage;

        private string startStopText = "Open Camera";
        private bool isVideoDriverReady = true;

        /// <summary>
        /// Timeout in milliseconds for handing a frame to the UI thread. A frame that is not
        /// written within this time is dropped.
        /// </summary>
        private readonly int WpfAccessTimeout = 1000;
        /// <summary>
        /// BeginCloseCam cancels this so a pending UI write is abandoned. InitCam replaces it for
        /// each session, because a cancelled source stays cancelled.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        private Exception error;
        #endregion

        public VideoVM()
        {
            CanChangeVideoTool = true;
            resetDiffOnNextImg = true;
            // This only raises the flag. The copy happens on the capture thread when the next
            // frame arrives.
            SetRefCmd = new DelegateCmd(_ => resetDiffOnNextImg = true);
            ImageExportCmd = new DelegateCmd(OnImageExport);
        }

        #region commands
        public DelegateCmd SetRefCmd { get; private set; }
        public ICommand ImageExportCmd { get; private set; }

        #endregion

        #region private methods
        private void WriteBmpAsPng(BitmapSource src, string path)
        {
            // FileMode.Create overwrites an existing file at the path.
            using (var fileStream = new FileStream(path, FileMode.Create))
            {
                var encoder = new PngBitmapEncoder();
                var newFrame = BitmapFrame.Create(src);
                encoder.Frames.Add(newFrame);
                encoder.Save(fileStream);
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// Optional control related to the video.
        /// Property notifies.
        /// </summary>
        public FrameworkElement VideoSettings
        {
            get { return videoSettings; }
            private set
            {
                videoSettings = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Flag if camera is running.
        /// Property notifies.
        /// </summary>
        public bool IsVideoRunning
        {
            get { return isVideoRunning; }
            private set
            {
                isVideoRunning = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Text of start and stop button.
        /// Property notifies.
        /// </summary>
        public string StartStopText
        {
            get { return startStopText; }
            private set
            {
                startStopText = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Flag if GUI element is shown.
        /// If set to tru camera tool is opened and if it is set to false camera tool is closed.
        /// Property notifies.
        /// </summary>
        public bool IsVideoToolShown
        {
            get { return isVideoToolShown; }
            set
            {
                // Repeated assignments do nothing. This is also why InitCam can set this to true
                // without starting a second initialization.
                if (isVideoToolShown == value)
                {
                    return;
                }

                isVideoToolShown = value;
                NotifyPropertyChanged();
                // IsVideoDriverMissing has no setter, so bindings re-read it only when this is
                // raised.
                NotifyPropertyChanged("IsVideoDriverMissing");
                if (value)
                {
                    BeginInitCam();
                }
                else
                {
                    BeginCloseCam();
                }
            }
        }

        /// <summary>
        /// Flag of IDS camera driver is missing.
        /// Property only getter so it will never notify changes.
        /// </summary>
        public bool IsVideoDriverMissing
        {
            // Reported by the IDS driver itself, independent of whether a camera is connected.
            get { return !IDSVideoDriver.IsVideoDriverInstalled; }
        }

        /// <summary>
        /// Flag to block camera to alter if no command is pending.
        /// Property notifies.
        /// </summary>
        public bool CanChangeVideoTool
        {
            get { return canChangeVideoTool; }
            private set
            {
                canChangeVideoTool = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// If busy you cannot send any action to the camera.
        /// Property notifies.
        /// </summary>
        public bool IsVideoDriverReady
        {
            get { return isVideoDriverReady; }
            private set
            {
                isVideoDriverReady = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Favorite camera or null if not set
        /// </summary>
        public CameraInfo FavoriteCamera { get; set; }
        #endregion

        #region begin close methods
        /// <summary>
        /// Throws while a previous initialization is still in progress. The actual opening runs on
        /// a thread-pool thread.
        /// </summary>
        internal void BeginInitCam()
        {
            if (!IsVideoDriverReady)
            {
                throw new InvalidOperationException("Camera is already initialized");
            }
            IsVideoRunning = false;
            IsVideoDriverReady = false;
            ThreadPool.QueueUserWorkItem(_ => InitCam());
        }

        internal void BeginCloseCam()
        {
            // Does nothing unless the capture loop is running. The driver is disposed and the
            // flags reset in RunVideo's finally block, not here.
            if (!IsVideoRunning)
            {
                return;
            }
            StartStopText = "Closing...";
            CanChangeVideoTool = false;
            runVideo = false;
            cancellationTokenSource.Cancel();
        }
        #endregion

        public void Dispose()
        {
            video?.Dispose();
        }

        #region notification pattern
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged == null)
            {
                return;
            }

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region initialize camera thread
        private void InitCam()
        {
            // Clears the error from the previous attempt.
            Error = null;
            try
            {
                StartStopText = "Opening...";
                CanChangeVideoTool = false;
                IVideoDriver currentVideo = null;
                var detector = new IDSCameraEnumerator();
                // The favorite is matched by serial number only. A null driver for it is reported
                // as the favorite not found.
                if (FavoriteCamera != null)
                {
                    var favInfo = detector
                        .GetCameraList()
                        .FirstOrDefault(info => info.SerialNumber == FavoriteCamera.SerialNumber);
                    currentVideo = detector.GetDriver(favInfo);
                    if (currentVideo == null)
                    {
                        throw new InvalidOperationException("Favorite camera not found. Please check the settings.");
                    }
                }
                else
                {
                    // Without a favorite, exactly one detected camera is required.
                    var availableDrivers = detector.DetectDevices();
                    if (availableDrivers.Count == 0)
                    {
                        throw new InvalidOperationException("No camera available");

                    }
                    if (availableDrivers.Count > 1)
                    {
                        throw new InvalidOperationException("More than one camera found. Please select a favorite camera in the settings.");
                    }
                    currentVideo = availableDrivers.Single();
                }
                video = currentVideo;

                video.Connect();
                video.Activate();
                settings = video.GetImageSettings();
                frameRect = new Int32Rect(0, 0, settings.PixelWidth, settings.PixelHeight);
                // The buffer size uses the stride, which may include row padding. For example, a
                // stride of 1920 bytes and a height of 1080 rows gives 2,073,600 bytes.
                frameSize = settings.Stride * settings.PixelHeight;

                // WriteableBitmap is a DispatcherObject, so it must be created on the UI thread
                // that later writes to it in OnNewFrame.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    videoFeedWB = new WriteableBitmap(settings.PixelWidth, settings.PixelHeight, 96, 96, settings.Format, null);
                    diffFeedWB = new WriteableBitmap(settings.PixelWidth, settings.PixelHeight, 96, 96, settings.Format, null);
                });

                VideoFeed = videoFeedWB;
                NotifyPropertyChanged("VideoFeed");
                DiffFeed = diffFeedWB;
                NotifyPropertyChanged("DiffFeed");
                cancellationTokenSource?.Dispose();
                cancellationTokenSource = new CancellationTokenSource();
                // These must be true before the task starts, or the loop would exit at once, and a
                // loop that fails at once could not clear IsVideoRunning.
                IsVideoRunning = true;
                runVideo = true;
                Task.Run(RunVideo);
                // The field is already true when opened through the property, so this returns
                // early without re-initializing.
                IsVideoToolShown = true;

                StartStopText = "Close";
                var videoConfig = video.LoadConfiguration();

                videoConfig.Register(video);
                Application.Current.Dispatcher.Invoke(() => VideoSettings = new VideoSettingsControl() { DataContext = videoConfig });
            }
            catch (Exception ex)
            {
                // A running capture loop releases the camera when it ends; a camera without one
                // is released here.
                if (IsVideoRunning) runVideo = false; else video?.Dispose();
                StartStopText = "Open Camera";
                Error = ex;
                return;
            }
            finally
            {
                // Runs on success and failure alike, so a new open attempt is possible afterwards.
                IsVideoDriverReady = true;
                CanChangeVideoTool = true;
            }
        }
        #endregion

        #region generic video feed logic
        /// <summary>
        /// ptr must point to at least frameSize bytes in the format returned by GetImageSettings.
        /// </summary>
        private void OnNewFrame(IntPtr ptr)
        {
            Marshal.Copy(ptr, currentImage, 0, currentImage.Length);
            if (resetDiffOnNextImg)
            {
                resetDiffOnNextImg = false;
                Marshal.Copy(ptr, referenceImage, 0, referenceImage.Length);
            }

            // The subtraction is per byte, not per pixel, and wraps around. For example, reference
            // 10 minus current 30 gives 236.
            for (int i = 0; i < currentImage.Length; i++)
            {
                diffImage[i] = (byte)(referenceImage[i] - currentImage[i]);
            }
            try
            {
                // Runs at Background priority, so a busy UI delays frames rather than blocking
                // input. A timeout or cancellation drops only this frame.
                Application.Current.Dispatcher.Invoke(() =>
                    {
                        videoFeedWB.WritePixels(frameRect, ptr, frameSize, settings.Stride);
                        diffFeedWB.WritePixels(frameRect, diffImage, settings.Stride, 0);
                    },
                    Priority,
                    cancellationTokenSource.Token,
                    TimeSpan.FromMilliseconds(WpfAccessTimeout));
            }
            catch (TimeoutException)
            {
            } //ignore WPF update timout
            catch (TaskCanceledException)
            {
            } //ignore cancel exception
        }

        private void RunVideo()
        {
            // Buffers are reallocated for each session to match the current frame size, so the
            // first frame of each opening becomes the new reference.
            referenceImage = new byte[frameSize];
            resetDiffOnNextImg = true;
            diffImage = new byte[frameSize];
            currentImage = new byte[frameSize];
            try
            {
                while (runVideo)
                {
                    video.FetchNewImage(OnNewFrame);
                }
            }
            catch (Exception ex)
            {
                Error = ex;
            }
            finally
            {
                video.Dispose();
                IsVideoRunning = false;
                CanChangeVideoTool = true;
                StartStopText = "Open Camera";
            }
        }
        #endregion

        #region actual camera feed (since this tool has two) [members needed for binding]

        /// <summary>
        /// These are assigned off the UI thread in InitCam and notified there by name.
        /// </summary>
        public ImageSource VideoFeed { get; private set; }
        public ImageSource DiffFeed { get; private set; }

        #endregion

        public bool HasError
        {
            get { return Error != null; }
        }

        public string ErrorMessage
        {
            get { return Error?.Message; }
        }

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

        private void OnImageExport(object parameter)
        {
            // Nothing to export before a camera has been opened once.
            if (videoFeedWB == null || diffFeedWB == null)
            {
                return;
            }

            if (videoFeedWB.Height == 0 || diffFeedWB.Height == 0)
            {
                return; //we dont have an image anyway
            }

            var dialog = new SaveFileDialog()
            {
                DefaultExt = ".png",
                FileName = @"image_" + DateTime.Now.ToString(@"yyyy.MM.dd_HH.mm.ss") + @".png",
                Filter = "png files (*.png)|*.png",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            };
            if (dialog.ShowDialog() != true)
            {
                return; //result not confirmed
            }
            // The difference image goes next to the chosen file. For example, "scan.png" becomes
            // "scan.diff.png".
            var diffFileName = Path.ChangeExtension(dialog.FileName, "diff.png");
            try
            {
                // If the first write fails, the difference image is not written.
                WriteBmpAsPng(videoFeedWB, dialog.FileName);
                WriteBmpAsPng(diffFeedWB, diffFileName);
            }

            catch (Exception exc)
            {
                // Export failures are shown in a message box and are not stored in Error.
                MessageBox.Show(UI.C_ExportErrorMsg(dialog.FileName, exc.Message), UI.C_ExportErrorCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        internal List<CameraInfo> GetAvailableCameras()
        {
            if (IsVideoDriverMissing)
            {
                // Returns an empty list so the IDS enumerator is not used without its driver.
                return new List<CameraInfo>();
            }
            return new IDSCameraEnumerator().GetCameraList()
                .Select(info => new CameraInfo(info))
                .ToList();
        }

        internal XmlDocument GetFavoriteCameraConfig()
        {
            XmlDocument doc = new XmlDocument();
            // SetFavoriteCameraConfig looks for this element name among the document's top-level
            // nodes, so both methods must use it.
            XmlElement root = doc.CreateElement(FAV_CAM_NODE);
            doc.AppendChild(root);
            CameraInfoSerializer.WriteToXml(doc, root, FavoriteCamera);
            return doc;
        }

        internal void SetFavoriteCameraConfig(XmlDocument setting)
        {
            XmlElement favoriteCam = setting?.ChildNodes.OfType<XmlElement>().FirstOrDefault(node => node.Name == FAV_CAM_NODE);
            // A null document or a missing node leaves the current favorite unchanged.
            if (favoriteCam == null)
            {
                return;
            }
            FavoriteCamera = CameraInfoSerializer.ReadFrom(favoriteCam);
        }
    }
}
