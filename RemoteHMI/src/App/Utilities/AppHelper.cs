/*
 * Helpers for a Windows Forms host application: converting between hex text and bytes, loading an
 * assembly stored as a manifest resource, building per-application data, temp and registry paths,
 * dumping registry keys as indented text, and starting, stopping and probing a companion process.
 * All literal text (separators, suffixes, registry paths, process names, log formats) comes from
 * StringTable.GetString by numeric id, so the exact strings are set there rather than here.
 * Failures are mostly reported through Logger.Report and turned into null, false or a zero byte
 * instead of being thrown. ProcessManager relies on EnvironmentHelper for path lookup and polls in
 * 100 ms steps against a millisecond timeout.
 */
namespace App.Utilities {
  using System;
  using System.Reflection;
  using System.Collections.Generic;
  using System.Windows.Forms;
  using System.IO;
  using System.Diagnostics;
  
  public class AssemblyInfoAttribute : Attribute {
    
    public AssemblyInfoAttribute(string str) {
    }
  }
  
  public abstract class HexConverter {
    
    protected HexConverter() {
      
    }
    
    /// <summary>
    /// Splits text on any of the characters of table string 1120 and parses each piece as hex
    /// without a prefix, so pieces "0A" and "ff" give {10, 255}. Empty text splits into one empty
    /// piece and returns an empty array. A piece that fails to parse is logged with its index and
    /// the whole input, and its slot stays 0, so the result length always equals the piece count.
    /// </summary>
    public static byte[] ParseHexBytes(string text) {
      byte[] result;
      string[] parts = text.Split(StringTable.GetString(1120).ToCharArray());
      if (((0 == parts.Length) 
                  || ((1 == parts.Length) 
                  && (0 == parts[0].Length)))) {
        return new byte[0];
      }
      result = new byte[parts.Length];
      for (int index = 0; (index < parts.Length); index = (index + 1)) {
        try {
          result[index] = byte.Parse(parts[index], System.Globalization.NumberStyles.HexNumber);
        }
        catch (Exception ex) {
          Logger.Report(ex);
          string format = StringTable.GetString(1123);
          object[] args = new object[3];
          args[0] = parts[index];
          args[1] = index;
          args[2] = text;
          Logger.Report(string.Format(format, args));
        }
      }
      return result;
    }
    
    /// <summary>
    /// Copies count bytes starting at offset and formats them with BitConverter.ToString, which
    /// gives uppercase pairs joined by hyphens, e.g. {0x1A, 0xFF} gives "1A-FF". The caller must
    /// keep offset + count within bytes.Count.
    /// </summary>
    public static string BytesToHexString(IList<byte> bytes, int offset, int count) {
      byte[] buffer = new byte[count];
      for (int index = 0; (index < count); index = (index + 1)) {
        buffer[index] = bytes[(offset + index)];
      }
      return System.BitConverter.ToString(buffer);
    }
    
    public static string BytesToHexString(IList<byte> bytes) {
      return BytesToHexString(bytes, 0, bytes.Count);
    }
  }
  
  /// <summary>
  /// Supplies an assembly stored as a manifest resource of the executing assembly. Calling the
  /// empty Initialize method is enough to run the static constructor once.
  /// </summary>
  internal class EmbeddedAssemblyLoader {
    
    private static readonly Assembly resourceAssembly;
    
    /// <summary>
    /// The handlers are subscribed before Assembly.Load so that loading the "&amp;"-suffixed name,
    /// which normal probing will not find, reaches OnAssemblyResolve and is served from the
    /// embedded resource.
    /// </summary>
    static EmbeddedAssemblyLoader() {
      AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler(OnResourceResolve);
      AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolve);
      Assembly executing = Assembly.GetExecutingAssembly();
      string name = GetResourceName(executing);
      resourceAssembly = Assembly.Load(name);
    }
    
    internal static void Initialize() {
    }
    
