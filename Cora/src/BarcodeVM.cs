/*
 * Runs a background barcode reader whenever IsBarcodeToolShown turns true. It stops the reader
 * when IsBarcodeToolShown turns false or on disposal, and restarts it on the new port when
 * PortName changes while the tool is shown. Each run owns its own ManualResetEvent, kept in
 * cancelWait until StopReading takes and sets it, and its own copy of the port. The reader
 * publishes each code as RawBarcode and, decoded, as Barcode; scanner and decoding failures land
 * in Error. Property changes made by the reader are raised on its worker thread.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lanlefen.Drivers;
using log4net;

namespace Lanlefen
{
    /// <summary>
    /// While the barcode tool is shown, a DS457 scanner on PortName waits for cantilever codes off
    /// the UI thread; each code is decoded and published, a failure as Error.
    /// </summary>
    public class BarcodeVM : INotifyPropertyChanged, IErrorProvider, IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(BarcodeVM));

        private string portName;
        private bool isBarcodeToolShown;
        private bool canChangeBarcodeTool = true;
        private ManualResetEvent cancelWait;
        private CantileverBarcodeV1 barcode;
        private string rawBarcode;
        private Exception error;

        public event PropertyChangedEventHandler PropertyChanged;

        public string PortName
        {
            get => portName;
            set
            {
                if (portName == value)
                    return;
                portName = value;
                NotifyPropertyChanged();
                // A new port only takes effect by stopping the running reader and starting another
                // one on it.
                if (IsBarcodeToolShown)
                {
                    StopReading();
                    BeginReadBarcodes();
                }
            }
        }

        public bool IsBarcodeToolShown
        {
            get => isBarcodeToolShown;
            set
            {
                if (isBarcodeToolShown == value)
                    return;
                isBarcodeToolShown = value;
                NotifyPropertyChanged();
                if (value)
                    BeginReadBarcodes();
                else
                    StopReading();
            }
        }

        /// <summary>
        /// False while the scanner is being opened or closed.
        /// </summary>
        public bool CanChangeBarcodeTool
        {
            get => canChangeBarcodeTool;
            private set
            {
                canChangeBarcodeTool = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The last code read, decoded; null when it could not be decoded.
        /// </summary>
        public CantileverBarcodeV1 Barcode
        {
            get => barcode;
            private set
            {
                barcode = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The last code read, as text.
        /// </summary>
        public string RawBarcode
        {
            get => rawBarcode;
            private set
            {
                rawBarcode = value;
                NotifyPropertyChanged();
            }
        }

        public Exception Error
        {
            get => error;
            private set
            {
                error = value;
                NotifyPropertyChanged();
                // HasError and ErrorMessage are derived from Error, so they are announced together
                // with it.
                NotifyPropertyChanged(nameof(HasError));
                NotifyPropertyChanged(nameof(ErrorMessage));
            }
        }

        public bool HasError => Error != null;

        public string ErrorMessage => Error?.Message;

        public void Dispose()
        {
            StopReading();
        }

        private void BeginReadBarcodes()
        {
            // A fresh event per run, so stopping one reader never cancels the reader started after
            // it; the port is copied into a local for the same reason.
            var cancel = new ManualResetEvent(false);
            cancelWait = cancel;
            string port = PortName;
            // Stays false until the worker has opened the scanner, so the tool cannot be toggled
            // while the port is being opened.
            CanChangeBarcodeTool = false;
            Error = null;
            Task.Run(() => ReadBarcodes(port, cancel));
        }

        private void ReadBarcodes(string port, ManualResetEvent cancel)
        {
            try
            {
                using (var scanner = new DS457(port))
                {
                    CanChangeBarcodeTool = true;
                    // WaitOne(0) only polls the event; the blocking wait happens inside
                    // AwaitBarcode, which is handed the same event, and a null result is skipped.
                    while (!cancel.WaitOne(0))
                    {
                        var data = scanner.AwaitBarcode(cancel)?.ToArray();
                        if (data != null)
                            Publish(data);
                    }
                    // False again while the using block closes the scanner.
                    CanChangeBarcodeTool = false;
                }
            }
            catch (Exception e)
            {
                Logger.Warn("Reading barcodes on port '" + port + "' failed", e);
                // A failure to open or read ends this run; the tool stays shown but reads nothing
                // until it is toggled or the port changes.
                Error = e;
            }
            finally
            {
                // Each run disposes its own event; the field may still hold it, which is why
                // StopReading catches ObjectDisposedException.
                cancel.Dispose();
                CanChangeBarcodeTool = true;
            }
        }

        private void Publish(byte[] data)
        {
            // Set before decoding, so the text is shown even when it cannot be decoded.
            RawBarcode = Encoding.ASCII.GetString(data);
            try
            {
                Barcode = new CantileverBarcodeV1(data);
                Error = null;
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException)
            {
                // Only these decoding errors are kept per code; any other exception from the
                // decoder leaves Publish and ends the whole run through the catch in ReadBarcodes.
                Barcode = null;
                Error = e;
            }
        }

        private void StopReading()
        {
            // Taking the event and clearing the field in one atomic step means a second stop finds
            // null and sets nothing.
            var cancel = Interlocked.Exchange(ref cancelWait, null);
            try
            {
                cancel?.Set();
            }
            catch (ObjectDisposedException)
            {
                // The reader has ended already.
            }
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
