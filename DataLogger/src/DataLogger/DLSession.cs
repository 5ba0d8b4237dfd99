using System;
using System.Text;
using System.Data;
using System.IO;
using System.Collections.Generic;
using FileHandler;

namespace DataLogger
{
    /// <summary>
    /// This class is used for saving a complete data logger session.
    /// A session can be saved and opened with the methods SaveToFile and
    /// the constructor DLSession(string pathToSessionFile).
    /// A session can also be retrieved from a data logger wrapper object with
    /// the method Log_GetDataLoggerSession.
    /// A session consists of the logged data, the settings who was used to create the log data
    /// and the metadata.
    /// </summary>
    public class DLSession
    {
        /// <summary>
        /// These entry names must stay the same for saving and loading, or older session files will
        /// not open.
        /// </summary>
        const string m_metadatafileName = "metadata.vdb";
        const string m_settingsfileName = "settings.vdb";
        const string m_logfileName = "logdata.vbn";
        const string m_GUIsettingsFile = "GUIsettings.bin";

        /// <summary>
        /// Settings for GUI
        /// </summary>
        public byte[] GUISettings { get; set; }
        /// <summary>
        /// Meta datafile.
        /// </summary>
        public DLMetadata Metadata { get; private set; }
        /// <summary>
        /// Setttings file used in the datalogger when creating the logged data.
        /// </summary>
        public DLSettings Settings { get; private set; }

        /// <summary>
        /// Vbn file containing the logged data.
        /// </summary>
        FileHandler.VBNFile LoggedData;

        /// <summary>
        /// Returns the logged data as a byte-array
        /// </summary>
        public byte[] LoggedDataFile
        {
            get
            {
                // Throws a NullReferenceException when the log data could not be loaded.
                return LoggedData.GetAsBinary();
            }
        }

        public DLSession(FileHandler.VBNFile loggedData, DLSettings settings, DLMetadata metadata)
        {
            this.LoggedData = loggedData;
            this.Settings = settings;
            this.Metadata = metadata;
        }

