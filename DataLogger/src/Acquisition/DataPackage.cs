/*
 * Bundles a data logger's device metadata, signal settings, log data and GUI settings as one
 * project, loaded from and saved to an archive under four fixed entry names. Both loaders and both
 * save methods handle the four parts independently, and any part may be null. Loading skips any
 * part whose entry is missing or fails to parse, and saving and text export skip null parts. The
 * read-only properties at the end derive per-row channel values and a timestamp from the loaded
 * log data and metadata.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data;
using FileHandler;

namespace Acquisition
{
    public class DataPackage
    {
        #region Constants

        /// <summary>
        /// Filename of the metadata file
        /// </summary>
        private const string METADATA_FILENAME = "metadata.vdb";

        /// <summary>
        /// Filename of the settings file
        /// </summary>
        private const string SETTINGS_FILENAME = "settings.vdb";

        /// <summary>
        /// Filename of the logfile file
        /// </summary>
        private const string LOGFILE_FILENAME = "logdata.vbn";

        /// <summary>
        /// Filename of the GUI Settings file
        /// </summary>
        private const string GUISETTINGS_FILENAME = "GUIsettings.bin";

        #endregion

        #region Members

        // Private fields

        private VBNFile mLogData;
        /// <summary>
        /// Raw bytes stored and written back unchanged; nothing in this class interprets them.
        /// </summary>
        private byte[] gUISettings;

        /// <summary>
        /// Stays null when the metadata entry could not be read, and every consumer below checks
        /// for that.
        /// </summary>
        private DeviceMetadata mMetadata;
        private SignalDatabase mSettings;

        #endregion

        #region Public properties

        public byte[] GUISettings
        {
            get { return gUISettings; }
            set { gUISettings = value; }
        }

        /// <summary>
        /// Gets the MetaData
        /// </summary>
        public DeviceMetadata Metadata
        {
            get { return mMetadata; }
            private set { mMetadata = value; }
        }
       
        /// <summary>
        /// Gets the Settings
        /// </summary>
        public SignalDatabase Settings
        {
            get { return mSettings; }
            private set { mSettings = value; }
        }
        
        /// <summary>
        /// Returns the LogData as a byte array
        /// </summary>
        public byte[] LogDataBytes
        {
            // This getter has no null check, so it needs log data to be present, unlike the save
            // and export methods.
            get { return mLogData.GetAsBinary(); }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Stores the three objects as given; GUISettings stays null until the property is set.
        /// </summary>
        public DataPackage(VBNFile logData, SignalDatabase settings, DeviceMetadata metadata)
        {
            mLogData = logData;
            Settings = settings;
            Metadata = metadata;
        }

        public DataPackage(string projectFileName)
        {
            LoadZip(projectFileName);
        }

        public DataPackage(ArchiveFile projectZip)
        {
            LoadZip(projectZip);
        }
        #endregion
        #region Private non-destructive methods
        /// <summary>
        /// Each part is read in its own try block, so a missing or unparsable entry leaves only
        /// that field null and the other parts still load. Any exception is swallowed, including
        /// one thrown by a constructor on bad content.
        /// </summary>
        private void LoadZip(ArchiveFile projectZip)
        {                        
            try
            {
               Metadata = new DeviceMetadata(projectZip.GetEntry(METADATA_FILENAME).Content);
            }
            catch
            {
                // We are accepting that the Metadata file might be empty
            } 

            try
            {

                Settings = new SignalDatabase(projectZip.GetEntry(SETTINGS_FILENAME).Content);
            }
            catch
            {
                // We are accepting that the Settings file might be empty
            }

            try
            {
                // The first VBNFile argument is an integer read through AppConfig.GetInt and cast
                // to uint.
                mLogData = new VBNFile ( (uint)AppConfig.GetInt(1000) , projectZip.GetEntry(LOGFILE_FILENAME).Content );
            }
            catch
            {
                // We are accepting that the LogData file might be empty
            }

            try
            {
                GUISettings = projectZip.GetEntry(GUISETTINGS_FILENAME).Content;
            }
            catch
            {
                // We are accepting that the GUISettings file might be empty
            }
        }

        /// <summary>
        /// Same per-part tolerance as the archive overload, but each entry is extracted from the
        /// zip file on disk by name. One buffer is reused for all four reads.
        /// </summary>
        private void LoadZip( string projectFileName )
        {
            Zip zip = new Zip();

            byte[] fileContent = null;

            try
            {
                zip.GetFileFromZip(projectFileName, METADATA_FILENAME, out fileContent);

                Metadata = new DeviceMetadata(fileContent);

            }
            catch (Exception)
            {
                // We are accepting that the Metadata file might be empty
            }

            try
            {
                zip.GetFileFromZip(projectFileName, SETTINGS_FILENAME, out fileContent);

                Settings = new SignalDatabase( fileContent );

            }
            catch (Exception)
            {
                // We are accepting that the Settings file might be empty
            }

            try
            {
                zip.GetFileFromZip(projectFileName, LOGFILE_FILENAME, out fileContent);

                // Uses a different configuration key from the archive overload for the VBNFile's
                // first argument.
                mLogData = new VBNFile((uint)AppConfig.GetInt(1004), fileContent );

            }
            catch (Exception)
            {
                // We are accepting that the LogData file might be empty
            }

            try
            {
                zip.GetFileFromZip(projectFileName, GUISETTINGS_FILENAME, out fileContent);

                GUISettings = fileContent;
            }
            catch (Exception)
            {
                // We are accepting that the GUISettings file might be empty
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds one entry per non-null part, so a package loaded with a missing part produces an
        /// archive without that entry. The results of AddEntry are not checked.
        /// </summary>
        public void SaveToArchive(ref ArchiveFile projectZip)
        {
            if (Metadata != null)
            {
                bool ok = projectZip.AddEntry(METADATA_FILENAME, Metadata.GetBinaryContent());
                
            }

            if (Settings != null)
            {
                bool ok = projectZip.AddEntry(SETTINGS_FILENAME, Settings.ToBinary());
                
            }

            if (mLogData != null)
            {
                bool ok = projectZip.AddEntry(LOGFILE_FILENAME, mLogData.GetAsBinary());
               
            }

            if (GUISettings != null)
            {
                bool ok = projectZip.AddEntry(GUISETTINGS_FILENAME, GUISettings);
                
            }
        }

        /// <summary>
        /// Writes each non-null part to a fresh temporary folder, zips that folder into the target
        /// file, and then removes the folder. If zipping failed, the folder is deleted before the
        /// IOException is thrown.
        /// </summary>
        public void SaveToZip(string projectFileName)
        {
            Zip zip = new Zip();

            // Get the systems temporary folder 
            string workingFolder = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString());

            // Check if the workingfolder exists and clean it out if it does.
            if ( Directory.Exists( workingFolder ) )
            {
                // A folder named by a new GUID is unlikely to exist already. Whether Delete
                // recurses comes from configuration, and a non-recursive delete of a folder that
                // is not empty throws.
                Directory.Delete( workingFolder, AppConfig.GetInt(1008) != 0 );
            }

            // Create the workingfolder

            DirectoryInfo inf = Directory.CreateDirectory( workingFolder );

            // create the files in the directory
            if (Metadata != null)
            {
                FileIO.SaveBytes( Path.Combine(workingFolder, METADATA_FILENAME), Metadata.GetBinaryContent());
            }
            if (Settings != null)
            {
                FileIO.SaveBytes(Path.Combine(workingFolder, SETTINGS_FILENAME), Settings.ToBinary());
            }
            if (mLogData != null)
            {
                FileIO.SaveBytes(Path.Combine(workingFolder, LOGFILE_FILENAME), mLogData.GetAsBinary());
            }
            if (GUISettings != null)
            {
                FileIO.SaveBytes(Path.Combine(workingFolder, GUISETTINGS_FILENAME), GUISettings);
            }

            bool ok = zip.CreateZip(projectFileName, workingFolder);

            // This is the second configured recursion flag. After files were written, a zero value
            // makes this delete throw an IOException from Directory.Delete, which comes before the
            // archive result is checked.
            Directory.Delete(workingFolder, AppConfig.GetInt(1012) != 0);

            if (!ok)
            {
                throw new IOException("Could not create archive " + projectFileName);
            }

        }

        /// <summary>
        /// Export project info to file
        /// </summary>
        /// <param name="fileName"></param>
        public void ExportToText(string fileName)
        {
            // The output is built in memory in order: the metadata table, then each settings
            // table, then the log table. The log table has no table-name heading.
            StringBuilder TmpProjectEx = new StringBuilder();
            // first the metadata
            if (Metadata != null)
            {
                TmpProjectEx.Append(Metadata.GetMetadataTable().TableName + Environment.NewLine);
                TmpProjectEx.Append(DataTableToFile(Metadata.GetMetadataTable()));
            }

            // then the settingsdata
            if (Settings != null)
            {
                foreach (DataTable Table in Settings.BuildDataSet().Tables)
                {
                    TmpProjectEx.Append(Table.TableName + Environment.NewLine);
                    TmpProjectEx.Append(DataTableToFile(Table));
                }
            }

            // now the logdata
            if (mLogData != null)
            {
                TmpProjectEx.Append(DataTableToFile(mLogData.AsDataTable));
            }

            // The second StreamWriter argument is the append flag, taken from configuration, so
            // the export either extends an existing file or replaces it.
            TextWriter tmpTW = new StreamWriter(fileName, AppConfig.GetInt(1016) != 0, Encoding.UTF8);

            tmpTW.Write(TmpProjectEx.ToString());
            tmpTW.Flush();
            tmpTW.Close();
        }

        /// <summary>
        /// Produces a tab-separated block with a header row and a tab after every value, including
        /// the last one, and then a blank line. Columns A and B with one row holding 1 and 2 give
        /// "A\tB\t", then "1\t2\t", then an empty line.
        /// </summary>
        private string DataTableToFile(DataTable aDataTable)
        {
            StringBuilder TmpExport = new StringBuilder();

            // Store the columnnames
            foreach (DataColumn dcDataColumn in aDataTable.Columns)
            {
                TmpExport.Append(dcDataColumn.ColumnName.ToString() + "\t");
            }

            TmpExport.Append(Environment.NewLine);

            // Step through all rows

            foreach (DataRow drTmp in aDataTable.Rows)
            {
                // store all values from each column
                foreach (DataColumn dcDataColumn in aDataTable.Columns)
                {
                    // Values are written with ToString, so DBNull becomes an empty field and
                    // numbers follow the current culture's format.
                    TmpExport.Append(drTmp[dcDataColumn].ToString() + "\t");
                }

                TmpExport.Append(Environment.NewLine);
            }

            TmpExport.Append(Environment.NewLine);

            return TmpExport.ToString();
        }
        #endregion

        #region Public non-destructive methods

        /// <summary>
        /// Builds a new list on every access: one ChannelSet per row of the log table, holding the
        /// columns visited by a loop whose start and step come from configuration.
        /// </summary>
        public List<ChannelSet> ParsedRecords
        {
            get
            {
                List<ChannelSet> DrEvents = new List<ChannelSet>();

                if (mLogData != null)
                {
                    foreach (DataRow DrEvent in mLogData.AsDataTable.Rows)
                    {
                        ChannelSet Event = new ChannelSet();
                        Event.Records = new List<ChannelValue>();
                      

                        // The IEC type is looked up for every visited column, including column 0,
                        // although only channel values use it.
                        for (int Idx = AppConfig.GetInt(1020); Idx < mLogData.AsDataTable.Columns.Count; Idx += AppConfig.GetInt(1024))
                        {
                            // The first item is a timestamp
                            ushort aDataType = mLogData.Header.GetColumnIECType(mLogData.AsDataTable.Columns[Idx].ToString());
                            // Column 0 is read only when the configured start index is 0.
                            // Otherwise Offset keeps its default and every visited column becomes
                            // a channel value.
                            if (Idx == 0)
                            {
                                // The cell is converted through its string form, so empty or
                                // non-numeric text throws a FormatException from Convert, and
                                // parsing follows the current culture.
                                Event.Offset = System.Convert.ToDecimal(DrEvent[mLogData.AsDataTable.Columns[Idx]].ToString());
                            }
                            else
                            {
                                ChannelValue aEvent = new ChannelValue();
                                aEvent.Label = mLogData.AsDataTable.Columns[Idx].ToString();
                                aEvent.Value = System.Convert.ToDouble(DrEvent[mLogData.AsDataTable.Columns[Idx]].ToString());
                                // Length receives the IEC type code returned by the header, not a
                                // byte count computed here.
                                aEvent.Length = aDataType;
                                Event.Records.Add(aEvent);
                            }
                        }

                        DrEvents.Add(Event);
                    }
                }

                return DrEvents;
            }
        }

        /// <summary>
        /// Returns DateTime.MinValue when no metadata was loaded or RealTime does not parse,
        /// because TryParse sets its out value to MinValue on failure. Callers can test for
        /// MinValue rather than catching an exception.
        /// </summary>
        public DateTime MetadataTimestamp
        {
            get
            {
                DateTime aTime = DateTime.MinValue;
                if (mMetadata != null)
                {
                    bool isOk = DateTime.TryParse(mMetadata.RealTime, out aTime);
                }

                return aTime;
            }
        }

        #endregion
    }
}
