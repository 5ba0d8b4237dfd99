using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("SUT")]
[assembly: AssemblyProduct("SUT")]
[assembly: AssemblyCompany("SUT")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("DCT.Tests")]
