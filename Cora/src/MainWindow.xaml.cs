using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using log4net;

using Lanlefen.Properties;

namespace Lanlefen {
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window {
		private AppVM vm;
		private Window settingsWindow;

		private struct UIState {
			internal bool IsBarcodeToolShown;
			internal bool IsVideoToolShown;
			internal Size WindowSize;
		}
		private UIState stateToRestore;
		private readonly double DefaultMinWidth;

		static MainWindow() {
			var assembly = Assembly.GetExecutingAssembly();
			var logger = LogManager.GetLogger(assembly, assembly.FullName);
			logger.Info("software started.");
		}

		public MainWindow() {
			this.InitializeComponent();
			this.DefaultMinWidth = (double)this.Resources["DefaultMinWidth"];

			// Create AppVM, bind DataContext, register handlers
			this.vm = new AppVM();
			this.vm.PropertyChanged += this.vm_PropertyChanged;
			this.vm.BarcodeVM.PropertyChanged += this.BarcodeVM_PropertyChanged;
			this.vm.VideoVM.PropertyChanged += this.VideoVM_PropertyChanged;
			this.DataContext = this.vm;
			this.Loaded += this.MainWindow_Loaded;
			this.Closing += this.MainWindow_Closing;
			this.Closed += this.MainWindow_Closed;
			this.Activated += this.MainWindow_Activated;
			this.Deactivated += this.MainWindow_Deactivated;
		}

		private void VideoVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			if(e.PropertyName == "IsVideoToolShown") {
				//
				// Set the min width for the videoWindow column and update widths for all columns
				//
				this.column1.MinWidth = this.vm.VideoVM.IsVideoToolShown ? this.DefaultMinWidth : 0;

				this.UpdateColumnWidths();

				//
				// back out of compact mode
				//
				if(this.vm.VideoVM.IsVideoToolShown && this.vm.IsCompactMode) {
					// Recorded so that the restore that follows keeps this tool shown rather than
					// using the value saved on entry.
					this.stateToRestore.IsVideoToolShown = true;
					// Setting this raises vm_PropertyChanged, which runs
					// UpdateExpansionStatus(true) and restores the saved layout.
					this.vm.IsCompactMode = false;//false stops compact mode
				}
			}
		}

