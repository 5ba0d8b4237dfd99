using PELDEBEX.CommInterfaces;
using PELDEBEX.CommUtils.Data;

namespace FileHandler
{
    /// <summary>
    /// Provides Zip file handler to use in 3-tier mechanism
    /// </summary>
    public class ZipProvider : ZIPFileHandlerProvider
    {
        /// <summary>
        /// Provides zip file handler to use in 3-tier mechanism
        /// </summary>
        public ZipProvider()
        { }
        /// <summary>
        /// Provides zip file handler
        /// </summary>
        /// <returns>zip file handler</returns>
        public ZipFileHandler NewZipFileHandler()
        {
            // Every call returns a new Zip with no password set, so callers must set Password on
            // each handler themselves.
            return new Zip();
        }
    }
}
