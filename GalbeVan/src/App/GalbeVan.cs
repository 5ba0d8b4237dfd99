using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using FileHandler;
using CommUtils;

namespace App
{
    /// <summary>
    /// Represents a variable in PLC project
    /// </summary>
    public class Variable : DataPoint
    {
        public Variable() : base() { }
    }
      
    /// <summary>
    /// Represents a group of PLC variables
    /// </summary>
    public class VariableGroup : DataPoint
    {
        public VariableGroup() : base() { }
    }

    /// <summary>
    /// Represents a collection of PLC variables read from a VDB file
    /// </summary>
    public class VariableFile: VDBFile
    {
        /// <summary>
        /// Collection of PLC variables
        /// </summary>
        public List<DataPoint> Variables = new List<DataPoint>();        

        /// <summary>
        /// Constructor based on a byte buffer
        /// </summary>
        /// <param name="SymVarFileE">Content of the VDB file</param>
        public VariableFile(byte[] SymVarFileE) : base(SymVarFileE, StringResources.ReadString(21859))
        {            
            // The base constructor has already parsed FileContent, so the variable table can be
            // read here.
            this.InitializeVarCollection();                                        
        }


        /// <summary>
        /// Constructor based on a file
        /// </summary>
        /// <param name="SymVarFile">Path of the VDB file</param>
        public VariableFile(String SymVarFile) : base (new StreamReader(SymVarFile), StringResources.ReadString(21859))
        {            
            InitializeVarCollection();
                       
        }

        /// <summary>
        /// Initializes the collection with variables.
        /// </summary>
        private void InitializeVarCollection()
        {
            DataTable VariableTable = this.FileContent.Tables[StringResources.ReadString(21809)];
            Variable tempSymVar; 
            IECTypeConverter oIEC = new IECTypeConverter();

            // If the table is absent, VariableTable is null and the exception escapes the
            // constructor, because it is thrown outside the per-row try.
            foreach(DataRow Row in VariableTable.Rows)
            {
                // An exception anywhere in this block skips only the current row, such as a
                // missing column, a null or non-numeric address, or one outside the UInt32 range.
                // The loop then goes on with the next row, so a partly malformed table still
                // loads.
                try
                {
                    // Internal symbols are not loaded in the collection.
                    if (!Row[StringResources.ReadString(2363)].ToString().StartsWith(StringResources.ReadString(21828)))
                    {
                        
                        tempSymVar = new Variable();
                        
                        tempSymVar.Label2 = Row[StringResources.ReadString(2363)].ToString();
                        tempSymVar.Address = Convert.ToUInt32( Row[StringResources.ReadString(21835)] );
                        // Convert the type name to its supported type number
                        tempSymVar.Type = (short)ParseIecType(Row[StringResources.ReadString(21850)].ToString());

                        // Only add supported types
                        if (tempSymVar.Type != 0)
                        {
                            Variables.Add(tempSymVar);
                        }
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Returns the number of a supported IEC data type given by its name.
        /// </summary>
        public int ParseIecType(string typeName)
        {
            // IsDefined with a string matches member names exactly and case-sensitively. A numeric
            // string such as "3" is rejected here, although Enum.Parse alone would accept it.
            if (Enum.IsDefined(typeof(SupportedIECDataTypeBasicNames), typeName))
            {
                return (int)Enum.Parse(typeof(SupportedIECDataTypeBasicNames), typeName);
            }
            return ResourceReader.ReadInt32(14273);
        }

        /// <summary>
        /// These numbers become Variable.Type, which is a short, so every value must stay within
        /// short range. The gap between 11 and 17 is intentional in the numbering, so keep existing
        /// values stable.
        /// </summary>
        private enum SupportedIECDataTypeBasicNames 
        {
            BOOL = 1,
            SINT = 2,
            INT = 3,
            DINT = 4,
            LINT = 5,
            USINT = 6,
            UINT = 7,
            UDINT = 8,
            ULINT = 9,
            REAL = 10,
            LREAL = 11,
            BYTE = 17,
            WORD = 18,
            DWORD = 19,
            LWORD = 20
        }
    }

}
