using System.IO;
using System.Xml.Serialization;

namespace ToolUpdater
{
    /// <summary>
    /// What the update helper (UpdaterSUT.exe) is told: which program asks, where it lives and
    /// where to look for updates. Written as XML to a file whose path is passed with -f.
    /// </summary>
    public class Settings
    {
        public int ProcessID { get; set; }
        public string Name { get; set; }
        public string Vendor { get; set; }
        public string BrandID { get; set; }
        public string Version { get; set; }
        public string URL { get; set; }
        public string Path { get; set; }
        public bool silent { get; set; }

        public void Save(string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Settings));
            using (StreamWriter writer = new StreamWriter(fileName))
            {
                serializer.Serialize(writer, this);
            }
        }
    }
}
