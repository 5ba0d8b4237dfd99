// Stand-in for the maker's communication framework: CommUtils.clsMtr (a module/table/row
// address of a drive value) and clsID (a variable by its ID, addressed as 999,ID,0).
using System;

namespace CommUtils
{
    [Serializable]
    public partial class clsMtr
    {
        /// <summary>Module of the variable-by-ID space.</summary>
        public const int IDModule = 999;

        public int m_Module;
        public int m_Table;
        public int m_Row;

        public clsMtr()
        {
            m_Module = -1;
            m_Table = -1;
            m_Row = -1;
        }

        public clsMtr(int module, int table, int row)
        {
            m_Module = module;
            m_Table = table;
            m_Row = row;
        }

        public int Module { get { return m_Module; } set { m_Module = value; } }
        public int Table { get { return m_Table; } set { m_Table = value; } }
        public int Row { get { return m_Row; } set { m_Row = value; } }

        /// <summary>The variable ID when this addresses the ID space (999,ID,0), else 0.</summary>
        public int ID
        {
            get { return m_Module == IDModule ? m_Table : 0; }
        }

        public override string ToString()
        {
            return m_Module + "," + m_Table + "," + m_Row;
        }
    }

    [Serializable]
    public partial class clsID : clsMtr
    {
        public clsID(int id) : base(IDModule, id, 0)
        {
        }
    }
}
