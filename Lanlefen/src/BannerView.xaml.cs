/*
 * Shows one banner image and, on a left click, passes its target address to Process.Start. The
 * view is its own DataContext, so the XAML binds directly to the ImageSource and TargetUri
 * dependency properties.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace Lanlefen
{
    public partial class BannerView : UserControl
    {
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register(nameof(ImageSource), typeof(ImageSource), typeof(BannerView));

        public static readonly DependencyProperty TargetUriProperty =
            DependencyProperty.Register(nameof(TargetUri), typeof(Uri), typeof(BannerView));

        public BannerView()
        {
            InitializeComponent();
            DataContext = this;
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource) GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public Uri TargetUri
        {
            get { return (Uri) GetValue(TargetUriProperty); }
            set { SetValue(TargetUriProperty, value); }
        }

        private void Image_Clicked(object sender, MouseButtonEventArgs e)
        {
            // A click with no target, with another button, or on a URI that NetUtils.IsHttp
            // rejects does nothing.
            if (TargetUri != null && e.ChangedButton == MouseButton.Left && NetUtils.IsHttp(TargetUri))
            {
                Process.Start(TargetUri.ToString());
            }
        }
    }
}
