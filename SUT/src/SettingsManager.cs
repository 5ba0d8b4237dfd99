/*
 * Holds one Options instance and reads or writes it as XML with XmlSerializer. Load deserializes
 * into a local first and replaces the held reference only on success. A missing or unreadable file
 * therefore leaves the previous options in place (initially new Options(false)) and returns false
 * after reporting. Save serializes the options currently held, creating the parent directory if
 * needed. On any exception it returns false without reporting. Locks are taken on the current
 * Options object itself.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using SUT.Settings;

namespace App
{
	class SettingsManager
	{
        private Options _thisOption;
		/// <summary>
		/// Een nieuw SettingsManager object.
		/// </summary>
		public SettingsManager()
		{

            _thisOption = new Options(false);
		}


        /// <summary>
        /// Returns true bij success en false bij fail
        /// </summary>
        public bool Load(string path)
        {
            Options tempOptions;

            XmlSerializer serializer;
            TextReader reader;
      
            try
            {
                // A missing file is reported at Low level and returns before any serializer is
                // built.
                if (!File.Exists(path))
                {
                    Dialogs.Report(new ErrorInfo(Text.Translate("Kon instellingen bestand niet vinden."), ErrorInfo.Level.Low));
                    return false;
                }
                serializer = new XmlSerializer(typeof(SUT.Settings.Options));
                reader = new StreamReader(path);

                tempOptions = (SUT.Settings.Options)serializer.Deserialize(reader);

                reader.Close();
		    }
		    catch(Exception e)
		    {
				Dialogs.ReportError(new ErrorInfo(Text.Translate("Kon instellingen bestand niet block laden, back-up wordt geladen. ") + Text.Plain(e.Message), ErrorInfo.Level.Medium));

				return false;
		    }

            // Locks the instance being replaced; once the assignment is done, later callers lock
            // the new instance.
            lock (_thisOption)
            {
                _thisOption = tempOptions;
            }
		
			return true;
        }

        public bool Save(string path)
        {
            string dirPath;
            XmlSerializer serializer;
            TextWriter writer;
            
            lock (_thisOption)
            {
                try
                {
                    // Keeps everything before the last backslash, so C:\cfg\app.xml gives C:\cfg.
                    // With no backslash, LastIndexOf returns -1, Substring throws, and Save
                    // returns false.
                    dirPath = path.Substring(0, path.LastIndexOf('\\'));

                    if (!Directory.Exists(dirPath))
                    {
                        // CreateDirectory also creates any missing intermediate directories.
                        DirectoryInfo di = Directory.CreateDirectory(dirPath);
                    }

                    serializer = new XmlSerializer(typeof(SUT.Settings.Options));
                    writer = new StreamWriter(path);
                    serializer.Serialize(writer, _thisOption);
                    writer.Close();
                }

                catch (Exception messageString)
                {
                    // The message is only kept in a local; the failure shows up solely as the
                    // false return.
                    string tempMessage = messageString.Message;
                    return false;
                }
            }
            return true;
        }
		public Options Options
		{
			get 
			{
                // Returns the held reference itself, so callers can change the options after the
                // lock is released.
                lock (_thisOption)
                {
                    return _thisOption;
                }
			}
			
		}
	}
}
