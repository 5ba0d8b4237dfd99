using System.IO;
using System.Linq;
using System.Text;
using global::FileHandler;
using global::FileHandler.Archive;
using ICSharpCode.SharpZipLib.Zip;
using VFC.CommInterfaces;
using Xunit;

namespace DCT.Tests.FileHandler
{
    public class ZipTests
    {
        [Fact]
        public void ZipArchiveProvider_SavesAndOpensWithAndWithoutPassword_FailureIsLoggedAndFalse()
        {
            var log = new RecordingLog();
            var provider = new ZipArchiveProvider(log);
            var archive = new global::FileHandler.Archive.ZipArchive(log);
            archive.AddEntry("a.txt", Encoding.ASCII.GetBytes("alpha"));
            archive.AddEntry(new ArchiveEntry("dir\\b.bin", new byte[] { 1, 2 }, log));

            MemoryStream plain;
            Assert.True(provider.SaveArchive(archive, out plain));
            IArchive reopened;
            Assert.True(provider.OpenArchive(plain, out reopened));
            Assert.Equal(new[] { "a.txt", "dir\\b.bin" }, reopened.GetEntryList().OrderBy(n => n).ToArray());
            Assert.Equal("alpha", Encoding.ASCII.GetString(reopened.GetEntry("a.txt").Content));

            MemoryStream secret;
            Assert.True(provider.SaveArchive(archive, "pw", out secret));
            byte[] secretBytes = secret.ToArray();
            Assert.True(provider.OpenArchive(new MemoryStream(secretBytes), "pw", out reopened));
            Assert.Equal(new byte[] { 1, 2 }, reopened.GetEntry("dir\\b.bin").Content);

            Assert.False(provider.OpenArchive(new MemoryStream(secretBytes), out reopened));
            Assert.Null(reopened);
            Assert.Single(log.Errors);
        }

        [Fact]
        public void ZipUtilities_CreateUnzipNestedAddAndGet()
        {
            using (var tmp = new TempFolder())
            {
                var zip = new Zip();
                string src = Path.Combine(tmp.Path, "src");
                string inner = Path.Combine(tmp.Path, "inner");
                Directory.CreateDirectory(Path.Combine(src, "sub"));
                Directory.CreateDirectory(inner);
                File.WriteAllText(Path.Combine(src, "top.txt"), "top");
                File.WriteAllText(Path.Combine(src, "sub", "deep.txt"), "deep");
                File.WriteAllText(Path.Combine(inner, "nested.txt"), "nested");
                Assert.True(zip.CreateZip(Path.Combine(src, "pack.zip"), inner));
                string outer = tmp.File("outer.zip");
                Assert.True(zip.CreateZip(outer, src));

                string dest = Path.Combine(tmp.Path, "dest");
                Directory.CreateDirectory(dest);
                File.WriteAllText(Path.Combine(dest, "stale.txt"), "old");
                Assert.True(zip.UnZip(outer, dest, true));

                Assert.False(File.Exists(Path.Combine(dest, "stale.txt")));
                Assert.Equal("deep", File.ReadAllText(Path.Combine(dest, "sub", "deep.txt")));
                Assert.Equal("nested", File.ReadAllText(Path.Combine(dest, "pack", "nested.txt")));

                string extra = tmp.File("extra.txt");
                File.WriteAllText(extra, "extra");
                Assert.True(zip.AddFileToZip(outer, extra));
                Assert.True(zip.AddFolderToZip(outer, inner));
                using (var check = new ZipFile(outer))
                {
                    Assert.Contains(check.Cast<ZipEntry>(), e => e.IsFile && e.Name.EndsWith("extra.txt"));
                    Assert.Contains(check.Cast<ZipEntry>(), e => e.IsDirectory && e.Name.TrimEnd('/').EndsWith("inner"));
                }

                byte[] bytes;
                zip.GetFileFromZip(outer, "top.txt", out bytes);
                Assert.Equal("top", Encoding.ASCII.GetString(bytes));
                Assert.Throws<System.Exception>(() => zip.GetFileFromZip(outer, "missing.txt", out bytes));
            }
        }

        [Fact]
        public void Zip_AddFileToZip_WithPassword_StoresTheAddedFileEncrypted()
        {
            using (var tmp = new TempFolder())
            {
                var zip = new Zip { Password = "pw" };
                string src = Path.Combine(tmp.Path, "src");
                Directory.CreateDirectory(src);
                File.WriteAllText(Path.Combine(src, "first.txt"), "first");
                string archive = tmp.File("protected.zip");
                Assert.True(zip.CreateZip(archive, src));
                string extra = tmp.File("extra.txt");
                File.WriteAllText(extra, "extra");

                Assert.True(zip.AddFileToZip(archive, extra));

                using (var check = new ZipFile(archive))
                {
                    Assert.True(check.Cast<ZipEntry>().Single(e => e.Name.EndsWith("extra.txt")).IsCrypted);
                }
            }
        }

        [Fact]
        public void Zip_CreateZip_FromASingleFile_ArchivesThatFileAlone()
        {
            using (var tmp = new TempFolder())
            {
                string file = tmp.File("a.txt");
                File.WriteAllText(file, "alpha");
                File.WriteAllText(tmp.File("other.txt"), "other");
                string archive = tmp.File("one.zip");

                Assert.True(new Zip().CreateZip(archive, file));

                using (var check = new ZipFile(archive))
                {
                    Assert.Equal(new[] { "a.txt" }, check.Cast<ZipEntry>().Select(e => e.Name).ToArray());
                }
            }
        }

        [Fact]
        public void Zip_AddFolderToZip_AddsTheFolderWithItsFiles()
        {
            using (var tmp = new TempFolder())
            {
                var zip = new Zip();
                string src = Path.Combine(tmp.Path, "src");
                string inner = Path.Combine(tmp.Path, "inner");
                Directory.CreateDirectory(src);
                Directory.CreateDirectory(Path.Combine(inner, "sub"));
                File.WriteAllText(Path.Combine(src, "first.txt"), "first");
                File.WriteAllText(Path.Combine(inner, "sub", "deep.txt"), "deep");
                string archive = tmp.File("outer.zip");
                Assert.True(zip.CreateZip(archive, src));

                Assert.True(zip.AddFolderToZip(archive, inner));

                byte[] bytes;
                zip.GetFileFromZip(archive, "inner/sub/deep.txt", out bytes);
                Assert.Equal("deep", Encoding.ASCII.GetString(bytes));
            }
        }

        [Fact]
        public void Zip_ZipOneFile_ArchivesOnlyTheGivenFile()
        {
            using (var tmp = new TempFolder())
            {
                string src = Path.Combine(tmp.Path, "src");
                Directory.CreateDirectory(src);
                string file = Path.Combine(src, "a.txt");
                File.WriteAllText(file, "alpha");
                File.WriteAllText(Path.Combine(src, "other.txt"), "other");
                string archive = tmp.File("one.zip");

                Zip.ZipOneFile(archive, file);

                using (var check = new ZipFile(archive))
                {
                    Assert.Equal(new[] { "a.txt" }, check.Cast<ZipEntry>().Select(e => e.Name).ToArray());
                }
            }
        }
    }
}
