using FileHandler;
using System;

namespace GalbeVan
{
    /// <summary>
    /// FixedIDIndexPair - ID Code
    /// </summary>
    public class FixedIDIndexPair
    {
        /// <summary>
        /// Plain data holder; all three members are set by whoever fills the fixed tables.
        /// </summary>
        public FixedIDIndexPair() { }
        public UInt32 ID
        { get; set; }

        public char Type
        { get; set; }

        public string Index
        { get; set; }

    } // end of class FixedIDIndexPair

} //end of namespace GalbeVan
