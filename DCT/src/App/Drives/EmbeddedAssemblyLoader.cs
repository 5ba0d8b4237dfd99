/*
 * Supplies an assembly embedded as a resource of the executing assembly. The static constructor
 * hooks the resource and assembly resolve events, then loads an assembly named after the current
 * simple name plus "&". The assembly handler serves that load by decoding the matching resource.
 * Resource lookups then fall back to that loaded assembly.
 */
using System;
using System.Reflection;
using System.IO;

namespace App.Drives
{
    internal class EmbeddedAssemblyLoader
    {
        private static readonly Assembly blobAssembly;

        static EmbeddedAssemblyLoader()
        {
            // Both handlers are registered before the Assembly.Load below, so LoadFromSubBlob can
            // satisfy that load.
            AppDomain.CurrentDomain.ResourceResolve += LoadFromContainingBlobAssembly;
            AppDomain.CurrentDomain.AssemblyResolve += LoadFromSubBlob;

            Assembly currentAsm = Assembly.GetExecutingAssembly();
            string blobAsmName = GetBlobAssemblyName(currentAsm);

            blobAssembly = Assembly.Load(blobAsmName);
        }

        public EmbeddedAssemblyLoader()
        {
        }

        /// <summary>
        /// Calling this empty method makes the static constructor run first.
        /// </summary>
        internal static void Preload()
        {
        }

        private static Assembly LoadFromSubBlob(object sender, ResolveEventArgs args)
        {
            Assembly currentAsm = Assembly.GetExecutingAssembly();
            string blobAsmName = GetBlobAssemblyName(currentAsm);

            // Other assembly requests get null, so the runtime goes on resolving them elsewhere.
            if (!args.Name.StartsWith(blobAsmName))
                return null;

            using (Stream strm = currentAsm.GetManifestResourceStream(blobAsmName))
            {
                byte[] data = ResourceDecoder.Decode(97L, strm);

                return Assembly.Load(data);
            }
        }

        private static string GetBlobAssemblyName(Assembly curAsm)
        {
            string curAsmName = curAsm.FullName;

            int commaPos = curAsmName.IndexOf(',');
            if (commaPos >= 0)
                curAsmName = curAsmName.Substring(0, commaPos);
            curAsmName += "&";

            return curAsmName;
        }

        private static Assembly LoadFromContainingBlobAssembly(object sender, ResolveEventArgs args)
        {
            // blobAssembly is still null while the static constructor is loading it.
            if (blobAssembly == null)
                return blobAssembly;

            foreach (string resName in blobAssembly.GetManifestResourceNames())
            {
                if (resName == args.Name)
                    return blobAssembly;
            }

            return null;
        }
    }
}
