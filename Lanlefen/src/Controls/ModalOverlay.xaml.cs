/*
 * Shows a UI element as modal content and blocks the calling thread until the given content
 * manager raises CloseRequested, then returns the value that request carries. SetModalContent
 * resets a manual-reset event, publishes the content through a change-notifying property,
 * subscribes to the manager and waits. CloseRequested stores the value and sets the event, which
 * releases the wait. The handler is removed in a finally block even if the wait throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Lanlefen.Controls
{
    /// <summary>
    /// Interaction logic for ModalOverlay.xaml
    /// </summary>
    public partial class ModalOverlay : ContentPresenter, INotifyPropertyChanged
    {
        #region Member Variables

        /// <summary>
        /// Written before the wait handle is set, so the waiting thread reads it only after it is
        /// released.
        /// </summary>
        private object returnValue;

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Interface

        private void NotifyPropertyChanged([CallerMemberName] String name = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        private UIElement modalContent;
        public UIElement ModalContent
        {
            get { return modalContent; }
            private set
            {
                // An equal value raises no PropertyChanged.
                if (Object.Equals(modalContent, value)) return;
                modalContent = value;
                NotifyPropertyChanged();
            }
        }

        #endregion

        #region ReturnValueWaitHandling

        readonly ManualResetEventSlim returnValueWaitHandle = new ManualResetEventSlim();

        private IModalOverlayContentManager modalContentManager;

        public ModalOverlay()
        {
            InitializeComponent();
        }

        public object SetModalContent(UIElement modalContent, IModalOverlayContentManager contentManager)
        {
            // Prepare the wait handle for the new request
            returnValueWaitHandle.Reset();

            // Set the content
            ModalContent = modalContent;

            // Subscribe to the content manager
            modalContentManager = contentManager;
            modalContentManager.CloseRequested += CloseRequested;

            // Wait until the mre is set
            try
            {
                // Blocks with no timeout and returns only after SetReturnValue sets the handle.
                returnValueWaitHandle.Wait();
            }
            finally
            {
                // Ensure the unsubscription
                modalContentManager.CloseRequested -= CloseRequested;
            }


            return returnValue;
        }

        private void SetReturnValue(object returnValue)
        {
            this.returnValue = returnValue;
            // Releases the Wait in SetModalContent; the handle stays set until the next call
            // resets it.
            returnValueWaitHandle.Set();
        }

        private void CloseRequested(object sender, CloseRequestArgs args)
        {
            SetReturnValue(args.ReturnValue);
        }

        #endregion
    }
}
