using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using global::FileHandler;
using Xunit;

namespace DCT.Tests.FileHandler
{
    public class RenlatorTests
    {
        private sealed class Texts : IApplicationTextProvider
        {
            public VDBFile LanguageLinkFile { get; set; }
            public Dictionary<int, DCTLanguage> DCTLanguages { get; set; }
            public string GetText(int row) { return null; }
            public string GetHelpText(int row) { return null; }
        }

        private static VDBFile Vdb(string name, string value)
        {
            return new VDBFile(Encoding.UTF8.GetBytes("\\$TABLE\tt\t0\r\nname\tvalue\r\nkey\t" + value), name);
        }

        private static VBNFile Vbn()
        {
            var columns = new List<TableColumn> { new TableColumn { IECType = (ushort)CommUtils.IECDataTypes.UINT16, Size = 2, Name = "Value" } };
            return new VBNFile(5, new VBNHeader(0, 2, columns, 1, 1), new byte[] { 42, 0 });
        }

        [Fact]
        public void SaveFileToPath_ThenOpen_ReadsIdentificationTablesAndLanguages()
        {
            using (var tmp = new TempFolder())
            {
                var id = new RENLATORIdentification { MCode = "M1", DefineVDB = new byte[] { 1, 2 } };
                id.ModuleFolderList.Add(new ModuleFolderPair(MicroModuleType.Application, "100"));
                var package = new RENLATOR(id);
                package.AddFile("100", "12", Vdb("12.vdb", "twelve"));
                package.AddFile("100", "5", Vbn());
                var german = new DCTLanguage(7, Vdb("dcttext_de.7.vdb", "Hallo")) { HelpTextFile = Vdb("dcthtextt_de.7.vdb", "Hilfe") };
                var texts = new Texts { LanguageLinkFile = Vdb("Sprachen.vdb", "link"), DCTLanguages = new Dictionary<int, DCTLanguage> { { 7, german } } };
                string path = tmp.File("drive.vcg");

                package.SaveFileToPath(path, texts);
                var read = new RENLATOR(path);

                Assert.Equal(path, read.FilePath);
                Assert.Equal("M1", read.IdentificationInfo.MCode);
                Assert.True(read.IdentificationInfo.ContainsTexts);
                Assert.Equal("100", read.IdentificationInfo.GetFolder(MicroModuleType.Application));
                Assert.Equal("M1", RENLATOR.GetIdentificationInfo(path).MCode);
                Assert.Equal("twelve", ((VDBFile)read.GetFile("100", "12")).FileContent.Tables[0].Rows[0]["value"]);
                Assert.Equal("42", ((VBNFile)read.GetFile("100", "5")).AsDataTable.Rows[0]["Value"]);
                Assert.Equal("link", read.GetLanguageLinkFile().FileContent.Tables[0].Rows[0]["value"]);
                Dictionary<int, DCTLanguage> languages = read.GetLanguageFiles();
                Assert.Equal(new[] { 7 }, new List<int>(languages.Keys).ToArray());
                Assert.Equal("Hallo", languages[7].TextFile.FileContent.Tables[0].Rows[0]["value"]);
                Assert.Equal("Hilfe", languages[7].HelpTextFile.FileContent.Tables[0].Rows[0]["value"]);
            }
        }

        [Fact]
        public void SaveFileToPath_MergesExistingTables_SkipsNamesOutsideAndNeedsItsOwnFileName()
        {
            using (var tmp = new TempFolder())
            {
                string path = tmp.File("drive.vcg");
                var first = new RENLATOR(new RENLATORIdentification());
                first.AddFile("100", "1", Vdb("1.vdb", "old"));
                first.AddFile("100", "2", Vdb("2.vdb", "old"));
                first.SaveFileToPath(path);

                var second = new RENLATOR(new RENLATORIdentification());
                second.AddFile("100", "2", Vdb("2.vdb", "new"));
                second.AddFile("..", "3", Vdb("3.vdb", "outside"));
                second.AddFile("100", Path.Combine("..", "..", "4"), Vdb("4.vdb", "outside"));
                second.SaveFileToPath(path);
                var read = new RENLATOR(path);

                Assert.Equal("old", ((VDBFile)read.GetFile("100", "1")).FileContent.Tables[0].Rows[0]["value"]);
                Assert.Equal("new", ((VDBFile)read.GetFile("100", "2")).FileContent.Tables[0].Rows[0]["value"]);
                Assert.Equal(new[] { "100" }, new List<string>(read.Files.Keys).ToArray());
                Assert.Equal(2, read.Files["100"].Count);

                string renamed = tmp.File("other.vcg");
                File.Copy(path, renamed);
                Assert.ThrowsAny<Exception>(() => new RENLATOR(renamed));
            }
        }

        [Fact]
        public void SaveFileToPath_WithTextsAndNoIdentification_Throws()
        {
            using (var tmp = new TempFolder())
            {
                var package = new RENLATOR((RENLATORIdentification)null);
                var texts = new Texts { LanguageLinkFile = Vdb("Sprachen.vdb", "link"), DCTLanguages = new Dictionary<int, DCTLanguage>() };

                Assert.ThrowsAny<Exception>(() => package.SaveFileToPath(tmp.File("drive.vcg"), texts));
            }
        }
    }
}
