using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Lanlefen.Devices
{
    public static class DllLoader
    {
        /// <summary>
        /// Passed to the type search both as the namespace to look in and as its second argument,
        /// so every driver lookup in this class scans the same scope.
        /// </summary>
        const string DriverNamespace = "Lanlefen.Drivers";
        /// <summary>
        /// Serializes additions to the application's merged dictionaries when several drivers load
        /// their styles at the same time.
        /// </summary>
        static readonly object resourceLock = new object();

        /// <summary>
        /// Will try to create an instance of a driver implementing T. 
        /// Since this function would typically be used when loading one particular device, an exception is thrown when none was found.
        /// </summary>
        public static T LoadDriver<T>() where T : IDriver
        {
            // A missing driver counts as an error here because the caller wants one particular
            // device.
            Type type = TypeHelper.FindSingleTypeImplementing<T>(DriverNamespace, DriverNamespace);
            if (type == null) throw new InvalidOperationException("No driver found which implements " + typeof(T));

            return (T)Activator.CreateInstance(type);
        }

        /// <summary>
        /// Will try to create an instance of a driver implementing T.
        /// </summary>
        public static bool TryLoadDriver<T>(out T driver) where T : IDriver
        {
            Type type = TypeHelper.FindSingleTypeImplementing<T>(DriverNamespace, DriverNamespace);
            if (type == null)
            {
                driver = default(T);
                return false;
            }
            driver = (T)Activator.CreateInstance(type);
            return true;
        }

        /// <summary>
        /// Prefers an enumerator that can find several connected devices, and falls back to a
        /// single driver only when there is no enumerator or it detects nothing.
        /// </summary>
        public static IList<T> LoadDrivers<T>() where T: IConnectableDriver
        {
            // We first try to detect some drivers. Drivers which don't support this feature will be handled by that function itself.
            Type type = TypeHelper.FindSingleTypeImplementing<IDeviceEnumerator<T>>(DriverNamespace, DriverNamespace);
            // LoadDriver throws when no plain driver exists either, so this method never returns
            // an empty list.
            if (type == null) return new [] { LoadDriver<T>() }; // If we were not able to get ourselves an enumerator, search for a "normal" driver.

            IList<T> detected = ((IDeviceEnumerator<T>) Activator.CreateInstance(type)).DetectDevices();
            if (!detected.Any()) return new [] { LoadDriver<T>() }; // If we failed to detect any device, search for a "normal" driver.
            return detected;
        }

        /// <summary>
        /// Same fallback order as LoadDrivers, but it reports failure through the return value
        /// instead of throwing. On failure drivers is null, not an empty list.
        /// </summary>
        public static bool TryLoadDrivers<T>(out IList<T> drivers) where T : IConnectableDriver
        {
            // We first try to detect some drivers. Drivers which don't implement the enumerator interface will be handled by the next TryLoadDriver call.
            Type type = TypeHelper.FindSingleTypeImplementing<IDeviceEnumerator<T>>(DriverNamespace, DriverNamespace);
            if (type != null)
            {
                var enumerator = (IDeviceEnumerator<T>)Activator.CreateInstance(type);
                drivers = enumerator.DetectDevices();
                // An empty detection result is not treated as success, so the plain driver is
                // still tried.
                if (drivers.Count > 0) return true;
            }

            T driver;
            if (TryLoadDriver(out driver))
            {
                drivers = new [] { driver };
                return true;
            }

            drivers = null;
            return false;
        }

        static bool ImplementsType<T>(Type other)
        {
            // For interfaces it checks the declared interface list. For other types it tests the
            // Type object itself with "is".
            return typeof(T).IsInterface 
                ? other.GetInterfaces().Contains(typeof(T)) 
                : other is T;
        }

        public static void LoadXamlResources(IDriver driver)
        {
            // Style.xaml is by convention located in the Resources folder of the dll. Because of WPF developers were too lazy to re-enable the css style
            // we need to manually load these resources.
            // To load this resource, we have to live with excruciating long reflection, apologies in advance on Microsoft's behalf.

            var uri = new Uri(driver.GetType().Assembly.GetName().Name + ";component/Resources/Style.xaml", UriKind.Relative);
            var resourceDictionary = (ResourceDictionary)Application.LoadComponent(uri);

            lock (resourceLock)
            {
                // Dictionaries are appended, so a style defined in a later driver's dictionary
                // takes precedence over the same key from an earlier one.
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            }
        }
    }
}
