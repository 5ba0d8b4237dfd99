using System;
using System.Xml.Serialization;
using FileHandler;

namespace DCT.UpdateService
{
    /// <summary>
    /// Who asks: the calling machine and the application it runs.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://www.welvovia.com")]
    public class InputData
    {
        public string CallerID { get; set; }
        public string ApplicationName { get; set; }
        public string ApplicationVendor { get; set; }
        public string ApplicationVersion { get; set; }
        public string CallerCulture { get; set; }
    }

    /// <summary>
    /// The newest version of the application and where to get it.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://www.welvovia.com")]
    public class UpdateInfo
    {
        public string Version { get; set; }
        public string URL { get; set; }
        public long SizeInBytes { get; set; }
    }

    /// <summary>
    /// A file the server offers for download.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://www.welvovia.com")]
    [XmlInclude(typeof(SupportFile))]
    [XmlInclude(typeof(LangFileInfo))]
    public class SupportFileBase
    {
        public string URL { get; set; }
        public long SizeInBytes { get; set; }
    }

    /// <summary>
    /// A drive description file and the drive it describes.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://www.welvovia.com")]
    public class SupportFile : SupportFileBase
    {
        public RENLATORIdentification FileInfo { get; set; }
    }

    /// <summary>
    /// The language file and its date.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://www.welvovia.com")]
    public class LangFileInfo : SupportFileBase
    {
        public DateTime Date { get; set; }
    }

    /// <summary>
    /// The drive description files the server holds and its language file.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://www.welvovia.com")]
    public class PackageUpdateInfo
    {
        public SupportFile[] Packages { get; set; }
        public LangFileInfo LangugageFile { get; set; }
    }
}
