/*
 * Maps a fixed set of help topic ids to topic strings and help file paths, and opens the matching
 * topic through Windows Forms help on behalf of a WPF window. The constructor builds the topic
 * table from the string and constant pools and checks once whether the two help files exist.
 * RequestHelp forwards to ShowTopic only while the automatic flag is set. ShowTopic resolves the
 * entry through GetTopic and GetFilePath, skips a repeat of the topic last shown unless the
 * AutomaticHelp app option is off, and logs any failure instead of throwing.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Windows;

namespace App.Drives
{
    /// <summary>
    /// Holds the help table and the last shown topic between calls, so one instance should be kept
    /// and reused for the repeat check in ShowTopic to have any effect.
    /// </summary>
    public class HelpLauncher
    {
        private string helpFilePath;
        private string contentsFilePath;
        /// <summary>
        /// Set once in the constructor and never refreshed, so a file created or deleted later is
        /// not reflected in HelpFileExists.
        /// </summary>
        private bool helpFileExists;
        private bool contentsFileExists;
        /// <summary>
        /// Gates RequestHelp only; ShowTopic called directly ignores it.
        /// </summary>
        private bool automaticHelpEnabled;
        private Form helpForm;
        /// <summary>
        /// Indexed by the numeric value of a HelpTopicId, so Topic3 reads slot 3.
        /// </summary>
        private HelpTopic[] helpTopics;
        /// <summary>
        /// Window that the deactivation handler re-activates; it keeps pointing at the last window
        /// passed to a displayed topic.
        /// </summary>
        private System.Windows.Window ownerWindow;
        /// <summary>
        /// Last topic actually sent to help, compared in ShowTopic to suppress showing the same
        /// topic twice in a row.
        /// </summary>
        private HelpTopicId currentTopic;

        /// <summary>
        /// One row of the help table: the topic string handed to the help viewer and the file it
        /// lives in.
        /// </summary>
        private struct HelpTopic
        {
            public HelpTopic(string topic, string filePath)
            {
                FilePath = filePath;
                Topic = topic;
            }

            public string Topic;
            public string FilePath;
        }

        public enum HelpTopicId
        {
            Topic0,
            Topic1,
            Topic2,
            Topic3,
            Topic4,
            Topic5,
            Topic6,
            Topic7,
            Topic8,
            Topic9,
            Topic10,
            Topic11,
            Topic12,
            Topic13,
            Topic14,
            Topic15,
            Topic16,
            Topic17,
            Topic18,
            Topic19,
            Topic20,
            Topic21,
            Topic22,
            Topic23,
            Topic24,
            Topic25,
            Topic26,
            Topic27,
            Topic28,
            Topic29,
            Topic30,
            Topic31,
            Topic32,
            Topic33,
            Topic34,
        }

        public HelpLauncher()
        {
            // The pool string is appended directly to the base directory, with no separator
            // inserted between them.
            helpFilePath = AppDomain.CurrentDomain.BaseDirectory + StringPool.ReadString(59879);
            contentsFilePath = AppDomain.CurrentDomain.BaseDirectory + StringPool.ReadString(59906);
            automaticHelpEnabled = ConstantPool.ReadInt32(15820) != 0;
            helpForm = new Form();
            // Slots not assigned below keep the default struct, whose Topic and FilePath are null.
            helpTopics = new HelpTopic[ConstantPool.ReadInt32(15824)];
            currentTopic = (HelpTopicId)ConstantPool.ReadInt32(15828);
            helpForm.CreateControl();


            // Each slot index and topic string come from the pools, so the link between an enum
            // member and its entry depends on those pool values rather than on the order of these
            // statements.
            helpTopics[ConstantPool.ReadInt32(15832)] = new HelpTopic(
                                                    StringPool.ReadString(59963),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15836)] = new HelpTopic(
                                                    StringPool.ReadString(60000),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15840)] = new HelpTopic(
                                                    StringPool.ReadString(60087),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15844)] = new HelpTopic(
                                                    StringPool.ReadString(60190),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15848)] = new HelpTopic(
                                                    StringPool.ReadString(60301),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15852)] = new HelpTopic(
                                                    StringPool.ReadString(60410),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15856)] = new HelpTopic(
                                                    StringPool.ReadString(60521),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15860)] = new HelpTopic(
                                                    StringPool.ReadString(60610),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15864)] = new HelpTopic(
                                                    StringPool.ReadString(60705),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15868)] = new HelpTopic(
                                                    StringPool.ReadString(60822),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15872)] = new HelpTopic(
                                                    StringPool.ReadString(60937),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15876)] = new HelpTopic(
                                                    StringPool.ReadString(61034),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15880)] = new HelpTopic(
                                                    StringPool.ReadString(61131),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15884)] = new HelpTopic(
                                                    StringPool.ReadString(61238),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15888)] = new HelpTopic(
                                                    StringPool.ReadString(61323),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15892)] = new HelpTopic(
                                                    StringPool.ReadString(61414),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15896)] = new HelpTopic(
                                                    StringPool.ReadString(61507),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15900)] = new HelpTopic(
                                                    StringPool.ReadString(61610),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15904)] = new HelpTopic(
                                                    StringPool.ReadString(61719),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15908)] = new HelpTopic(
                                                    StringPool.ReadString(61808),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15912)] = new HelpTopic(
                                                    StringPool.ReadString(61903),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15916)] = new HelpTopic(
                                                    StringPool.ReadString(62020),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15920)] = new HelpTopic(
                                                    StringPool.ReadString(62135),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15924)] = new HelpTopic(
                                                    StringPool.ReadString(62232),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15928)] = new HelpTopic(
                                                    StringPool.ReadString(62333),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15932)] = new HelpTopic(
                                                    StringPool.ReadString(62418),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15936)] = new HelpTopic(
                                                    StringPool.ReadString(62513),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15940)] = new HelpTopic(
                                                    StringPool.ReadString(62598),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15944)] = new HelpTopic(
                                                    StringPool.ReadString(62675),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15948)] = new HelpTopic(
                                                    StringPool.ReadString(62778),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15952)] = new HelpTopic(
                                                    StringPool.ReadString(62851),
                                                    helpFilePath);

            helpTopics[ConstantPool.ReadInt32(15956)] = new HelpTopic(
                                                    StringPool.ReadString(62936),
                                                    helpFilePath);

            // The only entry that points at the contents file; every other entry in this table
            // uses helpFilePath.
            helpTopics[ConstantPool.ReadInt32(15960)] = new HelpTopic(
                                                    StringPool.ReadString(63019),
                                                    contentsFilePath);

            helpTopics[ConstantPool.ReadInt32(15964)] = new HelpTopic(
                                                    StringPool.ReadString(63064),
                                                    helpFilePath);

            // Checked after the table is built; the table stores the paths whether or not the
            // files exist.
            helpFileExists = File.Exists(helpFilePath);
            contentsFileExists = File.Exists(contentsFilePath);
        }

        /// <summary>
        /// Shows the topic for topicId with window as owner; a null window falls back to the
        /// application's main window.
        /// </summary>
        public void ShowTopic(HelpTopicId topicId, System.Windows.Window window)
        {
            try
            {
                if (window == null)
                    window = System.Windows.Application.Current.MainWindow;

                // A request for the same topic as the last one does nothing, unless the
                // AutomaticHelp app option is false, in which case every request reopens help.
                if ((currentTopic != topicId)
                    ||
                    (AppSettings.AppConfig.AppOptions.AutomaticHelp == false)
                   )
                {
                    ownerWindow = window;
                    // Updated before the help call, so a failing call still records this topic and
                    // a repeat request is then skipped.
                    currentTopic = topicId;
                    // Attached only around the help call, so a deactivation during that call
                    // brings ownerWindow back to the front and later deactivations are left alone.
                    System.Windows.Application.Current.Deactivated += new EventHandler(OnApplicationDeactivated);
                    // GetFilePath and GetTopic can throw for an id they reject or one outside the
                    // table, and that exception is caught below, so the caller never sees it.
                    Help.ShowHelp(new Control(), GetFilePath(topicId),
                                                  (HelpNavigator)ConstantPool.ReadInt32(15796),
                                                    GetTopic(topicId));
                    System.Windows.Application.Current.Deactivated -= new EventHandler(OnApplicationDeactivated);
                }
            }
            catch (Exception ex)
            {
                // The message is the pool prefix plus the formatted exception message, with a
                // severity read from the constant pool.
                ErrorLog.Write(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(59819)) + TextHelper.FormatMessage(ex.Message), (LogEntry.LogSeverity)ConstantPool.ReadInt32(15800)));
            }
        }

        /// <summary>
        /// Re-activates the window that asked for help; it does nothing if no topic has been shown
        /// yet.
        /// </summary>
        void OnApplicationDeactivated(object sender, EventArgs e)
        {
            if (ownerWindow != null)
            {
                ownerWindow.Activate();
            }
        }

        /// <summary>
        /// Entry point for help that should appear only while automaticHelpEnabled is true;
        /// otherwise the call is silently ignored.
        /// </summary>
        public void RequestHelp(HelpTopicId topicId, System.Windows.Window window)
        {
            if(automaticHelpEnabled==true)
                ShowTopic(topicId, window);
        }

        /// <summary>
        /// Returns the topic string stored for topicId; GetFilePath runs the same checks against
        /// its own pool bounds.
        /// </summary>
        string GetTopic(HelpTopicId topicId)
        {
            // The exception is thrown only when the id is both below the first bound and above the
            // second; every other id goes straight to the array lookup.
            if (Convert.ToInt32(topicId) < ConstantPool.ReadInt32(15804))
            {
                if (Convert.ToInt32(topicId) > Convert.ToInt32((HelpTopicId)ConstantPool.ReadInt32(15808)))
                {
                    throw new Exception(StringPool.ReadString(59830));
                }
            }
            // An id beyond the array length raises IndexOutOfRangeException here, and an
            // unassigned slot yields null.
            return helpTopics[(int)topicId].Topic;
        }

        string GetFilePath(HelpTopicId topicId)
        {
            if (Convert.ToInt32(topicId) < ConstantPool.ReadInt32(15812))
            {
                if (Convert.ToInt32(topicId) > Convert.ToInt32((HelpTopicId)ConstantPool.ReadInt32(15816)))
                {
                    throw new Exception(StringPool.ReadString(59830));
                }
            }

            // Same lookup as GetTopic, returning the file path from the row instead of the topic
            // string.
            return helpTopics[(int)topicId].FilePath;
        }


        #region Public attribute
        /// <summary>
        /// Result of the single existence check made in the constructor.
        /// </summary>
        public bool HelpFileExists
        {
            get
            {
                return helpFileExists;
            }
        }

        public bool ContentsFileExists
        {
            get
            {
                return contentsFileExists;
            }
        }

        /// <summary>
        /// Initialised from the constant pool (any nonzero value means enabled); changing it
        /// affects only later RequestHelp calls.
        /// </summary>
        public bool AutomaticHelpEnabled
        {
            get
            {
                return automaticHelpEnabled;
            }
            set
            {
                automaticHelpEnabled = value;
            }
        }
        #endregion
    }
}