    /// <summary>
    /// Handles any requested name starting with the resource name: reads the resource of that exact
    /// name, passes it through ResourceDecoder.Decode with mode 0, and loads the resulting bytes.
    /// Other names return null so the runtime keeps looking elsewhere.
    /// </summary>
    private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args) {
      Assembly executing = Assembly.GetExecutingAssembly();
      string name = GetResourceName(executing);
      if (args.Name.StartsWith(name)) {
        Stream stream = executing.GetManifestResourceStream(name);
        byte[] data = ResourceDecoder.Decode(0, stream);
        return Assembly.Load(data);
      }
      return null;
    }
    
    private static string GetResourceName(Assembly assembly) {
      string name = assembly.FullName;
      int comma = name.IndexOf(',');
      if ((0 <= comma)) {
        name = name.Substring(0, comma);
      }
      return (name + '&');
    }
    
    /// <summary>
    /// Answers a resource lookup with the loaded resource assembly only if it lists a manifest
    /// resource with exactly the requested name; otherwise, and when the assembly is null, it
    /// returns null.
    /// </summary>
    private static Assembly OnResourceResolve(object sender, ResolveEventArgs args) {
      if ((resourceAssembly != null)) {
        foreach (string resourceName in resourceAssembly.GetManifestResourceNames()) {
          if ((resourceName == args.Name)) {
            return resourceAssembly;
          }
        }
        return null;
      }
      return resourceAssembly;
    }
  }
  
  public static class EnvironmentHelper {
    
    public static string ReadRegistryPath() {
      return ReadRegistryPath(GetExecutableName());
    }
    
    /// <summary>
    /// Reads one value from a current-user subkey named by table string 1218 plus the application
    /// name and appends table string 1280. A missing key or value throws inside the try, is logged,
    /// and null is returned.
    /// </summary>
    public static string ReadRegistryPath(string applicationName) {
      string path = null;
      try {
        object value;
        Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey((StringTable.GetString(1218) + applicationName), false);
        value = key.GetValue(StringTable.GetString(1249));
        path = (value.ToString() + StringTable.GetString(1280));
        key.Close();
      }
      catch (Exception ex) {
        Logger.Report(ex);
      }
      return path;
    }
    
    public static string GetAppDataPath(bool create) {
      return GetAppDataPath(GetExecutableName(), create);
    }
    
    /// <summary>
    /// The base folder is created before the per-application folder when create is true. With
    /// create false the path is only computed, and may not exist.
    /// </summary>
    public static string GetAppDataPath(string applicationName, bool create) {
      string path;
      string basePath = (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + StringTable.GetString(1283));
      if (create) {
        if ((false == Directory.Exists(basePath))) {
          Directory.CreateDirectory(basePath);
        }
      }
      path = (basePath 
                  + (applicationName + StringTable.GetString(1280)));
      if (create) {
        if ((false == Directory.Exists(path))) {
          Directory.CreateDirectory(path);
        }
      }
      return path;
    }
    
    public static string GetTempDataPath(bool create) {
      return GetTempDataPath(GetExecutableName(), create);
    }
    
    public static string GetTempDataPath(string applicationName, bool create) {
      string path;
      string basePath = (Path.GetTempPath() + StringTable.GetString(1283));
      if (create) {
        if ((false == Directory.Exists(basePath))) {
          Directory.CreateDirectory(basePath);
        }
      }
      path = (basePath
                  + (applicationName + StringTable.GetString(1280)));
      if (create) {
        if ((false == Directory.Exists(path))) {
          Directory.CreateDirectory(path);
        }
      }
      return path;
    }
    
    /// <summary>
    /// Takes the file name after the last backslash of the executable path. It drops 12 characters
    /// when the lowercased name ends with table string 1309; otherwise it drops 4.
    /// </summary>
    public static string GetExecutableName() {
      string name = Application.ExecutablePath;
      int separator = name.LastIndexOf('\\');
      name = name.Substring((separator + 1));
      if (name.ToLower(new System.Globalization.CultureInfo(StringTable.GetString(1298), false)).EndsWith(StringTable.GetString(1309))) {
        name = name.Substring(0, (name.Length - 12));
      }
      else {
        name = name.Substring(0, (name.Length - 4));
      }
      return name;
    }
    
    public static string GetExecutableDirectory() {
      string path = Application.ExecutablePath;
      int separator = path.LastIndexOf('\\');
      // The returned directory keeps a trailing table string 1280, so callers can append a file
      // name directly.
      path = (path.Substring(0, separator) + StringTable.GetString(1280));
      return path;
    }
    
    /// <summary>
    /// Each argument is prefixed with table string 1334 before joining, so the resulting line
    /// starts with that separator too.
    /// </summary>
    public static void StartProcess(string fileName, string[] arguments, bool waitForExit) {
      string argumentLine = "";
      for (int index = 0; (index < arguments.Length); index = (index + 1)) {
        argumentLine = (argumentLine + (StringTable.GetString(1334) + arguments[index]));
      }
      StartProcess(fileName, argumentLine, waitForExit);
    }
    
    public static void StartProcess(string fileName, string arguments, bool waitForExit) {
      Logger.Report(string.Format(StringTable.GetString(1337), fileName, arguments));
      Process process = Process.Start(fileName, arguments);
      if (waitForExit) {
        // Without a timeout this blocks until the started process exits.
        process.WaitForExit();
      }
    }
    
    public static void LaunchDebuggerIfNotAttached() {
      if ((false == Debugger.IsAttached)) {
        Debugger.Launch();
      }
    }
    
    public static void BreakIfDebuggerAttached(bool condition) {
      if (condition) {
        if (Debugger.IsAttached) {
          Debugger.Break();
        }
      }
    }
    
    /// <summary>
    /// Writes a header line of root name plus subkey path, then the recursive dump. If the subkey
    /// cannot be opened, it logs and returns false without writing anything.
    /// </summary>
    public static bool ExportRegistryKey(Stream stream, Microsoft.Win32.RegistryKey rootKey, string subKeyPath) {
      bool success = true;
      Microsoft.Win32.RegistryKey key;
      try {
        key = rootKey.OpenSubKey(subKeyPath, false);
        if ((null == key)) {
          throw new Exception(string.Format(StringTable.GetString(1428), rootKey.Name, subKeyPath));
        }
      }
      catch (Exception ex) {
        Logger.Report(ex);
        return false;
      }
      try {
        System.IO.StreamWriter writer = new System.IO.StreamWriter(stream);
        writer.WriteLine((rootKey.Name 
                        + (StringTable.GetString(1280) 
                        + subKeyPath)));
        success = WriteRegistryKey(writer, key, StringTable.GetString(1503));
        writer.Flush();
      }
      catch (Exception ex) {
        Logger.Report(ex);
        success = false;
      }
      key.Close();
      return success;
    }
    
    /// <summary>
    /// Writes subkeys first, each followed by its own contents at a deeper indent, then this key's
    /// values at the current indent. The non-short-circuit &amp; keeps writing every remaining item
    /// after a failure while still reporting false.
    /// </summary>
    private static bool WriteRegistryKey(System.IO.StreamWriter writer, Microsoft.Win32.RegistryKey key, string indent) {
      bool success = true;
      try {
        string[] subKeyNames = key.GetSubKeyNames();
        string[] valueNames = key.GetValueNames();
        foreach (string subKeyName in subKeyNames) {
          writer.WriteLine((indent + subKeyName));
          Microsoft.Win32.RegistryKey subKey = key.OpenSubKey(subKeyName);
          success = (success 
                      & WriteRegistryKey(writer, subKey, (indent + StringTable.GetString(1503))));
          subKey.Close();
        }
        foreach (string valueName in valueNames) {
          success = (success 
                      & WriteRegistryValue(writer, key, valueName, indent));
        }
      }
      catch (Exception ex) {
        Logger.Report(ex);
        success = false;
      }
      return success;
    }
    
    private static bool WriteRegistryValue(System.IO.StreamWriter writer, Microsoft.Win32.RegistryKey key, string valueName, string indent) {
      try {
        object value = key.GetValue(valueName);
        writer.WriteLine((indent 
                        + ((valueName + (StringTable.GetString(725) + value.ToString())))));
      }
      catch (Exception ex) {
        Logger.Report(ex);
        return false;
      }
      return true;
    }
  }
  
  public static class ProcessManager {
    
    public static bool StartApplication(bool waitForServer) {
      return StartApplication(waitForServer, System.Windows.Forms.FormWindowState.Minimized, false, 1000);
    }
    
    /// <summary>
    /// Builds switches from the window state and, when not interactive, an extra switch. The
    /// executable is tried in order: the given path, then the registry-derived path plus a suffix
    /// (a null registry result concatenates as empty), then two fixed paths from the table. It
    /// returns false only if none exists or the start throws. With waitForServer, the result is
    /// whether the server port answers within timeout.
    /// </summary>
    public static bool StartApplication(bool waitForServer, System.Windows.Forms.FormWindowState windowState, bool interactive, int timeout, string executablePath = null) {
      string arguments = "";
      System.Windows.Forms.FormWindowState state = windowState;
      switch (state) {
        case System.Windows.Forms.FormWindowState.Maximized:
          arguments = (arguments + StringTable.GetString(1506));
          break;
        case System.Windows.Forms.FormWindowState.Minimized:
          arguments = (arguments + StringTable.GetString(1541));
          break;
        case System.Windows.Forms.FormWindowState.Normal:
          arguments = (arguments + StringTable.GetString(1576));
          break;
      }
      if ((false == interactive)) {
        arguments = (arguments + StringTable.GetString(1605));
      }
      Logger.Report(StringTable.GetString(1642));
      if (((null == executablePath) 
                  || (false == System.IO.File.Exists(executablePath)))) {
        executablePath = EnvironmentHelper.ReadRegistryPath(StringTable.GetString(1727)) 
                  + StringTable.GetString(1746);
        if ((false == System.IO.File.Exists(executablePath))) {
          executablePath = StringTable.GetString(1785);
          if ((false == System.IO.File.Exists(executablePath))) {
            executablePath = StringTable.GetString(1902);
            if ((false == System.IO.File.Exists(executablePath))) {
              Logger.Report(StringTable.GetString(2005));
              return false;
            }
          }
        }
      }
      try {
        Process process = Process.Start(executablePath, arguments);
        if (waitForServer) {
          return WaitForServerConnection(timeout);
        }
      }
      catch (Exception ex) {
        Logger.Report(ex);
        return false;
      }
      return true;
    }
    
    /// <summary>
    /// Kill ends the process at once, while the other path only asks its main window to close. When
    /// waiting, HasExited is polled every 100 ms until timeout drops below zero, so timeout 250
    /// allows about three polls. An exception while polling counts as failure. It returns false if
    /// no matching process is running.
    /// </summary>
    public static bool StopApplication(bool kill, bool waitForExit, int timeout) {
      Process process = FindRunningProcess();
      if ((null == process)) {
        return false;
      }
      {
        if (kill) {
          process.Kill();
          if ((false == waitForExit)) {
            return true;
          }
          try {
            while ((false == process.HasExited)) {
              System.Threading.Thread.Sleep(100);
              timeout = (timeout - 100);
              if ((timeout < 0)) {
                return false;
              }
            }
            return true;
          }
          catch {
            return false;
          }
        }
        bool closed = process.CloseMainWindow();
        if ((false == waitForExit)) {
          return true;
        }
        try {
          while ((false == process.HasExited)) {
            System.Threading.Thread.Sleep(100);
            timeout = (timeout - 100);
            if ((timeout < 0)) {
              return false;
            }
          }
          return true;
        }
        catch {
        }
        return false;
      }
    }
    
    /// <summary>
    /// Checks for the process roughly every 100 ms. A timeout of 0 or less returns false without
    /// checking even once.
    /// </summary>
    public static bool WaitForProcess(int timeout) {
      for (int remaining = timeout; (0 < remaining); remaining = (remaining - 100)) {
        Process process = FindRunningProcess();
        if ((null != process)) {
          return true;
        }
        System.Threading.Thread.Sleep(100);
      }
      return false;
    }
    
    /// <summary>
    /// After the process appears, it retries a TCP connect to the table host on port 65381 every
    /// 100 ms. This phase gets its own budget equal to timeout, separate from the process wait.
    /// </summary>
    public static bool WaitForServerConnection(int timeout) {
      bool found = WaitForProcess(timeout);
      if ((false == found)) {
        return false;
      }
      while ((timeout > 0)) {
        try {
          System.Net.Sockets.Socket socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
          socket.Connect(StringTable.GetString(2080), 65381);
          socket.Close();
          return true;
        }
        catch {
          System.Threading.Thread.Sleep(100);
          timeout = (timeout - 100);
        }
      }
      return false;
    }
    
    /// <summary>
    /// Returns only the first running process whose name matches table string 2099, or null if
    /// there is none.
    /// </summary>
    public static Process FindRunningProcess() {
      Process[] processes = Process.GetProcesses();
      foreach (Process process in processes) {
        if ((process.ProcessName == StringTable.GetString(2099))) {
          return process;
        }
      }
      return null;
    }
  }
}
