/*
 * Loads an assembly stored as a manifest resource of the executing assembly, and answers resource
 * lookups from that assembly. The static constructor registers both resolve handlers before it
 * loads the assembly named by GetResourceName, so that load can be served by OnAssemblyResolve
 * reading the resource bytes. Calling the empty Prime runs the static constructor if it has not
 * run yet.
 */
using System;
using System.IO;
using System.Reflection;

namespace Acquisition
{
	internal class EmbeddedAssemblyLoader
	{
		private static readonly Assembly embeddedAssembly;

		internal static void Prime()
		{
		}

		private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
		{
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			string text = GetResourceName(executingAssembly);
			// Only names that start with the derived resource name are served. Returning null
			// leaves the request to other handlers or to the normal load failure.
			if (args.Name.StartsWith(text))
			{
				Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(text);
				byte[] array = ResourceStreamHelper.ReadAll(97L, manifestResourceStream);
				return Assembly.Load(array);
			}
			return null;
		}

		/// <summary>
		/// Keeps the simple name before the first comma and appends '&amp;', so "Foo, Version=…"
		/// becomes "Foo&amp;". This one string serves as both the assembly name and the resource
		/// name.
		/// </summary>
		private static string GetResourceName(Assembly assembly)
		{
			string fullName = assembly.FullName;
			int num = fullName.IndexOf(',');
			if (num >= 0)
			{
				fullName = fullName.Substring(0, num);
			}
			return string.Concat(fullName, '&');
		}

		/// <summary>
		/// Returns the embedded assembly only when it contains a resource named exactly as
		/// requested; otherwise it returns null.
		/// </summary>
		private static Assembly OnResourceResolve(object sender, ResolveEventArgs args)
		{
			if (embeddedAssembly != null)
			{
				foreach (string resourceName in embeddedAssembly.GetManifestResourceNames())
				{
					if (resourceName == args.Name)
					{
						return embeddedAssembly;
					}
				}
				return null;
			}
			return embeddedAssembly;
		}

		public EmbeddedAssemblyLoader()
		{
		}

		static EmbeddedAssemblyLoader()
		{
			AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler(OnResourceResolve);
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolve);
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			string name = GetResourceName(executingAssembly);
			embeddedAssembly = Assembly.Load(name);
		}
	}
}
