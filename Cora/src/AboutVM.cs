using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Documents;
using log4net;
using System.Threading;

namespace Lanlefen
{
    public class AboutVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Filled once by the static constructor before any instance exists, so every instance
        /// wraps these same PropertyPair objects.
        /// </summary>
        private static IList<PropertyPair> aboutItems;
        private static ILog Logger
        {
            // Asks LogManager for the named logger on each access instead of caching it.
            get { return LogManager.GetLogger(nameof(AboutVM)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public UpdateVM UpdateVM { get; set; }

        /// <summary>
        /// One row of the About list: a text label and a WPF Inline, here either a plain Run or a
        /// clickable Hyperlink.
        /// </summary>
        public class PropertyPair
        {
            public string Key { get; set; }
            public Inline Value { get; set; }
        }

        /// <summary>
        /// Unknown is the first member, so a new instance starts there unless SetCurrentState finds
        /// an update already known.
        /// </summary>
        public enum UpdateState
        {
            Unknown,
            Checking,
            UpToDate,
            UpdateAvailable,
            RetrievalError
        }

        private Uri updateLocation;
        public Uri UpdateLocation
        {
            get { return updateLocation; }
            set
            {
                // The static Equals compares by value, so assigning an equal Uri again raises no
                // second PropertyChanged.
                if (Equals(value, updateLocation)) return;
                updateLocation = value;
                OnPropertyChanged();
            }
        }

        private UpdateState updateStatus;
        public UpdateState UpdateStatus
        {
            get { return updateStatus; }
            set
            {
                if (Equals(value, updateStatus)) return;
                updateStatus = value;
                OnPropertyChanged();
            }
        }

        public string Copyright
        {
            get
            {
                var attr = AssemblyAttribute<AssemblyCopyrightAttribute>();
                return attr != null ? attr.Copyright : String.Empty;
            }
        }
        public string ProductName
        {
            get
            {
                // Same lookup for the product attribute, with an empty string when it is absent.
                var attr = AssemblyAttribute<AssemblyProductAttribute>();
                return attr != null ? attr.Product : String.Empty;
            }
        }
        /// <summary>
        /// Formats the four-part assembly version, for example 1.2.0.0.
        /// </summary>
        public string Version { get { return assembly.GetName().Version.ToString(); } }

        public ObservableCollection<PropertyPair> AboutItems { get; set; }

        static AboutVM()
        {
            PopulateAboutItems();
        }

        /// <summary>
        /// Rows appear in insertion order: support link, homepage link, then the process bitness.
        /// </summary>
        private static void PopulateAboutItems()
        {
            aboutItems = new List<PropertyPair>();

            aboutItems.Add(CreateSupportUrlPair());

            aboutItems.Add(CreateHomepagePair());

            aboutItems.Add(CreateProcessInfoPair());

        }

        private static PropertyPair CreateProcessInfoPair()
        {
            // True gives the text "64-bit" and false gives "32-bit".
            bool is64 = Environment.Is64BitProcess;
            return new PropertyPair
            {
                Key = "Process environment is:",
                Value = new Run($"{(is64 ? "64" : "32")}-bit")
            };
        }

        private static PropertyPair CreateHomepagePair()
        {
            Hyperlink hyperlink = new Hyperlink(new Run("https://www.vendor.example"));
            Uri uri = new Uri("https://www.vendor.example");
            hyperlink.NavigateUri = uri;
            hyperlink.ToolTip = uri;
            // Reads NavigateUri when the link is clicked, so the click goes through OpenUri's
            // checks with the link's current target.
            hyperlink.RequestNavigate += (sender, args) =>
            {
                OpenUri(hyperlink.NavigateUri);
            };
            return new PropertyPair
            {
                Key = "Visit our homepage:",
                Value = hyperlink,
            };
        }

        private static PropertyPair CreateSupportUrlPair()
        {

            Hyperlink hyperlink = new Hyperlink(new Run("http://support.vendor.example/"));

            Uri uri = new Uri("http://support.vendor.example/");
            hyperlink.NavigateUri = uri;
            hyperlink.ToolTip = uri;
            hyperlink.RequestNavigate += (sender, args) =>
            {
                OpenUri(hyperlink.NavigateUri);
            };
            return new PropertyPair
            {
                Key = "Get support:",
                Value = hyperlink
            };
        }

        private static void OpenUri(Uri location)
        {
            // Only a non-null address that NetUtils.IsHttp accepts is handed to Process.Start;
            // anything else is ignored without a message.
            if (location != null && NetUtils.IsHttp(location))
            {
                Process.Start(location.ToString());
            }
        }

        private readonly Assembly assembly = Assembly.GetEntryAssembly();
        public AboutVM(UpdateVM updateVm)
        {
            this.UpdateVM = updateVm;
            // Copies the shared static list into a fresh collection for this instance.
            AboutItems = new ObservableCollection<PropertyPair>(aboutItems);
            // Must come after the UpdateVM assignment, because SetCurrentState reads it.
            SetCurrentState();
        }

        /// <summary>
        /// Unknown starts a background check and UpdateAvailable opens UpdateLocation; every other
        /// state (Checking, UpToDate, RetrievalError) throws ArgumentOutOfRangeException.
        /// </summary>
        public void OnRequestNavigate()
        {
            switch (UpdateStatus)
            {
                case UpdateState.Unknown:
                    StartCheckForUpdate();
                    break;
                case UpdateState.UpdateAvailable:
                    OpenUri(UpdateLocation);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns the first TAttr declared directly on the entry assembly, without searching
        /// inherited attributes. When there is none it returns default(TAttr), which is null for
        /// the attribute classes used here.
        /// </summary>
        private TAttr AssemblyAttribute<TAttr>()
        {
            var attrs = assembly.GetCustomAttributes(typeof(TAttr), false);
            if (attrs.Length > 0)
            {
                return (TAttr)attrs[0];
            }
            return default(TAttr);
        }

        private void StartCheckForUpdate()
        {
            // Runs GetUpdateInfo on a thread-pool thread, so the property changes it makes are
            // raised off the calling thread.
            ThreadPool.QueueUserWorkItem(GetUpdateInfo);
        }

        /// <summary>
        /// Moves the status to Checking, then to UpToDate or UpdateAvailable depending on what
        /// UpdateVM.ReadUpdateInfo reports. Any exception is logged and turns the status into
        /// RetrievalError.
        /// </summary>
        private void GetUpdateInfo(object state)
        {
            try
            {
                UpdateStatus = UpdateState.Checking;
                UpdateVM.ReadUpdateInfo();
                if (UpdateVM.HasUpdate)
                {
                    // The location is set before the status, so a listener reacting to
                    // UpdateAvailable already sees the address.
                    UpdateLocation = UpdateVM.UpdateLocation;
                    UpdateStatus = UpdateState.UpdateAvailable;
                }
                else
                {
                    UpdateStatus = UpdateState.UpToDate;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                UpdateStatus = UpdateState.RetrievalError;
            }
        }

        /// <summary>
        /// Changes the state only when UpdateVM already holds a location; otherwise the status
        /// stays at its initial Unknown.
        /// </summary>
        private void SetCurrentState()
        {
            if (UpdateVM.HasUpdate)
            {
                UpdateStatus = UpdateState.UpdateAvailable;
                UpdateLocation = UpdateVM.UpdateLocation;
            }
        }
    }
}
