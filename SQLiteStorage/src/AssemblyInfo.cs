using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("DCT.Tests")]
