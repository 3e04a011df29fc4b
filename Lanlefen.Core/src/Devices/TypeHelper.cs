using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Lanlefen.Devices
{
    public static class TypeHelper
    {
        /// <summary>
        /// Finds the one public, concrete class in namespace ns implementing T, searching the
        /// assemblies in the program's folder (where this assembly lies) whose file name starts
        /// with assemblyPrefix. Null when there is none.
        /// </summary>
        /// <exception cref="InvalidOperationException">More than one class qualifies.</exception>
        public static Type FindSingleTypeImplementing<T>(string ns, string assemblyPrefix)
        {
            var folder = Path.GetDirectoryName(typeof(TypeHelper).Assembly.Location);
            var types = Directory.GetFiles(folder, assemblyPrefix + "*.dll")
                .SelectMany(file => GetLoadableTypes(Assembly.LoadFrom(file)))
                .Where(t => t.IsPublic && t.IsClass && !t.IsAbstract && t.Namespace == ns && Implements<T>(t))
                .ToList();
            if (types.Count > 1)
                throw new InvalidOperationException("More than one driver implements " + typeof(T) + ": " + string.Join(", ", types));
            return types.SingleOrDefault();
        }

        private static bool Implements<T>(Type type)
        {
            try
            {
                return typeof(T).IsAssignableFrom(type);
            }
            catch (TypeLoadException)
            {
                // A type whose fields need an absent assembly cannot be loaded, so it is no driver.
                return false;
            }
        }

        private static Type[] GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types that need an absent assembly are left out; the others can still be drivers.
                return e.Types.Where(t => t != null).ToArray();
            }
        }
    }
}
