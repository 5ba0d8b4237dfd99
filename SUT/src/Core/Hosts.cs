namespace App
{
    /// <summary>
    /// What the filter list parser reads and sets on the program running it.
    /// </summary>
    public interface IStepHost
    {
        bool Debug { get; }
        ProgramDomain Domain { get; }
        string ConfigPath { get; set; }
        bool OverwriteParameters { get; set; }
    }

    internal static class DebugMode
    {
        internal static bool IsEnabled(IStepHost host)
        {
            return host.Debug;
        }
    }

    /// <summary>The loaded project whose settings a filter list header sets, or null.</summary>
    internal static class SettingsAccessor
    {
        internal static ProgramDomain Get(IStepHost host)
        {
            ProgramDomain domain = host.Domain;
            return domain != null && domain.CurrentFile != string.Empty ? domain : null;
        }
    }

    internal static class StringSetter
    {
        internal static void Set(ProjectSettings settings, string xsdVersion)
        {
            settings.XsdVersion = xsdVersion;
        }
    }

    internal static class IntSetter
    {
        internal static void Set(ProjectSettings settings, int xsdSubVersion)
        {
            settings.XsdSubVersion = xsdSubVersion;
        }
    }

    internal static class UIntSetter
    {
        internal static void Set(ProjectSettings settings, uint value)
        {
            settings.Unsigned = value;
        }
    }

    internal static class FileDateTimeSetter
    {
        internal static void Set(ProjectSettings settings, string fileDateTime)
        {
            settings.FileDateTime = fileDateTime;
        }
    }

    internal static class IntOptionSetter
    {
        internal static void Set(ProjectSettings settings, int protocolVersion)
        {
            settings.ProtocolVersion = protocolVersion;
        }
    }

    internal static class PathSetter
    {
        internal static void Set(IStepHost host, string path)
        {
            host.ConfigPath = path;
        }
    }

    internal static class FlagSetter
    {
        internal static void Set(IStepHost host, bool overwrite)
        {
            host.OverwriteParameters = overwrite;
        }
    }
}
