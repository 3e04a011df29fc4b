using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Lanlefen.Controls
{
    /// <summary>
    /// Manager class for managing modal overlays on a global level.
    /// </summary>
    public class ModalOverlayManager
    {
        /// <summary>
        /// Single shared instance, created by the static constructor; the private constructor keeps
        /// other code from making a second registry.
        /// </summary>
        public static ModalOverlayManager Instance { get; private set; }

        static ModalOverlayManager()
        {
            Instance = new ModalOverlayManager();
        }

        #region constructor

        private ModalOverlayManager()
        {
        }

        #endregion

        #region Register & Deregister

        /// <summary>
        /// Registers a container to be used as an overlay.
        /// </summary>
        /// <param name="containerKey">The key of the container, can be any string</param>
        /// <param name="container">the container</param>
        /// <param name="dispatcher">The dispatcher used to invoke any ui related operations, if null, the container's dispatcher is used</param>
        public void Register(string containerKey, Panel container, Dispatcher dispatcher = null)
        {
            // Null and empty keys are rejected here and in every other public member, so the
            // dictionary never holds such a key.
            if (string.IsNullOrEmpty(containerKey)) 
                throw new ArgumentException("the key cannot be null or an empty string", "containerKey");

            if (container == null)
                throw new ArgumentNullException("container");

            // Dictionary.Add throws on a duplicate key, so a key must be deregistered before it
            // can be registered again. When no dispatcher is given, the panel's own dispatcher is
            // stored.
            containers.Add(containerKey, Tuple.Create(container, dispatcher ?? container.Dispatcher));
        }

        /// <summary>
        /// Deregisters a container by its key.
        /// </summary>
        /// <param name="containerKey">The key of the container, can be any string</param>
        /// <returns>If the container is deregistered</returns>
        public bool DeRegister(string containerKey)
        {
            if (string.IsNullOrEmpty(containerKey))
                throw new ArgumentException("the key cannot be null or an empty string", "containerKey");

            // Returns false for an unknown key instead of throwing.
            return containers.Remove(containerKey);
        }

        #endregion

        /// <summary>
        /// Container dictionary
        /// <remarks>
        /// Key: a key representing the overlay container which can be any notnull, nonempty string
        /// Value: The container
        /// </remarks>
        /// </summary>
        private readonly Dictionary<string, Tuple<Panel, Dispatcher>> containers = new Dictionary<string, Tuple<Panel, Dispatcher>>();


        #region display content

        /// <summary>
        /// Shows an <see cref="UIElement"/> in a modal overlay
        /// </summary>
        /// <remarks>
        /// The decision when the overlay is to take it down lies solely with the contentManager!
        /// </remarks>
        /// <param name="containerKey">the key of the container</param>
        /// <param name="content">The main content</param>
        /// <param name="contentManager">The manager for the content</param>
        /// <returns>The <see cref="contentManager"/> must determine the dialog's return value</returns>
        public object ShowOverlay(string containerKey, UIElement content, IModalOverlayContentManager contentManager)
        {
            if (string.IsNullOrEmpty(containerKey)) 
                throw new ArgumentException("the key cannot be null or an empty string", "containerKey");
            if (content == null) 
                throw new ArgumentNullException("content");
            if (contentManager == null) 
                throw new ArgumentNullException("contentManager");

            // The indexer throws KeyNotFoundException when the key was never registered or has
            // already been deregistered.
            var container = containers[containerKey];
            var owner = container.Item1;
            var dispatcher = container.Item2;

            // This method blocks until the content manager decides on a result. If it ran on the
            // dispatcher's thread, the overlay could never be created or closed, so calls from
            // that thread are refused.
            if (dispatcher.CheckAccess())
                // using the UI thread to wait would never return
                throw new InvalidOperationException("Waiting for the dialog's result in ui context freezes the application. Use a worker thread instead.");

            // Assigned inside the synchronous Invoke below, so it is set before SetModalContent
            // runs.
            ModalOverlay contentPresenter = null;

            // create the content presenter
            dispatcher.Invoke(() =>
                {
                    // create the hosting content presener
                    contentPresenter = new ModalOverlay();

                    // set the owner
                    owner.Children.Add(contentPresenter);
                });

            // The finally block takes the overlay off the panel even when SetModalContent throws,
            // so a failed dialog does not leave the panel covered.
            try
            {
                // display the dialog
                return contentPresenter.SetModalContent(content, contentManager);
            }
            finally
            {
                // Removal must happen on the dispatcher thread because Children belongs to the UI
                // thread.
                dispatcher.Invoke(() => owner.Children.Remove(contentPresenter));
            }
        }

        #endregion
    }
}
