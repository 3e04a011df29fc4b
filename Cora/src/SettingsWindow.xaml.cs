/*
 * Code-behind for a settings window that lists serial port names and camera entries and lets the
 * user mark one camera as favourite. While the window is loaded, a timer polls once a second on a
 * pool thread: it refreshes PortNames and merges the cameras reported by the AppVM's VideoVM into
 * CameraInfos. The timer thread and the UI share CameraInfos through WPF collection
 * synchronization on camInfoSync, which is enabled on Loaded and disabled on Unloaded. Checkbox
 * handlers write the chosen favourite back to VideoVM.FavoriteCamera and clear the flag on the
 * other entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Microsoft.Surface.Presentation.Controls;

namespace Lanlefen
{
    /// <summary>
    /// Options window for application settings
    /// </summary>
    public partial class SettingsWindow : INotifyPropertyChanged
    {
        /// <summary>
        /// Replaced as a whole on each poll rather than edited in place.
        /// </summary>
        private List<string> portNames;
        /// <summary>
        /// Lock shared by WPF's collection synchronization and by every code path here that changes
        /// CameraInfos.
        /// </summary>
        private readonly object camInfoSync = new object();
        
        public SettingsWindow()
        {
            CameraInfos = new ObservableCollection<CameraInfo>();
            // The sorted default view puts favourites first, then entries not in use, then
            // ascending CameraId. For example, a favourite that is in use ranks above a free
            // non-favourite.
            ICollectionView view = CollectionViewSource.GetDefaultView(CameraInfos);
            if (view != null)
            {
                view.SortDescriptions.Add(new SortDescription("IsFavorite", ListSortDirection.Descending));
                view.SortDescriptions.Add(new SortDescription("InUse", ListSortDirection.Ascending));
                view.SortDescriptions.Add(new SortDescription("CameraId", ListSortDirection.Ascending));
            }    
            InitializeComponent();
            // Gives bindings an empty list before the first poll runs.
            this.PortNames = new List<string>();
            this.Loaded += SettingsWindow_Loaded;
            this.Unloaded += SettingsWindow_Unloaded;
        }

        public List<string> PortNames
        {
            get { return portNames; }
            private set
            {
                // Skips notification when the polled names match the current ones element by
                // element in the same order. The first assignment always goes through, because
                // portNames starts out null.
                if (portNames != null && portNames.SequenceEqual(value)) return;
                portNames = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PortNames)));
            }
        }

        public ObservableCollection<CameraInfo> CameraInfos { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void SettingsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            BindingOperations.EnableCollectionSynchronization(CameraInfos, camInfoSync);
            // With due time 0 and period 1000 ms, the first poll runs at once and then once a
            // second on a thread-pool thread.
            timer = new System.Threading.Timer(UpdateConnections, null, 0, 1000);
        }

        private void SettingsWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
            BindingOperations.DisableCollectionSynchronization(CameraInfos);
        }

        private System.Threading.Timer timer;

        private void UpdateConnections(object state)
        {
            // Runs on the timer thread, so the PortNames change notification is raised from there.
            PortNames = new List<string>(SerialPort.GetPortNames());

            AppVM appVM = null;
            // DataContext belongs to the window's UI thread, so it is read through a blocking
            // Dispatcher.Invoke. Polling does nothing until an AppVM is set.
            this.Dispatcher.Invoke(() => { appVM = this.DataContext as AppVM; });
            if (appVM == null)
            {
                return;
            }

            List<CameraInfo> cameras = appVM.VideoVM.GetAvailableCameras();
            var favorite = appVM.VideoVM.FavoriteCamera;
            // A null camera list leaves CameraInfos untouched for this tick.
            if (cameras != null)
                UpdateCameras(cameras, favorite);
        }

        /// <summary>
        /// Merges in place so existing entries keep their identity. Walking backwards lets RemoveAt
        /// run without skipping items, and each matched camera is taken out of presentCameras,
        /// which then holds only new cameras and is changed for the caller. Example: CameraInfos
        /// [A, B], present [B, C], favourite A. B merges and present becomes [C]; A is missing but
        /// kept as a not-present favourite; C is then appended, giving [A, B, C].
        /// </summary>
        private void UpdateCameras(List<CameraInfo> presentCameras, CameraInfo favorite)
        {
            lock (camInfoSync)
            {
                bool favoriteInList = false;
                // Mark all present
                for (int i = (CameraInfos.Count - 1); i >= 0; i--)
                {
                    var camInfo = CameraInfos[i];
                    // IndexOf matches by CameraInfo.Equals, so a camera reported again matches its
                    // existing entry.
                    int index = presentCameras.IndexOf(camInfo);
                    if (index < 0)
                    {
                        if (camInfo.Equals(favorite))
                        {
                            // This is the favorite camera -> keep in list - but set as not present!
                            camInfo.IsPresent = false;
                            camInfo.IsFavorite = true;
                            favoriteInList = true;
                        }
                        else
                        {
                            // camera not present anymore and not a favorite
                            CameraInfos.RemoveAt(i);
                        }
                    }
                    else
                    {
                        // camera has been plugged in again -> update data
                        camInfo.MergeFrom(presentCameras[index]);

                        // Removing the match here keeps it out of the add loop below.
                        presentCameras.RemoveAt(index);

                        if (camInfo.Equals(favorite))
                        {
                            camInfo.IsFavorite = true;
                            favoriteInList = true;
                        }
                    }
                }

                // Add all newly available cameras (only if there were none before)
                for (int i = 0; i < presentCameras.Count; i++)
                {
                    var cam = presentCameras[i];
                    // Also resets IsFavorite to false on each new camera that is not the
                    // favourite.
                    cam.IsFavorite = cam.Equals(favorite);
                    favoriteInList |= cam.IsFavorite;
                    CameraInfos.Add(cam);
                }

                // A favourite that is neither in the list nor present is inserted at index 0, so
                // it stays selectable.
                if (!favoriteInList && favorite != null)
                {
                    favorite.IsFavorite = true;
                    CameraInfos.Insert(0, favorite);
                }
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The sender's DataContext is the row's CameraInfo. A null here still clears
            // VideoVM.FavoriteCamera before the early return.
            var camInfo = (sender as FrameworkElement)?.DataContext as CameraInfo;
            if (this.DataContext is AppVM vm)
            {
                vm.VideoVM.FavoriteCamera = camInfo;
            }

            if (camInfo == null)
                return;
            
            // Keeps at most one box checked. Any Unchecked this causes on other items leaves the
            // new choice alone, because Item_Unchecked only clears a favourite equal to the
            // unchecked item. The timer thread changes the list under camInfoSync.
            lock (camInfoSync)
            {
                foreach (var info in CameraInfos)
                {
                    if (info != camInfo)
                        info.IsFavorite = false;
                }
            }
        }

        private void Item_Unchecked(object sender, RoutedEventArgs e)
        {
            // Nothing happens when no AppVM or no favourite is set.
            var vm = (this.DataContext as AppVM)?.VideoVM;
            var favorite = vm?.FavoriteCamera;
            if (favorite != null)
            {
                if (favorite.Equals((sender as FrameworkElement)?.DataContext))
                    vm.FavoriteCamera = null;
            }
        }
    }
}
