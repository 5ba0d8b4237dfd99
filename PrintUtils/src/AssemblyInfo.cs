using System.Reflection;
using System.Runtime.InteropServices;

#if DEBUG
[assembly: AssemblyConfiguration("DEBUG")]
#else
[assembly: AssemblyConfiguration("RELEASE")]
#endif
[assembly: AssemblyCompany("RalnoRo")]
[assembly: AssemblyProduct("RalnoRo (R) Solutions")]
[assembly: AssemblyCopyright("Copyright (C) 2009. RalnoRo.  All Rights Reserved.")]
[assembly: AssemblyTrademark("RalnoRo (R) is a registered trademark of RalnoRo, Inc.")]
[assembly: ComVisible(false)]
