using System.IO;
using RendaNia;
using Xunit;

namespace DCT.Tests.RendaNia
{
    public class TempFileManagerTests
    {
        [Fact]
        public void RegisteredTempFilesAreDeleted()
        {
            string file = Path.GetTempFileName();
            TempFileManager.AddFile(file);

            TempFileManager.DeleteTempFiles();

            Assert.False(File.Exists(file));
        }
    }
}
