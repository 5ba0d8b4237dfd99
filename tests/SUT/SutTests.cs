using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using App;
using Mboot;
using Xunit;

namespace DCT.Tests.SUT
{
    public class SutTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "sut-tests-" + Guid.NewGuid().ToString("N"));

        public SutTests()
        {
            Directory.CreateDirectory(m_folder);
            Dialogs.Clear();
        }

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        private class Host : IStepHost
        {
            public bool Debug { get { return false; } }
            public ProgramDomain Domain { get { return null; } }
            public string ConfigPath { get; set; }
            public bool OverwriteParameters { get; set; }
        }

        [Fact]
        public void SettingsAreSavedAndLoaded()
        {
            // The folder is taken up to the last backslash, as on Windows.
            string path = Path.Combine(m_folder, "cfg") + "\\Settings.xml";
            SettingsManager saved = new SettingsManager();
            saved.Options.HMIOptions.Setting2 = 4000;
            saved.Options.GeneralOptions.ShowReviewPage = false;
            Assert.True(saved.Save(path));

            SettingsManager loaded = new SettingsManager();
            Assert.True(loaded.Load(path));
            Assert.Equal(4000u, loaded.Options.HMIOptions.Setting2);
            Assert.False(loaded.Options.GeneralOptions.ShowReviewPage);

            // A missing file keeps the current options and says so.
            Assert.False(loaded.Load(Path.Combine(m_folder, "none.xml")));
            Assert.Equal(4000u, loaded.Options.HMIOptions.Setting2);
        }

        private static ItemNode Segment(ItemNode parent, string name)
        {
            ItemNode node = new ItemNode();
            node.Name = name;
            parent.Add(node);
            return node;
        }

        private string WriteFilterList(params string[] elements)
        {
            string path = Path.Combine(m_folder, "list.flt");
            StringBuilder text = new StringBuilder();
            text.AppendLine("<FilterList>");
            text.AppendLine("  <ProtocolQualification Name=\"ptqm\" Version=\"1\">");
            foreach (string element in elements)
            {
                text.AppendLine("    " + element);
            }
            text.AppendLine("  </ProtocolQualification>");
            text.AppendLine("</FilterList>");
            File.WriteAllText(path, text.ToString());
            return path;
        }

        [Fact]
        public void FilterListSelectsWhatTheUnattendedRunPrograms()
        {
            string project = Path.Combine(m_folder, "board.vcx");
            File.WriteAllText(project, "<Project Name='Board' Identifier='B1' Version='2'><Connection Kind='Serial' Address='COM1' Parameter='115200'/>" +
                "<Configuration Name='Full'><Item Name='Alpha_1'><Action Name='EraseFlash' Path='2:'/></Item>" +
                "<Item Name='Beta_2' ControlBits='0101'><Action Name='EraseFlash' Path='3:'/></Item>" +
                "<Item Name='Gamma'><Action Name='EraseFlash' Path='4:'/></Item></Configuration></Project>");
            ProgramDomain domain = new ProgramDomain();
            Assert.True(domain.LoadFile(project));
            Assert.True(domain.Run(false, false));
            ItemNode root = domain.Project.RootNode;

            FilterListParser parser = new FilterListParser(new Host());
            parser.LoadFilterList(WriteFilterList(
                "<Element Name=\"SetControlBits\" Value=\"beta.2.setcontrolbits.on\"/>",
                "<Element Name=\"SetGroupEnableDisable\" Value=\"alpha.1\"/>"));
            Assert.True(parser.TryLoadRules(domain.Project));
            // As the main window's ApplyFilterRules: the root node is the one rule.
            domain.ApplyRules(new List<ItemNode> { root });
            domain.Finish();

            Assert.True(((ItemNode)root.Children[0]).Selected);
            Assert.False(((ItemNode)root.Children[1]).Selected);
            Assert.True(((ItemNode)root.Children[1]).IsControlBits);
            Assert.False(((ItemNode)root.Children[2]).Selected);
            Assert.Equal(1, domain.TotalCount);
        }

        [Fact]
        public void FilterListWithAnUnmatchedCriterionFails()
        {
            ItemNode root = new ItemNode();
            root.Name = "project";
            Segment(root, "Alpha_1");

            FilterListParser parser = new FilterListParser(new Host());
            parser.LoadFilterList(WriteFilterList("<Element Name=\"SetGroupEnableDisable\" Value=\"delta.4\"/>"));

            Assert.False(parser.TryLoadRules(new RuleSource(root)));
            Assert.Equal(1, Dialogs.ErrorCount);
        }

        [Fact]
        public void ScanOrderFailsASegmentWithoutControlBits()
        {
            ItemNode root = new ItemNode();
            root.Name = "project";
            Segment(root, "Alpha_1");

            FilterListParser parser = new FilterListParser(new Host());
            parser.LoadFilterList(WriteFilterList("<Element Name=\"UseScanOrder\" Value=\"yes\"/>"));

            Assert.False(parser.TryLoadRules(new RuleSource(root)));
            Assert.True(((ItemNode)root.Children[0]).IsControlBits);
        }

        [WpfFact]
        public void SupportExportPackagesTheLogAndValidatesThePackageAgainstItsFolder()
        {
            // The steps of the main window's export thread: backup, collect, package, validate.
            ExportFiles.ExportDirectory = Path.Combine(m_folder, "Export");
            string line = "export " + Guid.NewGuid().ToString("N");
            File.AppendAllText(AppInfo.LogPath, line);
            BackupHelper.RunTempBackup();
            BackupHelper.ArchiveLogFile();
            Assert.Equal(0, Dialogs.ErrorCount);

            string collected = Path.Combine(m_folder, "collect");
            Directory.CreateDirectory(collected);
            foreach (FileInfo file in ExportFiles.Files)
            {
                File.Copy(file.FullName, Path.Combine(collected, file.Name));
            }
            string package = ExportFiles.CreatePackage(collected, AppInfo.GetProductName());
            using (ZipArchive zip = ZipFile.OpenRead(package))
            {
                ZipArchiveEntry log = zip.Entries.First(e => e.Name.EndsWith(Path.GetFileName(AppInfo.LogPath)));
                using (StreamReader reader = new StreamReader(log.Open()))
                {
                    Assert.EndsWith(line, reader.ReadToEnd());
                }
                Assert.NotNull(zip.GetEntry("Log.txt"));
                Assert.NotNull(zip.GetEntry("Logs.zip"));
            }
            PathValidator validator = new ZipPathValidator();
            Assert.True(validator.Validate(package, collected));

            File.AppendAllText(Path.Combine(collected, "Log.txt"), "later");
            Assert.False(validator.Validate(package, collected));
        }

        [Fact(Skip = "Needs the hidden Mboot% table (EmbeddedData/IntTable), not in the repository")]
        public void ProgrammingStepRunsTheBootloaderLogic()
        {
            string definitions = Path.Combine(m_folder, "commands.xml");
            File.WriteAllText(definitions, "<?xml version='1.0'?><Commands>" +
                "<Command Name='BL_COMMAND_SET_MEMORY_AREA' Value='4'><Parameters><Parameter Name='Memory area' Offset='0' Length='1'/></Parameters></Command>" +
                "<Command Name='BL_COMMAND_RESET_BLOCK_NUMBER' Value='6'/><Command Name='BL_COMMAND_WRITE' Value='7'/>" +
                "<Command Name='BL_COMMAND_GET_BOOT_INFO' Value='1'/><Command Name='BL_COMMAND_EXIT_BOOTLOADER' Value='9'/>" +
                "<Command Name='BL_RESPONSE_OK' Value='256'/><Command Name='BL_RESPONSE_BLOCK_OK' Value='257'/>" +
                "<Command Name='BL_RESPONSE_ERROR' Value='258'><Parameters><Parameter Name='Error code' Offset='0' Length='1'/></Parameters></Command>" +
                "</Commands>");
            File.WriteAllText(Path.Combine(m_folder, "app.hex"), "0102\r\n");
            string project = Path.Combine(m_folder, "board.vcx");
            File.WriteAllText(project, "<Project Name='Board' Identifier='B1' Version='1'><Connection Kind='Serial' Address='COM1' Parameter='115200'/>" +
                "<Bootloader Definitions='commands.xml' Route='0' Reset='reset'/>" +
                "<Configuration Name='Default'><Item Name='app' Checked='true'><Action Name='SendFile' File='app.hex' Path='2:app'/></Item></Configuration></Project>");

            BootBoard board = new BootBoard(definitions, 1);
            ProgramDomain domain = new ProgramDomain();
            domain.PortFactory = connection => board;
            Assert.True(domain.LoadFile(project));
            Assert.True(domain.Run(false, false));
            domain.ApplyRules(new List<ItemNode> { (ItemNode)domain.Project.RootNode.Children[0] });
            domain.Finish();

            Assert.True(domain.Succeeded, domain.ErrorMessage);
            Assert.Equal(new byte[] { 1, 2 }, board.GetArea(2));
        }
    }

    /// <summary>A test that needs WPF: skipped under Mono, which has none.</summary>
    public sealed class WpfFactAttribute : FactAttribute
    {
        public WpfFactAttribute()
        {
            if (Type.GetType("Mono.Runtime") != null)
            {
                Skip = "Needs WPF (PresentationFramework), which Mono does not have";
            }
        }
    }
}
