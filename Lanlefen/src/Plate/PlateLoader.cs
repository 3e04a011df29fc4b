/*
 * Collects the plates the program can offer from three sources: XML definitions embedded in this
 * assembly, XML files in a per-user folder, and the built-in EmptyPlate and ProbePlate. Init must
 * run first: it creates the folder, loads each source and returns the failures collected from user
 * files, which it records instead of throwing. Plates merges default and custom plates sorted by
 * type and then name, and leaves the debug plates out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Lanlefen.Plate
{
    public class PlateLoader
    {
        /// <summary>
        /// A folder under the user's local application data; Init creates it if it is absent.
        /// </summary>
        public static string CustomPlatesDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lanlefen", "Plates");

        private const string DefaultPlatesResourceNamePrefix = "Lanlefen.Plates.CustomPlates";
        private const string DebugPlatesResourceNamePrefix = "Lanlefen.Plates.DebugPlates";
        private const string DefaultPlateSuffix = " (internal)";
        private const string DebugPlateSuffix = " (debug)";
        private const string PlateFilePattern = "*.xml";

        /// <summary>
        /// Created by Init, so LoadFromFile and LoadFromFolder need Init to have run before them.
        /// </summary>
        private List<Exception> errors;

        public List<IPlate> DefaultPlates { get; private set; }

        public List<IPlate> CustomPlates { get; private set; }

        /// <summary>
        /// Stays null until Init runs, unlike the other two lists.
        /// </summary>
        public List<IPlate> DebugPlates { get; private set; }

        public List<IPlate> Plates
        {
            get
            {
                // Builds a new sorted list on each read, so changes to the returned list do not
                // reach the loader.
                return DefaultPlates.Concat(CustomPlates).OrderBy(p => p.Type).ThenBy(p => p.Name).ToList();
            }
        }

        public PlateLoader()
        {
            DefaultPlates = new List<IPlate>();
            CustomPlates = new List<IPlate>();
        }

        public List<Exception> Init()
        {
            errors = new List<Exception>();

            CreateDefaultDirectory();
            DefaultPlates = LoadFromAssembly(DefaultPlatesResourceNamePrefix, PlateType.Default);
            // The built-in plates are added after the embedded ones and are not deserialized.
            DefaultPlates.Add(new EmptyPlate());
            DefaultPlates.Add(new ProbePlate());
            
            CustomPlates = LoadFromFolder(CustomPlatesDirectory);
            DebugPlates = LoadFromAssembly(DebugPlatesResourceNamePrefix, PlateType.Debug);

            DebugPlates.ForEach(p => { p.Name += DebugPlateSuffix; });

            return errors;
        }

        private void CreateDefaultDirectory()
        {
            Directory.CreateDirectory(CustomPlatesDirectory);
        }
        
        public List<IPlate> LoadFromFolder(String path)
        {
            var result = new List<IPlate>();
            var directory = new DirectoryInfo(path);
            // Only *.xml files directly in the folder are read. A file that fails gives null and
            // is skipped.
            foreach (var file in directory.GetFiles(PlateFilePattern))
            {
                var plate = LoadFromFile(file.FullName);
                if (plate != null)
                {
                    result.Add(plate);
                    // The file name is appended after validation, e.g. plate "Wells" from "a.xml"
                    // becomes "Wells (a.xml)".
                    plate.Name += String.Format(" ({0})", file.Name);
                }
            }
            return result;
        }

        public IPlate LoadFromFile(String path)
        {
            try
            {
                var plate = UserPlate.Deserialize(XDocument.Load(path));

                // The type is always forced to Custom, whatever the file says.
                plate.Type = PlateType.Custom;

                if (plate.Validate())
                {
                    return plate;
                }
                else
                {
                    // A plate that loads but fails validation is recorded without an inner
                    // exception.
                    errors.Add(new InvalidPlateException(path));
                }
            }
            catch (Exception e)
            {
                errors.Add(new InvalidPlateException(path, e));
            }
            return null;
        }

        private List<IPlate> LoadFromAssembly(String resourceNamePrefix, PlateType type)
        {
            if (String.IsNullOrWhiteSpace(resourceNamePrefix))
            {
                throw new ArgumentException("Cannot be null or whitespace", "resourceNamePrefix");
            }

            var result = new List<IPlate>();
            var assembly = Assembly.GetAssembly(typeof(PlateLoader));
            foreach (var resourceName in assembly.GetManifestResourceNames().Where(
                r => r.StartsWith(resourceNamePrefix)))
            {
                UserPlate plate;
                // Nothing here catches errors, so a malformed embedded resource makes Init throw
                // rather than add to errors.
                using (var stream = assembly.GetManifestResourceStream(resourceName))
                    plate = UserPlate.Deserialize(XDocument.Load(stream));
                plate.Type = type;
                result.Add(plate);
            }
            return result;
        }

    }
}