        /// <summary>
        /// Creates a data logger session from the given file.
        /// </summary>
        /// <param name="pathToSessionFile"></param>
        public DLSession(string pathToSessionFile)
        {
            // Each part is read on its own, and a missing or broken entry only leaves that
            // property null, so a session may be partly loaded.
            FileHandler.Zip zipClass = new Zip();
            byte[] outMetaDataFileBin = null;
            //Retrieve metadatafile
            try
            {
                zipClass.GetFileFromZip(pathToSessionFile, m_metadatafileName, out outMetaDataFileBin);
                this.Metadata = new DLMetadata(outMetaDataFileBin);
            }
            catch (Exception)
            {
            }
            byte[] outSettingsFileBin = null;
            //Retrieve settingsfile
            try
            {
                zipClass.GetFileFromZip(pathToSessionFile, m_settingsfileName, out outSettingsFileBin);
                this.Settings = new DLSettings(outSettingsFileBin);
            }
            catch (Exception)
            {
            }
            byte[] outLogFileBin = null;
            //Retrieve logfile
            try
            {
                zipClass.GetFileFromZip(pathToSessionFile, m_logfileName, out outLogFileBin);
                this.LoggedData = new VBNFile(0, outLogFileBin);
            }
            catch (Exception)
            {
            }

            byte[] GUISettingsFile = null;
            //Retrieve GUI settings file
            try
            {
                zipClass.GetFileFromZip(pathToSessionFile, m_GUIsettingsFile, out GUISettingsFile);
                this.GUISettings = GUISettingsFile;
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Saves the current session to the given filename in a zipped packet.
        /// </summary>
        /// <param name="fileName"></param>
        public void SaveToFile(string fileName)
        {
            FileHandler.Zip zipClass = new Zip();
            // A new GUID folder in the temp path keeps parallel saves apart; the zip is built from
            // that whole folder.
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());
            if (System.IO.Directory.Exists(path))
            {
                System.IO.Directory.Delete(path, true);
            }
            System.IO.Directory.CreateDirectory(path);

            if (this.Metadata != null)
            {
                FileHandler.FileReadWrite.SaveFile(System.IO.Path.Combine(path, m_metadatafileName), this.Metadata.GetAsBinary());
            }
            if (this.Settings != null)
            {
                FileHandler.FileReadWrite.SaveFile(System.IO.Path.Combine(path, m_settingsfileName), this.Settings.GetAsBinary());
            }
            if (this.LoggedData != null)
            {
                FileHandler.FileReadWrite.SaveFile(System.IO.Path.Combine(path, m_logfileName), this.LoggedData.GetAsBinary());
            }
            if (this.GUISettings != null)
            {
                FileHandler.FileReadWrite.SaveFile(System.IO.Path.Combine(path, m_GUIsettingsFile), this.GUISettings);
            }

            // If zipping fails, the temp folder is not deleted.
            zipClass.CreateZip(fileName, path);
            System.IO.Directory.Delete(path, true);
        }

        /// <summary>
        /// Saves the data which is currently in the session object to a csv file.
        /// </summary>
        /// <param name="filename"></param>
        public void SaveToCSVFile(string filename)
        {
            // Sections are separated by a blank line, and each one except the log data starts with
            // its table name.
            StringBuilder csvFile = new StringBuilder();
            if (this.Metadata != null)
            {
                //Add metadata as a csv file.
                csvFile.Append(this.Metadata.GetAsDataTable().TableName + Environment.NewLine);
                csvFile.Append(this.GetTableAsCSV(this.Metadata.GetAsDataTable()));
            }

            if (this.Settings != null)
            {
                //Add the different types of settings as a csv file.
                foreach (DataTable t in this.Settings.GetAsDataSet().Tables)
                {
                    csvFile.Append(t.TableName + Environment.NewLine);
                    csvFile.Append(this.GetTableAsCSV(t));
                }
            }

            if (this.LoggedData != null)
            {
                //Add the logdata as a csv file.
                csvFile.Append(this.GetTableAsCSV(this.LoggedData.AsDataTable));
            }

            //Time to save the stuff we created to the filename given.
            System.IO.TextWriter csvFileWriter = new System.IO.StreamWriter(filename, false, Encoding.UTF8);
            csvFileWriter.Write(csvFile.ToString());
            csvFileWriter.Flush();
            csvFileWriter.Close();
        }
        /// <summary>
        /// Converts a datatable to csv.
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        private string GetTableAsCSV(DataTable table)
        {
            StringBuilder temp = new StringBuilder();
            foreach (DataColumn col in table.Columns)
            {
                // Fields are joined with semicolons and each line ends with one; values are not
                // quoted, so a semicolon inside a value breaks the columns.
                temp.Append(col.ColumnName.ToString() + ";");
            }
            temp.Append(Environment.NewLine);
            foreach (DataRow row in table.Rows)
            {
                foreach (DataColumn col in table.Columns)
                {
                    temp.Append(row[col].ToString() + ";");
                }
                temp.Append(Environment.NewLine);
            }
            temp.Append(Environment.NewLine);
            return temp.ToString();
        }

        /// <summary>
        /// Returns a generic list of TimeAndValues (all the signal recordings) from the 
        /// log data in the session.
        /// </summary>
        public List<TimeAndValues> ValueList
        {
            get
            {
                List<TimeAndValues> values = new List<TimeAndValues>();
                if (this.LoggedData != null)
                {
                    foreach (DataRow row in this.LoggedData.AsDataTable.Rows)
                    {
                        TimeAndValues tempValue = new TimeAndValues();
                        tempValue.Values = new List<StatusSignalValue>();
                        // Column 0 is the time stamp; every other column becomes a named value
                        // with its IEC type from the header.
                        for (int i = 0; i < this.LoggedData.AsDataTable.Columns.Count; i++)
                        {
                            ushort IECType = this.LoggedData.Header.GetColumnIECType(this.LoggedData.AsDataTable.Columns[i].ToString());
                            if (i == 0)
                            {
                                // Values are parsed as text using the current culture, so a
                                // decimal separator that does not match makes it throw.
                                tempValue.Time = Convert.ToDecimal(row[this.LoggedData.AsDataTable.Columns[i]].ToString());
                            }
                            else
                            {
                                StatusSignalValue temp = new StatusSignalValue();
                                temp.Name = this.LoggedData.AsDataTable.Columns[i].ToString();
                                temp.ActualValue = Convert.ToDouble(row[this.LoggedData.AsDataTable.Columns[i]].ToString());
                                temp.IECType = IECType;
                                tempValue.Values.Add(temp);
                            }
                        }
                        values.Add(tempValue);
                    }
                }
                return values;
            }
        }

        public DateTime TriggerMoment
        {
            get
            {
                // Stays DateTime.MinValue when there is no metadata or RealTime cannot be parsed.
                DateTime triggerMoment = DateTime.MinValue;
                if (this.Metadata != null)
                {
                    DateTime.TryParse(this.Metadata.RealTime, out triggerMoment);
                }
                return triggerMoment;
            }
        }
    }
}
