using System.Printing;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

namespace PrintUtils
{
    /// <summary>
    /// Holds nothing; the constructor ignores the document passed in.
    /// </summary>
    public class XPSPrint
    {
        /// <summary>
        /// Class contructor.
        /// </summary>
        /// <param name="document">XPS document.</param>
        public XPSPrint(XPS document)
        {
        }
    }
}
