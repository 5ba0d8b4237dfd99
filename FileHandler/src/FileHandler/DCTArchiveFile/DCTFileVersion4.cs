/*
 * Adds the PowerComponentInfo.xml entry to the version 3 layout and exposes it both as raw bytes
 * and as a typed PowerComponentsDto. The typed property keeps a cached object: its getter
 * deserializes the entry's bytes with XmlSerializer on first use, and its setter serializes the
 * new object back into the entry. Errors in either direction are logged and not thrown.
 */
using System;
using FileHandler.DCTArchiveFile.DTO;
using System.Xml.Serialization;
using System.IO;

namespace FileHandler.DCTArchiveFile
{
    /// <summary>
    /// Implementation of DCT-File, File Format Version 4.
    /// </summary>
    public class DCTFileVersion4 : DCTFileVersion3
    {
        #region Constants
        /// <summary>
        /// The power component info
        /// </summary>
        private const string PowerComponentInfoFileName = "PowerComponentInfo.xml";
        #endregion
        /// <summary>
        /// Creating from a logger alone stamps the new archive with version 4.
        /// </summary>
        internal DCTFileVersion4(VFC.CommInterfaces.ILog logger) :
            this(new VersionInfo(){Version = 4 }, logger)
        {
        }
        internal DCTFileVersion4(VersionInfo versionInfo, VFC.CommInterfaces.ILog logger)
            : base(versionInfo, logger)
        {
        }
        /// <summary>
        /// Wraps an existing archive, so the version comes from its contents.
        /// </summary>
        internal DCTFileVersion4(VFC.CommInterfaces.IArchive input, VFC.CommInterfaces.ILog logger)
            : base(input, logger)
        {
        }

        #region Private Variables
        /// <summary>
        /// Cache for PowerComponentInfo; once filled, the getter no longer reads the entry, so
        /// bytes written through PowerComponentInfoBytes afterwards are not reflected.
        /// </summary>
        private PowerComponentsDto _PowerComponentsDto;
        #endregion

        #region Public File Properties

        /// <summary>
        /// Gets or Sets the device/power component information
        /// </summary>
        public PowerComponentsDto PowerComponentInfo
        {
            get
            {
                if(_PowerComponentsDto != null)
                {
                    return _PowerComponentsDto;
                }
                else if(PowerComponentInfoBytes != null)
                {
                    try
                    {
                        System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(PowerComponentsDto));
                        TextReader tr = new StreamReader(new MemoryStream(PowerComponentInfoBytes));
                        // If deserialization throws, the cache stays null and the next get tries
                        // to parse again.
                        _PowerComponentsDto = (PowerComponentsDto)x.Deserialize(tr);
                        tr.Close();
                    }
                    catch (Exception ex)
                    {
                        _logger.ErrorWithFormat("Getting PowerComponentInfo was not possible: {0}", ex.Message); 
                    }
                }
                // Null when the entry is absent or could not be parsed.
                return _PowerComponentsDto;
            }
            set
            {
                // Assigning null clears only the cache and leaves the archive entry as it was, so
                // a following get parses the old bytes again.
                _PowerComponentsDto = value;
                if(_PowerComponentsDto != null)
                {
                    try
                    {
                        System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(PowerComponentsDto));
                        MemoryStream msPowerComponentInfoBytes = new MemoryStream();
                        TextWriter tr = new StreamWriter(msPowerComponentInfoBytes);
                        x.Serialize(tr, _PowerComponentsDto);
                        PowerComponentInfoBytes = msPowerComponentInfoBytes.ToArray();
                        tr.Close();
                    }
                    catch (Exception ex)
                    {
                        _logger.ErrorWithFormat("Setting PowerComponentInfo was not possible: {0}", ex.Message); 
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets power component file, which represents the device
        /// </summary>
        protected byte[] PowerComponentInfoBytes
        {
            // Goes straight to the archive entry, bypassing the cached object.
            get { return GetFileContent(PowerComponentInfoFileName); }
            set { var result = SetFileContent(PowerComponentInfoFileName, value); }
        }

        #endregion
    }
}
