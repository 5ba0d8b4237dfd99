using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using SUT.Settings;

namespace App
{
    /// <summary>
    /// The SUT program: its settings, its command line (kept for the main window to act on), the
    /// log folder, the exit code of the run and the temporary files to remove at the end.
    /// </summary>
    public partial class AppInfo : Application
    {
        private static SettingsManager s_settings = new SettingsManager();
        private static List<string> s_arguments = new List<string>();
        private static List<string> s_tempFiles = new List<string>();
        private Mutex m_instance;

        public static Options Settings
        {
            get { return s_settings.Options; }
        }

        public static List<string> Arguments
        {
            get { return s_arguments; }
        }

        /// <summary>The process exit code, set by the programming run and unattended runs.</summary>
        public static int ExitCode { get; set; }

        public static List<string> TempFiles
        {
            get { return s_tempFiles; }
        }

        public static LanguageTable ResourceStrings
        {
            get { return LanguageTable.Current; }
        }

        public static string LogPath
        {
            get { return Path.Combine(GetLogDirectory(), GetProductName() + ".log"); }
        }

        /// <summary>The splash shown while the main window starts.</summary>
        public StartupSplash Splash { get; private set; }

        /// <summary>Set when another SUT runs already; the main window then exits at once.</summary>
        public bool ShouldExit { get; private set; }

        public static string GetCompanyName()
        {
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
            return attributes.Length == 0 ? "SUT" : ((AssemblyCompanyAttribute)attributes[0]).Company;
        }

        public static string GetProductName()
        {
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            return attributes.Length == 0 ? "SUT" : ((AssemblyProductAttribute)attributes[0]).Product;
        }

        public static string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public static string GetDataDirectory()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), GetCompanyName(), GetProductName());
        }

        public static string GetLogDirectory()
        {
            string folder = Path.Combine(GetDataDirectory(), "Logs");
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static string SettingsPath
        {
            get { return Path.Combine(GetDataDirectory(), "Settings.xml"); }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Splash = new StartupSplash();
            bool first;
            m_instance = new Mutex(true, "Local\\" + GetProductName(), out first);
            ShouldExit = !first;
            s_arguments.AddRange(e.Args);
            s_settings.Load(SettingsPath);
            System.Diagnostics.Trace.Listeners.Add(new LogFileListener(LogPath));
            BackupHelper.ApplicationName = GetProductName();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            s_settings.Save(SettingsPath);
            foreach (string file in s_tempFiles)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception)
                {
                }
            }
            e.ApplicationExitCode = ExitCode;
        }
    }

    /// <summary>
    /// Appends each trace line to the log file and closes it again, so the log can be copied
    /// while SUT runs.
    /// </summary>
    public class LogFileListener : System.Diagnostics.TraceListener
    {
        private readonly string m_path;

        public LogFileListener(string path)
        {
            m_path = path;
        }

        public override void Write(string message)
        {
            lock (this)
            {
                File.AppendAllText(m_path, message);
            }
        }

        public override void WriteLine(string message)
        {
            Write(message + Environment.NewLine);
        }
    }

    /// <summary>
    /// The splash window (Splash.png beside the program), when there is one.
    /// </summary>
    public class StartupSplash
    {
        private Window m_window;

        public StartupSplash()
        {
            string image = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Splash.png");
            if (File.Exists(image))
            {
                m_window = new Window();
                m_window.WindowStyle = WindowStyle.None;
                m_window.ResizeMode = ResizeMode.NoResize;
                m_window.SizeToContent = SizeToContent.WidthAndHeight;
                m_window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                m_window.ShowInTaskbar = false;
                m_window.Content = new System.Windows.Controls.Image { Source = IconLoader.LoadImage(image) };
                m_window.Show();
            }
        }

        public void Close(TimeSpan fadeOut)
        {
            if (m_window != null)
            {
                m_window.Close();
                m_window = null;
            }
        }
    }
}
