/*
 * Shows one remote banner per BeginShowBanner call as an adorner over a window's content.
 * BeginShowBanner fetches the index on a pool thread, keeps its first banner with an image in the
 * shared banner field and queues ShowBanner on the given dispatcher. The BannerBox later calls
 * InitializeImageSource to load that banner's image, and TargetUri reads the same field. Dispose
 * cancels the one token shared by the fetch, a pending ShowBanner and a banner already on screen,
 * which then disappears.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using log4net;


namespace Lanlefen
{
    /// <summary>
    /// Fetches the banner index from ServerUri in the background and shows its first banner in a
    /// BannerBox at the bottom of an adorned element for a while; a failed fetch is logged and
    /// shows nothing.
    /// </summary>
    public class BannerBoxVM : INotifyPropertyChanged, IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(BannerBoxVM));
        private static readonly TimeSpan DisplayTime = TimeSpan.FromSeconds(15);

        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        /// <summary>
        /// Infinity leaves the box unbounded until SetBannerBoxMaxHeight is called; the value is
        /// read only when ShowBanner builds the box, so a later call does not resize a box already
        /// shown.
        /// </summary>
        private double bannerBoxMaxHeight = double.PositiveInfinity;
        private BannerItem banner;
        private ImageSource imageSource;

        public event PropertyChangedEventHandler PropertyChanged;

        public Uri ServerUri { get; set; }

        public ImageSource ImageSource
        {
            get { return imageSource; }
            private set
            {
                imageSource = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ImageSource)));
            }
        }

        public Uri TargetUri => banner?.TargetUri;

        public void SetBannerBoxMaxHeight(double maxHeight)
        {
            bannerBoxMaxHeight = maxHeight;
        }

        public void BeginShowBanner(AdornerDecorator decorator, Dispatcher dispatcher)
        {
            // Copied so the fetch and the log message use the address of this call even if
            // ServerUri changes meanwhile; a null address shows nothing and logs nothing.
            Uri serverUri = ServerUri;
            if (serverUri == null)
            {
                return;
            }

            CancellationToken token = cancellation.Token;
            // The token also goes to Task.Run, so a Dispose before the task starts cancels it and
            // the continuation leaves at the IsCanceled check.
            Task.Run(() => NetUtils.GetObjectFromRemoteJson<BannerIndex>(serverUri, null, token), token).ContinueWith(fetch =>
            {
                // The continuation runs on a pool thread for every outcome, so it only checks the
                // result and touches no UI itself.
                if (fetch.IsFaulted)
                {
                    Logger.Warn("Could not fetch the banners from " + serverUri, fetch.Exception);
                    return;
                }
                if (fetch.IsCanceled || token.IsCancellationRequested)
                {
                    return;
                }
                // A null index, a null list or no banner with an ImageUri leaves banner null and
                // shows nothing; the field is written here on a pool thread and read later on the
                // UI thread.
                banner = fetch.Result?.Banners?.FirstOrDefault(b => b.ImageUri != null);
                if (banner != null)
                {
                    // Dispose can come between this call and its run, so ShowBanner checks the
                    // token again.
                    dispatcher.BeginInvoke(new Action(() => ShowBanner(decorator, token)));
                }
            });
        }

        /// <summary>
        /// Called by the BannerBox once it is loaded.
        /// </summary>
        public void InitializeImageSource()
        {
            if (banner != null)
            {
                var image = new BitmapImage(banner.ImageUri);
                // While it downloads the image is a placeholder whose size the box would take,
                // so the box gets it once it is there.
                if (image.IsDownloading)
                {
                    image.DownloadCompleted += (sender, args) => ImageSource = image;
                }
                else
                {
                    ImageSource = image;
                }
            }
        }

        public void Dispose()
        {
            cancellation.Cancel();
        }

        private void ShowBanner(AdornerDecorator decorator, CancellationToken token)
        {
            AdornerLayer layer = decorator.AdornerLayer;
            // The adorner sits over the decorator's child, so without an adorner layer or a
            // FrameworkElement child there is nowhere to show the banner and it is dropped.
            if (token.IsCancellationRequested || layer == null || !(decorator.Child is FrameworkElement))
            {
                return;
            }

            var box = new BannerBox(this) { MaxHeight = bannerBoxMaxHeight };
            var adorner = new BannerBoxAdorner((FrameworkElement) decorator.Child, box);
            // Both the tick and the Disappeared handler stop the timer, so a box that goes away
            // before 15 seconds gets no late OnTimerElapsed.
            var timer = new DispatcherTimer { Interval = DisplayTime };
            timer.Tick += (sender, args) =>
            {
                timer.Stop();
                box.OnTimerElapsed();
            };
            box.Disappeared += (sender, args) =>
            {
                timer.Stop();
                // The adorner leaves the layer only here, when the box raises Disappeared.
                layer.Remove(adorner);
            };
            // A cancellation callback runs on the thread that calls Cancel, so Disappear is
            // marshalled to the decorator's dispatcher.
            token.Register(() => decorator.Dispatcher.BeginInvoke(new Action(box.Disappear)));
            layer.Add(adorner);
            timer.Start();
        }
    }
}
