using System;
using System.Configuration;
using System.IO;
using DCT.PrintViews;
using DCT.Settings;
using RendaNia.EventReporting;
using Xunit;

namespace DCT.Tests.Printing
{
    public class PrintCommentTests
    {
        private class View : global::Printing.IPrintableItem
        {
            public bool CanBePrinted { get { return true; } }
            public string DriveName { get { return "Drive1"; } }
            public string ViewName { get { return "Parameters"; } }
            public string Comment { get; set; }
            public bool PrintComment { get; set; }
            public string FilePath { get { return string.Empty; } }
        }

        [Fact]
        public void CommonCommentStandsForEveryViewAndOwnCommentIsEditableOnlyWhenPrintedWithComment()
        {
            View view = new View { Comment = "own", PrintComment = true };
            PrintViewWM row = new PrintViewWM(view);

            Assert.False(row.CommentEditEnabled);
            row.Print = true;
            Assert.True(row.CommentEditEnabled);
            row.PrintComment = false;
            Assert.False(row.CommentEditEnabled);
            Assert.False(view.PrintComment);

            row.CommonCommentValue = "common";
            row.UseCommonComment = true;
            Assert.Equal("common", row.Comment);
            Assert.True(row.CommentEditEnabled);

            // Writing goes to the view's own comment, which shows again once the common one is off.
            row.Comment = "edited";
            Assert.Equal("common", row.Comment);
            row.UseCommonComment = false;
            Assert.Equal("edited", row.Comment);
        }

        private class CorruptSettings : UserSettingHandler
        {
            public static string SettingsFile;
            public override void LoadSettings()
            {
                throw new ConfigurationErrorsException("corrupt", SettingsFile, 1);
            }
            public override void SaveSettings()
            {
            }
        }

        [Fact(Skip = "the severity of the report is read from the hidden DCT% constant pool")]
        public void CorruptSettingsFileIsDeletedAndReported()
        {
            string path = Path.Combine(Path.GetTempPath(), "user_" + Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(path, "<configuration");
            CorruptSettings.SettingsFile = path;
            DCTEvent reported = null;
            EventAdded added = e => reported = e;
            EventStorage.EventAdded += added;
            try
            {
                new CorruptSettings();
            }
            finally
            {
                EventStorage.EventAdded -= added;
            }

            Assert.False(File.Exists(path));
            Assert.NotNull(reported);
        }
    }
}
