namespace FileHandler
{
    /// <summary>
    /// Each constructor fills only one of VBNFile and VDBFile and leaves the other null.
    /// </summary>
    public class DCTTable
    {
        public DCTTable(int module, int table, VBNFile file, string name)
        {
            ModuleNo = module;
            TableNo = table;
            VBNFile = file;
            Name = name;
        }

        public DCTTable(int module, int table, VDBFile file, string name)
        {
            ModuleNo = module;
            TableNo = table;
            VDBFile = file;
            Name = name;
        }

        /// <summary>
        /// The table where the content can be found
        /// </summary>
        public int TableNo { get; set; }

        /// <summary>
        /// The module to which the table belongs
        /// </summary>
        public int ModuleNo { get; set; }

        /// <summary>
        /// The VBNFile representation
        /// </summary>
        public VBNFile VBNFile { get; set; }

        /// <summary>
        /// The VDBFile representation
        /// </summary>
        public VDBFile VDBFile { get; set; }

        /// <summary>
        /// The name of the table
        /// </summary>
        public string Name { get; set; }
    }
}