		private void BarcodeVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			if(e.PropertyName == "IsBarcodeToolShown") {
				//
				// Set the min width for the barcode column and update widths for all columns
				//
				this.column2.MinWidth = this.vm.BarcodeVM.IsBarcodeToolShown ? this.DefaultMinWidth : 0;

				this.UpdateColumnWidths();

				//
				// back out of compact mode
				//
				if(this.vm.BarcodeVM.IsBarcodeToolShown && this.vm.IsCompactMode) {
					this.stateToRestore.IsBarcodeToolShown = true;
					this.vm.IsCompactMode = false;//false stops compact mode
				}
			}
		}

		/// <summary>
		/// We react to property changes of the view model here.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			// An empty property name means that every property changed, so each check also reacts
			// to it.
			if(e.PropertyName == string.Empty || e.PropertyName == "StayOnTop") {
				if(this.Topmost != this.vm.StayOnTop) {
					this.Topmost = this.vm.StayOnTop;
				}
			}
			if(e.PropertyName == string.Empty || e.PropertyName == "IsCompactMode") {
				this.UpdateExpansionStatus(!this.vm.IsCompactMode);
			}
		}

		private void MainWindow_Activated(object sender, EventArgs e) {
			if(this.vm.StayOnTop) {
				this.Topmost = true;
			}
		}

		private void MainWindow_Deactivated(object sender, EventArgs e) {
			// While the stay-on-top setting is on, the window stays above others when it loses
			// focus, without taking the focus back.
			if(this.vm.StayOnTop) {
				this.Topmost = true;
			}
		}

		private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			// Camera shutdown begins while the window is closing, before the view models are
			// disposed in Closed.
			this.vm.VideoVM.BeginCloseCam();
		}

		private void MainWindow_Closed(object sender, EventArgs e) {
			// Settings are read from the view models after Dispose, so those properties must stay
			// readable after disposal.
			AppVM avm = this.DataContext as AppVM;
			if(avm == null) return;

			avm.VideoVM.Dispose();
			avm.BarcodeVM.Dispose();
			avm.PressureControlVM.Dispose();

			// Save settings
			Settings s = Settings.Default;
			s.bc_port = avm.BarcodeVM.PortName;
			s.window_showbc = avm.BarcodeVM.IsBarcodeToolShown;
			s.window_showcam = avm.VideoVM.IsVideoToolShown;
			s.favoriteCamera = avm.VideoVM.GetFavoriteCameraConfig();
			s.window_ontop = avm.StayOnTop;
			s.pressureItems = avm.PressureControlVM.ReadPressureSetConfig();
			// The threshold is always stored in mbar, whatever unit is shown.
			s.flowLeakCheckThreshold = avm.PressureControlVM.FlowLeakCheckThreshold.QuantifiedValue.ToUnitString(Pressure.PressureUnits.MBar);
			Settings.Default.Save();
		}

		private void MainWindow_Loaded(object sender, RoutedEventArgs e) {
			// Settings are applied before pressure control starts so that the saved values are in
			// place when it initializes.
			this.vm.ApplySettings();
			this.vm.PressureControlVM.BeginInitPCtrl();

			// Check for updates
			this.vm.UpdateVM.StartGetUpdateInfo(this.vm.UpdateIndexLocation);
		}

		/// <summary>
		/// Dynamic resizing of grid columns. Many thanks to the people on SO:
		/// http://stackoverflow.com/a/20985220
		/// </summary>
		private void Thumb_DragDelta(object sender, DragDeltaEventArgs e) {
			var t = sender as FrameworkElement;
			if(t == null) return;
			if(!(t.Parent is FrameworkElement)) return;

			var index = Grid.GetColumn(t);
			ColumnDefinition rightColumn = null;
			ColumnDefinition leftColumn = null;

			switch(index) {
			case 1:
				leftColumn = this.column0;
				rightColumn = this.column1;
				break;
			case 3:
				// If video is not shown, we are looking at the gap between column0 and column2, as column1 has size 0
				if(this.vm.VideoVM.IsVideoToolShown) {
					leftColumn = this.column1;
					rightColumn = this.column2;
				} else {
					leftColumn = this.column0;
					rightColumn = this.column2;
				}
				break;
			}

			// Both widths start from the rendered sizes, so a drag to the right grows the
			// left-hand column and shrinks the right-hand one by the same amount; the two checks
			// below move any overshoot back so neither column drops under its MinWidth.
			double leftWidth = leftColumn.ActualWidth + e.HorizontalChange;
			double rightWidth = rightColumn.ActualWidth - e.HorizontalChange;

			// resize left column to the left
			if(leftWidth < leftColumn.MinWidth) {
				// left column would be less than minimum, left column gets min width
				leftColumn.Width = new GridLength(leftColumn.MinWidth);
				// subtract change of actual width from positive change
				double dWidth = leftColumn.MinWidth - leftWidth;
				// Example: MinWidth 300, actual 320, change -50 gives 270, so 30 is added back
				// here, leaving left 300 and right grown by only 20.
				leftWidth += dWidth;
				rightWidth -= dWidth;
			}
			// resize right column to the right
			if(rightWidth < rightColumn.MinWidth) {
				// right column would be less than minimum, right column gets min width
				rightColumn.Width = new GridLength(rightColumn.MinWidth);
				// subtract change of actual width from negative change
				double dWidth = rightColumn.MinWidth - rightWidth;
				leftWidth -= dWidth;
				rightWidth += dWidth;
			}

			// Math.Max keeps a width at zero or above, since GridLength rejects negative values.
			leftColumn.Width = new GridLength(Math.Max(0, leftWidth));
			rightColumn.Width = new GridLength(Math.Max(0, rightWidth));
		}

		private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e) {
			this.UpdateColumnWidths();
		}

		private void UpdateColumnWidths() {
			// Read every ActualWidth before any Width is assigned, because the values must come
			// from the same layout pass.
			double leftWidth = this.column0.ActualWidth;
			double centerWidth = this.column1.ActualWidth;
			double rightWidth = this.column2.ActualWidth;

			//
			// update columns with their actual width, or set them to automatically choose width depending on visibility
			//
			if(leftWidth > 0)
				this.column0.Width = new GridLength(leftWidth, GridUnitType.Star);
			// A hidden column goes back to Auto so it takes no space; a column with zero width is
			// left as it is.
			if(centerWidth > 0) {
				if(this.vm.VideoVM.IsVideoToolShown)
					this.column1.Width = new GridLength(centerWidth, GridUnitType.Star);
				else if(!this.column1.Width.IsAuto)
					this.column1.Width = GridLength.Auto;
			}
			if(rightWidth > 0) {
				if(this.vm.BarcodeVM.IsBarcodeToolShown) {
					this.column2.Width = new GridLength(rightWidth, GridUnitType.Star);
				} else
				if(!this.column2.Width.IsAuto)
					this.column2.Width = GridLength.Auto;
			}
		}

		private void UpdateExpansionStatus(bool expand) {
			if(!expand) {
				// Keep the shown tools and the size so that leaving compact mode can bring them
				// back; this state is overwritten each time compact mode is entered.
				this.stateToRestore = new UIState() {
					IsBarcodeToolShown = this.vm.BarcodeVM.IsBarcodeToolShown,
					IsVideoToolShown = this.vm.VideoVM.IsVideoToolShown,
					WindowSize = this.RenderSize
				};

                vm.PressureControlVM.IsPlottingGraph = false;

                // Hiding the tools raises their PropertyChanged handlers while compact mode is
                // already on; those handlers only act when a tool becomes shown, so the mode stays
                // on.
                this.vm.BarcodeVM.IsBarcodeToolShown = false;
				this.vm.VideoVM.IsVideoToolShown = false;
				// Sizing to content lets the window shrink to the pressure panel alone, with
				// resizing blocked.
				this.SizeToContent = SizeToContent.WidthAndHeight;
				this.ResizeMode = ResizeMode.NoResize;
			} else {
                vm.PressureControlVM.IsPlottingGraph = true;
				// Turning the tools back on here raises their handlers, but IsCompactMode is
				// already false by now, so they do not write to stateToRestore again.
				this.vm.BarcodeVM.IsBarcodeToolShown = this.stateToRestore.IsBarcodeToolShown;
				this.vm.VideoVM.IsVideoToolShown = this.stateToRestore.IsVideoToolShown;
				this.SizeToContent = SizeToContent.Manual;
				this.Width = this.stateToRestore.WindowSize.Width;
				this.Height = this.stateToRestore.WindowSize.Height;
				this.ResizeMode = ResizeMode.CanResize;

				//if window is maximized collapsing to compact mode will lead to degenerate state where the window is bigger than when respread
				//so we knowingly go back to normal size in this case
				if(WindowState == WindowState.Maximized) {
					this.Width = 1024;
					this.Height = 768;
					this.WindowState = WindowState.Normal;
				}
			}
		}

		private void MenuItem_Settings_Click(object sender, RoutedEventArgs e) {
			// Only one settings window is open at once; a hidden or closed one is replaced with a
			// new one.
			if(null != this.settingsWindow && this.settingsWindow.IsVisible) {
				this.settingsWindow.Focus();
			} else {
				this.settingsWindow = new SettingsWindow {
					DataContext = this.vm,
					ShowInTaskbar = false,
					Owner = this
				};
				this.settingsWindow.Show();
			}
		}

		private void MenuItem_MeasureFlow_Click(object sender, RoutedEventArgs e) {
			FlowMeasurementControl control = new FlowMeasurementControl();
			control.DataContext = new FlowMeasurementVM(this.vm.PressureControlVM, this.vm.PressureControlVM.FlowLeakCheckThreshold.QuantifiedValue);
			control.Owner = this;
			control.ShowDialog();
		}

		private void MenuItem_ShowLogFiles_Click(object sender, RoutedEventArgs e) {
			Process.Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lanlefen", "Cora", "Logs"));
		}

		private void MenuItem_About_Click(object sender, RoutedEventArgs e) {
			new AboutWindow(this, this.vm.UpdateVM).Show();
		}

		#region Command Handling
		// CloseApplication
		private void CloseCanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = true;
		}

		private void CloseExecuted(object sender, ExecutedRoutedEventArgs e) {
			// Shutdown closes this window, so the Closed handler still saves the settings.
			Application.Current.Shutdown();//MainWindow_Closed will be called
		}

		// Open Help
		private void HelpCanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = true;
		}

		private void HelpExecuted(object sender, ExecutedRoutedEventArgs e) {
			string v = AssemblyName.GetAssemblyName(Assembly.GetExecutingAssembly().Location).Version.ToString();

			while(v.Split('.').Length > 3)
				v = v.Substring(0, v.LastIndexOf("."));
			Process.Start("http://documentation.example/cora?v=" + v);
		}
		#endregion

	}
}
