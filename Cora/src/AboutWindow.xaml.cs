using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Lanlefen
{
    /// <summary>
    /// Shows the product, its version, the about rows and the update state of an AboutVM.
    /// </summary>
    public partial class AboutWindow : Window
    {
        private readonly AboutVM vm;

        public AboutWindow(Window owner, UpdateVM updateVM)
        {
            InitializeComponent();
            Owner = owner;
            vm = new AboutVM(updateVM);
            DataContext = vm;
            // The rows hold Inlines, which only a TextBlock shows; they are shared by every about
            // box, so they are handed back when this one closes.
            foreach (var pair in vm.AboutItems)
            {
                var row = new TextBlock();
                row.Inlines.Add(new System.Windows.Documents.Run(pair.Key + " "));
                row.Inlines.Add(pair.Value);
                aboutItems.Items.Add(row);
            }
            Closed += (sender, e) =>
            {
                foreach (TextBlock row in aboutItems.Items)
                    row.Inlines.Clear();
            };
            vm.PropertyChanged += Vm_PropertyChanged;
            UpdateButtonState();
        }

        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AboutVM.UpdateStatus))
                Dispatcher.BeginInvoke(new System.Action(UpdateButtonState));
        }

        private void UpdateButtonState()
        {
            updateButton.IsEnabled = vm.UpdateStatus == AboutVM.UpdateState.Unknown || vm.UpdateStatus == AboutVM.UpdateState.UpdateAvailable;
        }

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            vm.OnRequestNavigate();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
