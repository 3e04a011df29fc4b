/*
 * Code-behind for a video tool control. Its button starts or stops the camera of the VideoVM in
 * its DataContext, and a hyperlink handler opens the link's target. Camera work is started through
 * the VideoVM's Begin methods, not done here.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Lanlefen
{
    /// <summary>
    /// Interaction logic for VideoTool.xaml
    /// </summary>
    public partial class VideoTool : UserControl
    {
        public VideoTool()
        {
            InitializeComponent();
        }

        private void SurfaceButton_Click(object sender, RoutedEventArgs e)
        {
            // Without a VideoVM as DataContext the click does nothing.
            var videoVM = DataContext as VideoVM;
            if (videoVM == null)
                return;

            // Switches on IsVideoRunning: a running camera is closed, and a stopped one is
            // initialised.
            if (videoVM.IsVideoRunning)
            {
                videoVM.BeginCloseCam();
            }
            else
            {
                videoVM.BeginInitCam();
            }
        }
        public void Hyperlink_Click(Object sender, RoutedEventArgs e)
        {
            var link = sender as Hyperlink;
            if (link != null)
            {
                // Passes the link's NavigateUri as a string to Process.Start.
                Process.Start(link.NavigateUri.ToString());
            }
        }
    }
}
