/*
 * Holds the toolchain version and a supported VCX version as settable static state, and checks
 * requested versions against the stored one.
 */
namespace Bindings
{
    public static class ToolchainInfo
    {
        private static string version;
        public static string Version
        {
            get { return version; }
            set { version = value; }
        }

        private static int supportedVcxVersion;
        public static int SupportedVCXVersion
        {
            get { return supportedVcxVersion; }
            set { supportedVcxVersion = value; }
        }

        public static bool IsVersionSupported(string version)
        {
            // Version must hold a parseable string first; components compare numerically, so "1.2"
            // against a current "1.10" passes, and only a higher request returns false.
            var requested = new System.Version(version);
            var current = new System.Version(Version);

            if (requested.CompareTo(current) > 0)
                return false;

            return true;
        }
    }
}
