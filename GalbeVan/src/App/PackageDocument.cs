using FileHandler;

namespace App {
    /// <summary>
    /// Holds one loaded package: the path, the parsed RENLATOR and VCX files, and whether the package
    /// has changed.
    /// </summary>
    public class PackageDocument {
        private string renlatorPath;
        private RENLATOR renlatorFile;
        private VCX vcxFile;
        private bool packageChanged;
        public string RENLATORPath { get => renlatorPath; set => renlatorPath = value; }
        public RENLATOR RENLATORFile { get => renlatorFile; set => renlatorFile = value; }
        public VCX VCXFile { get => vcxFile; set => vcxFile = value; }
        public bool PackageChanged { get => packageChanged; set => packageChanged = value; }
    }
}
