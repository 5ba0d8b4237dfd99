using System;
using System.IO;
using global::FileHandler;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace DCT.Tests.FileHandler
{
    public class IdentificationAndVcxTests
    {
        [Fact]
        public void MatchesIdentification_ComparesOnlyTheFieldsTheReferenceSets()
        {
            var reference = new RENLATORIdentification { MCode = "M1", DeviceType = 4, DefineVDB = new byte[] { 1, 2, 3 } };
            var candidate = new RENLATORIdentification { MCode = "M1", DeviceType = 4, DefineVDB = new byte[] { 1, 2, 3 }, FB1 = "056", UUID = "u" };

            Assert.True(reference.MatchesIdentification(candidate));
            Assert.False(candidate.MatchesIdentification(reference));
            Assert.False(reference.MatchesIdentification(null));
            candidate.DefineVDB = new byte[] { 1, 2, 3, 4 };
            Assert.False(reference.MatchesIdentification(candidate));
            candidate.DefineVDB = new byte[] { 1, 2, 3 };
            candidate.DeviceType = null;
            Assert.False(reference.MatchesIdentification(candidate));
        }

        [Fact]
        public void Vcx_WithoutContentVdb_IsFatal()
        {
            string path = Path.Combine(Path.GetTempPath(), "fh_" + Guid.NewGuid().ToString("N") + ".vcx");
            try
            {
                using (var zip = new ZipOutputStream(File.Create(path)))
                {
                    zip.PutNextEntry(new ZipEntry("readme.txt"));
                    zip.Write(new byte[] { 65 }, 0, 1);
                }

                var ex = Assert.Throws<Exception>(() => new VCX(path));
                Assert.Contains("content.vdb", ex.Message);
                Assert.Throws<Exception>(() => new VCX(Path.ChangeExtension(path, ".zip")));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
