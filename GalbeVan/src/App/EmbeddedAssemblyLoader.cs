/*
 * Registers AppDomain resolve handlers and loads a companion assembly from a manifest resource of
 * the executing assembly. The companion's name is the executing assembly's simple name plus '&'.
 * Later resource lookups are answered from the companion. Initialize is empty, so calling it only
 * makes the static constructor run.
 */
using System;
using System.Linq;
using System.Reflection;
using System.IO;
using App;

namespace App
{
    internal class EmbeddedAssemblyLoader
    {
        private static readonly Assembly s_resourceAssembly;

        /// <summary>
        /// The handlers are attached before Assembly.Load, so the '&amp;' name can be resolved by
        /// OnAssemblyResolve during that load.
        /// </summary>
        static EmbeddedAssemblyLoader()
        {
            AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler(OnResourceResolve);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolve);
            Assembly assembly = Assembly.GetExecutingAssembly();
            string resourceName = GetResourceName(assembly);
            s_resourceAssembly = Assembly.Load(resourceName);
        }

        internal static void Initialize()
        {
        }

        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string resourceName = GetResourceName(assembly);
            // Matches by prefix, so a full name that adds version or culture after the '&' name is
            // still served.
            if (args.Name.StartsWith(resourceName))
            {
                Stream stream = assembly.GetManifestResourceStream(resourceName);
                byte[] data = PackedStreamReader.DecodeSafe(97L, stream);
                return Assembly.Load(data);
            }
            return null;
        }

        private static string GetResourceName(Assembly assembly)
        {
            string name = assembly.FullName;
            int separator = name.IndexOf(',');
            if (separator >= 0)
            {
                name = name.Substring(0, separator);
            }
            return String.Concat(name, '&');
        }

        /// <summary>
        /// Returns the companion only if it has a resource with exactly the requested name.
        /// Otherwise it returns null, as it also does when no companion was loaded.
        /// </summary>
        private static Assembly OnResourceResolve(object sender, ResolveEventArgs args)
        {
            if (s_resourceAssembly != null)
            {
                string[] array = s_resourceAssembly.GetManifestResourceNames();
                for (int i = 0; i < array.Length; i++)
                {
                    string resourceName = array[i];
                    if (resourceName == args.Name)
                    {
                        return s_resourceAssembly;
                    }
                }
                return null;
            }
            return s_resourceAssembly;
        }
    }
}
