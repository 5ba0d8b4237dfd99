/*
 * Reads a fixed set of name/value pairs from the DL_METADATA table of a VDB file into string
 * properties, and keeps the file so the unchanged content can be handed back as bytes or as a
 * table. Parsing happens once, in the constructor. The properties are plain auto-properties, so
 * assigning them later changes neither GetAsBinary nor GetAsDataTable.
 */
using System;
using System.Data;

namespace DataLogger
{
    public class DLMetadata
    {
        const string m_metadataTableName = "DL_METADATA";
        const string m_nameColumnName = "Name";
        const string m_valueColumnName = "Value";

        /// <summary>
        /// Keys matched against the Name column; each maps to one property, and rows with any other
        /// name fall to the default case and are skipped.
        /// </summary>
        const string m_DriveNameName = "DriveName";
        const string m_SoftwareName = "Software";
        const string m_PowerTypeName = "PowerType";
        const string m_RealTimeName = "RealTime";
        const string m_OperationTimeName = "OperationTime";
        const string m_TriggerTypeName = "TriggerType";

        FileHandler.VDBFile m_file;

        #region Properties

        public string DriveName { get; set; }
        public string Software { get; set; }
        public string PowerType { get; set; }
        public string RealTime { get; set; }
        public string OperationTime { get; set; }
        public string TriggerType { get; set; }

        #endregion
        //============================================================================
        //============================================================================
        public DLMetadata(byte[] file)
            : this(new FileHandler.VDBFile(file))
        {
        }

        public DLMetadata(FileHandler.VDBFile file)
        {
            m_file = file;
            try
            {
                // A missing table yields null here, so the foreach throws and the catch turns that
                // into an ArgumentException.
                DataTable dt = file.FileContent.Tables[m_metadataTableName];
                foreach (DataRow row in dt.Rows)
                {
                    // If a name occurs in several rows the last row wins; a property whose name
                    // never occurs stays null.
                    switch (row[m_nameColumnName].ToString())
                    {
                        case m_DriveNameName:
                            DriveName = row[m_valueColumnName].ToString();
                            break;
                        case m_SoftwareName:
                            Software = row[m_valueColumnName].ToString();
                            break;
                        case m_PowerTypeName:
                            PowerType = row[m_valueColumnName].ToString();
                            break;
                        case m_RealTimeName:
                            RealTime = row[m_valueColumnName].ToString();
                            break;
                        case m_OperationTimeName:
                            OperationTime = row[m_valueColumnName].ToString();
                            break;
                        case m_TriggerTypeName:
                            TriggerType = row[m_valueColumnName].ToString();
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                // Only the caught exception's message goes into the new text; the caught exception
                // itself is not attached.
                throw new ArgumentException("Failed to parse metadata table. " + exc.Message);
            }
        }
        //============================================================================
        public byte[] GetAsBinary()
        {
            return m_file.GetAsBinary();
        }
        //============================================================================
        public DataTable GetAsDataTable()
        {
            // Looked up by name on each call; the indexer gives null when the file has no such
            // table.
            return m_file.FileContent.Tables[m_metadataTableName];
        }
        //============================================================================
    }
}
