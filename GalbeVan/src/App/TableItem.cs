/*
 * Holds a plain data item with an ID, code, type and name, and its ToString builds a one-line
 * label from them.
 */
using System;

namespace App
{
    public class TableItem
    {
        private int id;
        private ushort code;
        private short type;
        private string name;

        public TableItem()
        { }

        public int ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        public ushort Code
        {
            get
            {
                return code;
            }
            set
            {
                code = value;
            }
        }

        public short Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public override string ToString()
        {
            string msg = Code.ToString();
            // A nonzero ID adds the name and ID after the code. For example, Code 12, Name Gain
            // and ID 5 give 12, a resource separator, Gain, a second separator and 5. A null Name
            // adds nothing between the separators.
            if (ID != 0)
            {
                msg += StringResources.ReadString(9563) + Name + StringResources.ReadString(9570) + ID.ToString();
            }
            else
            {
                // With an ID of zero, one fixed resource suffix follows the code and Name is not
                // used.
                msg += StringResources.ReadString(9583);
            }
            return msg;
        }
    }
}
