/*
 * Holds the result of an update check and offers a command that opens the update address.
 * StartGetUpdateInfo creates an UpdateChecker for the given index location and queues
 * ReadUpdateInfo on the thread pool, logging any exception. AboutVM also calls ReadUpdateInfo
 * directly. HasUpdate is derived from UpdateLocation being non-null, and the location setter
 * announces both properties.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using log4net;
using Lanlefen.Updates;
using System.ComponentModel;
using System.Windows.Input;

namespace Lanlefen
{
    public class UpdateVM : INotifyPropertyChanged, IDisposable
    {
        private Uri updateLocation;
        private UpdateChecker updateChecker;

        public event PropertyChangedEventHandler PropertyChanged;

        public Uri UpdateLocation
        {
            get { return updateLocation; }
            set
            {
                if (Equals(value, updateLocation)) return;
                updateLocation = value;
                OnPropertyChanged();
                // HasUpdate has no backing field, so its change is announced here together with
                // the location.
                OnPropertyChanged(nameof(HasUpdate));
            }
        }

        public bool HasUpdate
        {
            get
            {
                return updateLocation != null;
            }
        }

        public ICommand RequestNavigateCmd { get; private set; }

        private static ILog Logger
        {
            get { return LogManager.GetLogger(nameof(UpdateVM)); }
        }

        public UpdateVM()
        {
            // The command routes to OnRequestNavigate.
            this.RequestNavigateCmd = new DelegateCmdNoParam(this.OnRequestNavigate);
        }

        public void OnRequestNavigate()
        {
            // Opens the address only when UpdateChecker.IsValidUpdateLocation accepts the current
            // location.
            if (UpdateChecker.IsValidUpdateLocation(UpdateLocation))
            {
                Process.Start(UpdateLocation.ToString());
            }
        }

        public void StartGetUpdateInfo(Uri indexLocation)
        {
            this.updateChecker = new UpdateChecker(indexLocation);
            ThreadPool.QueueUserWorkItem(GetUpdateInfo);
        }

        /// <summary>
        /// Needs the checker that StartGetUpdateInfo creates. Only a positive result writes
        /// UpdateLocation; a negative one leaves any earlier location, and with it HasUpdate,
        /// unchanged. Exceptions from the checker reach the caller.
        /// </summary>
        public void ReadUpdateInfo()
        {
            UpdateInfo info;
            if (updateChecker.IsUpdateAvailable(out info))
            {
                UpdateLocation = info.UpdateLocationUri;
            }
        }

        public void Dispose()
        {
            updateChecker.Dispose();
        }

        /// <summary>
        /// Wrapper for the pool thread that logs failures instead of letting them leave the worker.
        /// </summary>
        private void GetUpdateInfo(object state)
        {
            try
            {
                ReadUpdateInfo();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
