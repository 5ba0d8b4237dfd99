/*
 * Reads a name/value metadata table from a VDBFile into six string properties and keeps the file
 * for later export. The constructor finds the table and its columns by StringResources ids and
 * walks every row. Each row's value column is copied into the property whose resource text equals
 * the row's name. Rows with other names are ignored, and a property with no matching row stays
 * null. A repeated name overwrites the earlier value. GetBinaryContent and GetMetadataTable read
 * the retained file, not the properties, so values set through the setters do not appear in their
 * output.
 */
using System;
using System.Data;

using VFC.CommUtils;
using VFC.EMI;

using FileHandler;

namespace Acquisition
{
    /// <summary>
    /// This class is a wrapper 
    /// of the DataLogger 
    /// METADATA table as a  DataSet object
    /// </summary>
    public class DeviceMetadata
    {
        #region Fields

        /// <summary>
        /// The VDB file that contains 
        /// the DataLogger table
        /// </summary>
        private VDBFile vdbFile;

        private const string TABLE_NAME = "DL_METADATA";
        private const string NAME_FIELD = "Name";
        private const string VALUE_FIELD = "Value";

        /// <summary>
        /// Local DataLogger metadata fields
        /// </summary>
        private const string DRIVE_FIELD = "DriveName";
        private const string SOFTWARE_FIELD = "Software";
        private const string POWERTYPE_FIELD = "PowerType";
        private const string REALTIME_FIELD = "RealTime";
        private const string OPTIME_FIELD = "OperationTime";
        private const string TRIGGERTYPE_FIELD = "TriggerType";

        #endregion


        /// <summary>
        /// The bytes are parsed by new VDBFile before the delegated constructor's try block runs,
        /// so a parse failure here is not wrapped in the ArgumentException below.
        /// </summary>
        public DeviceMetadata(byte[] fileContent)
            : this(new VDBFile(fileContent))
        {
        }

        public DeviceMetadata(
            VDBFile file)
        {
            this.vdbFile = file;

            try
            {
                // DataTableCollection returns null for an unknown table name, so a missing table
                // surfaces as a NullReferenceException on table.Rows and is caught below.
                DataTable table =
                    file.FileContent.Tables
                    [StringResources.GetText(1378)];

                foreach (DataRow row in table.Rows)
                {
                    // Indexing a column that does not exist throws ArgumentException; a DBNull
                    // cell turns into an empty string through ToString.
                    string name = row[
                        StringResources.GetText(1401)].ToString();

                    if (name == StringResources.GetText(1410))
                    {
                        // Every branch reads the same value column (resource 855); only the
                        // property it fills differs.
                        DriveName = row[
                            StringResources.GetText(855)].ToString();
                    }
                    else if (name == StringResources.GetText(1429))
                    {
                        Software = row[
                            StringResources.GetText(855)].ToString();
                    }
                    else if (name == StringResources.GetText(1446))
                    {
                        PowerType = row[
                            StringResources.GetText(855)].ToString();
                    }
                    else if (name == StringResources.GetText(1465))
                    {
                        RealTime = row[
                            StringResources.GetText(855)].ToString();
                    }
                    else if (name == StringResources.GetText(1482))
                    {
                        OperationTime = row[
                            StringResources.GetText(855)].ToString();
                    }
                    else if (name == StringResources.GetText(1509))
                    {
                        TriggerType = row[
                            StringResources.GetText(855)].ToString();
                    }
                }
            }
            catch (Exception e)
            {
                // Only the inner exception's message is kept, appended to resource text 1532; the
                // original exception type and stack trace are dropped.
                throw new ArgumentException(
                    StringResources.GetText(1532) + e.Message);
            }
        }

        #region DataLogger Metadata

        public string DriveName
        {
            get { return driveName; }
            set { driveName = value; }
        }
        private string driveName;

        public string Software
        {
            get { return software; }
            set { software = value; }
        }
        private string software;

        public string PowerType
        {
            get { return powerType; }
            set { powerType = value; }
        }
        private string powerType;

        public string RealTime
        {
            get { return realTime; }
            set { realTime = value; }
        }
        private string realTime;

        public string OperationTime
        {
            get { return operationTime; }
            set { operationTime = value; }
        }
        private string operationTime;

        public string TriggerType
        {
            get { return triggerType; }
            set { triggerType = value; }
        }
        private string triggerType;

        #endregion

        /// <summary>
        /// Returns this DataLogger VDBFile
        /// as a Byte array
        /// </summary>
        /// <returns></returns>
        public byte[] GetBinaryContent()
        {
            // Serialises the VDBFile given at construction, so edits made through the properties
            // are not included.
            return vdbFile.GetAsBinary();
        }

        /// <summary>
        /// Returns this DataLogger METADATA table
        /// </summary>
        /// <returns></returns>
        public DataTable GetMetadataTable()
        {
            // Uses the same table lookup as the constructor but without a try block, so it returns
            // null if the table is missing instead of throwing.
            return vdbFile.FileContent.Tables
                [StringResources.GetText(1378)];
        }
    }
}
