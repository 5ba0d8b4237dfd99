using System.IO;
using DCT.Monitoring;
using Xunit;

namespace DCT.Tests.Monitoring
{
    public class SnapshotFileTests
    {
        [Fact]
        public void NextFreeName_SkipsExistingSnapshots()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                Assert.Equal(Path.Combine(folder, "snap000000.png"), SnapshotFile.NextFreeName(folder, "snap", "png"));

                File.WriteAllText(Path.Combine(folder, "snap000000.png"), "first");
                File.WriteAllText(Path.Combine(folder, "snap000001.png"), "second");

                Assert.Equal(Path.Combine(folder, "snap000002.png"), SnapshotFile.NextFreeName(folder, "snap", "png"));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
