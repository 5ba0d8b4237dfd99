using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("DataLogger")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("PELDEBEX")]
[assembly: AssemblyProduct("DataLogger")]
[assembly: AssemblyCopyright("Copyright (c) PELDEBEX")]
[assembly: AssemblyVersion("1.0.0.2")]
[assembly: AssemblyFileVersion("1.0.0.2")]
[assembly: Guid("098D9122-97DD-427F-8920-5367001786F0")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
