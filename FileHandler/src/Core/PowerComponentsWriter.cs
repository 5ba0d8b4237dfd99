/*
 * Exposes power-component data both as a PowerComponentsDto object and as raw XML bytes kept in
 * one stored entry. Reading the object deserializes the stored XML on first use and caches the
 * result in a field. Setting the object updates the cache at once and then serializes it back into
 * the entry. Deserialization and serialization errors are written to the inherited Log and are not
 * thrown to the caller.
 */
using System.IO;
using System.Xml.Serialization;
using FileHandler.DCTArchiveFile.DTO;
using ICSharpCode.SharpZipLib.Zip;

namespace Core
{
    public class PowerComponentsWriter : FaultBackupWriter
    {

        private const string PowerComponentInfoFile = "PowerComponentInfo.xml";
        /// <summary>
        /// Cache shared by getter and setter; null means nothing is loaded yet.
        /// </summary>
        private PowerComponentsDto powerComponents;

        internal PowerComponentsWriter
        (VersionInfo versionInfo, 
                EntryOwner log)
            : base(versionInfo, log)
        { }
        internal PowerComponentsWriter
        (StoreBase store, 
                EntryOwner log)
            : base(store, log)
        { } 
        public PowerComponentsDto PowerComponents
        {
            get
            {
                // After the first successful load, later reads return the cached object and do not
                // read the stored XML again.
                if (powerComponents != null)
                {
                    return powerComponents;
                }
                
                // The PowerComponentsXml getter runs GetBytes each time it is read, so this check
                // and the deserialization below each fetch the entry.
                if (PowerComponentsXml != null)
                {
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(PowerComponentsDto));
                        TextReader reader = new StreamReader(new MemoryStream(PowerComponentsXml));
                        powerComponents = (PowerComponentsDto)serializer.Deserialize(reader);
                        reader.Close();
                    }
                    catch (System.Exception ex)
                    {
                        // The length of the argument array and the slot for the message come from
                        // Constants at byte offsets 52 and 56.
                        object[] args = new object[Constants.GetInt32(52)];
                        args[Constants.GetInt32(56)] = ex.Message;
                        // After a failed parse the cache stays null, so the next read tries to
                        // parse again.
                        Log.Error(Messages.GetString(839), args);
                    }
                }
                return powerComponents; 
            }
            set
            {
                // The cache is set before serializing, so the getter returns the new object even
                // if storing its XML fails.
                powerComponents = value;
                
                // Assigning null clears the cache but leaves the stored XML entry as it was, so
                // the next read loads it again.
                if (powerComponents != null)
                {
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(PowerComponentsDto));
                        MemoryStream memoryStream = new MemoryStream();
                        TextWriter writer = new StreamWriter(memoryStream);
                        serializer.Serialize(writer, powerComponents);
                        PowerComponentsXml = memoryStream.ToArray();
                        writer.Close();
                    }
                    catch (System.Exception ex)
                    {
                        object[] args = new object[Constants.GetInt32(60)];
                        args[Constants.GetInt32(64)] = ex.Message;
                        Log.Error(Messages.GetString(928), args);
                    }
                }
            }
        }
        /// <summary>
        /// Raw XML bytes under the Messages 1017 name; the PowerComponents property reads and
        /// writes through this property.
        /// </summary>
        protected byte[] PowerComponentsXml
        {
            get { return GetBytes(Messages.GetString(1017)); }
            set
            {
                bool stored = StoreBytes(Messages.GetString(1017), value);
            }
        }
    }
}
