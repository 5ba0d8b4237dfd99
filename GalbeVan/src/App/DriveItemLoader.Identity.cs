/*
 * Reads identification and parameter data from a connected drive and fills settings objects from
 * it, with helpers that write command and debug log entries under the drive's name. ReadIdentity
 * picks one of three paths by connection type. One path fills a LocalizedStringsView from the
 * identification structure and a meter session header. Another fills LocalizedStrings from item
 * reads, the identification structure, a module list record and a loaded file's table. The last
 * fills RestoreSettings through staged, profiler-timed reads, most wrapped so that a failed step
 * leaves its fields unset instead of aborting the whole read.
 */
namespace App
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.Threading;
    using FileHandler;

    public partial class DriveItemLoader
    {
        /// <summary>
        /// Builds one log line from a fixed prefix, a direction text, a command text for codes 0 to
        /// 6 and an optional byte dump, then writes it at a level read from resources.
        /// </summary>
        private void LogCommand( LogEventArgs command )
        {
            string message = StringResources.ReadString( 7408 );
            // Only one direction value gets the first text; every other value, including
            // unexpected ones, gets the second.
            if ( command.Direction == ResourceReader.ReadInt32( 6197 ) )
            {
                message += StringResources.ReadString( 7429 );
            }
            else
            {
                message += StringResources.ReadString( 7460 );
            }

            // A command code outside 0 to 6 matches no case, so the message carries no command
            // text.
            switch ( command.Command )
            {
                case 5:
                    message += StringResources.ReadString( 7483 );
                    break;
                case 6:
                    message += StringResources.ReadString( 7496 );
                    break;
                case 3:
                    message += StringResources.ReadString( 7511 );
                    break;
                case 4:
                    message += StringResources.ReadString( 7526 );
                    break;
                case 1:
                    message += StringResources.ReadString( 7543 );
                    break;
                case 2:
                    message += StringResources.ReadString( 7552 );
                    break;
                case 0:
                    message += StringResources.ReadString( 7561 );
                    break;
            }

            // Null data skips the dump entirely; an empty array still appends a length of 0 but no
            // bytes.
            if ( command.Data != null )
            {
                message = message + StringResources.ReadString( 7578 ) + command.Data.Length + StringResources.ReadString( 7583 );
                // Each byte is appended with a separator and formatted using a format string read
                // from resources, so the message grows by one entry per byte.
                foreach ( byte b in command.Data )
                {
                    message = message + StringResources.ReadString( 6729 ) + b.ToString( StringResources.ReadString( 7590 ) );
                }
            }

            this.WriteLog( new LogEntry(
                message,
                this.drive.DriveName,
                (LogEntry.LogLevel)ResourceReader.ReadInt32( 6229 ) ) );
        }

        /// <summary>
        /// The item is built from this loader's drive and the three ids only.
        /// </summary>
        private GalbeVan.Item CreateItem( GalbeVan.ItemGroup group, int menuId, int groupId, int itemId )
        {
            GalbeVan.Item item = new GalbeVan.Item( this.drive, menuId, groupId, itemId );
            return item;
        }

        /// <summary>
        /// HMIDebug is read through the class, so one switch covers every loader instance.
        /// </summary>
        private void LogDebug( string Message )
        {
            // Only output the debug message if the HMI debug are enabled
            if ( DriveItemLoader.HMIDebug == true )
            {
                // The message gets a fixed prefix from resources and is logged under the drive's
                // name.
                this.WriteLog( new LogEntry(
                    StringResources.ReadString( 7595 ) + Message,
                    this.drive.DriveName,
                    (LogEntry.LogLevel)ResourceReader.ReadInt32( 6233 ) ) );
            }
        }

        /// <summary>
        /// For each entry, reads memory at the entry's MTR code, converts the raw bytes to standard
        /// order with ToStandard, then turns them into text with the type converter and stores it
        /// on the entry.
        /// </summary>
        public void ReadParameters( List<DriveEntry> ParameterList )
        {
            foreach ( DriveEntry p in ParameterList )
            {
                // These start fresh for each entry so a previous entry's bytes or text can't carry
                // over.
                byte[] data = null;
                string value = string.Empty;
                CommSession X = new CommSession();
                // The type is passed by reference, so ReadMemory can replace this preset value,
                // and the converter then uses whatever type the read reported.
                byte dataType = (byte)ResourceReader.ReadInt32( 6237 );
                if ( ( (DataSource)this.protocol ).ReadMemory( (byte)ResourceReader.ReadInt32( 6241 ), (ushort)p.MTR.Code, (ushort)ResourceReader.ReadInt32( 6245 ), ref dataType, ref data ) )
                {
                    // A successful read that returns no data leaves the entry untouched: neither
                    // Value nor FailedToRead is changed.
                    if ( data != null )
                    {
                        data = X.ToStandard( data );
                        bool res = this.typeConverter.AsString( data, dataType, ref value );

                        // Value gets whatever AsString left in value, which is the empty string it
                        // started as unless the converter wrote to it.
                        p.Value = value;
                        p.FailedToRead = ResourceReader.ReadInt32( 6249 ) != 0;
                    }
                }
                else
                {
                    // A failed read marks the entry but keeps its previous Value.
                    p.FailedToRead = ResourceReader.ReadInt32( 6253 ) != 0;
                }
            }
        }

        /// <summary>
        /// Compares ConnectionType with one configured value for the first path and with a second
        /// for the other two. IDStruct is used only in the middle path. Each path returns a
        /// different SettingsBase subtype.
        /// </summary>
        public SettingsBase ReadIdentity( int ConnectionType, DeviceScan.IdentificationStructure IDStruct )
        {
            if ( ConnectionType == ResourceReader.ReadInt32( 6257 ) )
            {
                LocalizedStringsView v = new LocalizedStringsView();
                DeviceScan.IdentificationChecker identification = new DeviceScan.IdentificationChecker( this.communicationObject, this.drive.CommunicationTimeout );
                DeviceScan.IdentificationStructure identifyInformation = new DeviceScan.IdentificationStructure();
                // If identification fails, Title and Subtitle keep their defaults.
                if ( identification.GetIdentificationStructure( (byte)ResourceReader.ReadInt32( 6261 ), out identifyInformation ) )
                {
                    v.Title = identifyInformation.VS_id.ToString();
                    v.Subtitle = identifyInformation.VS_rev.ToString();
                }

                // A null header leaves all five header-based fields unset.
                ParameterHeader sysIDStructure = this.CreateMeterSession();
                if ( sysIDStructure != null )
                {
                    v.Heading = sysIDStructure.SystemID.ToString();
                    v.Footer = sysIDStructure.SystemVersion.ToString();
                    v.DisplayName = sysIDStructure.AppID.ToString();
                    v.Caption = sysIDStructure.AppVersion.ToString();
                    v.Badge = sysIDStructure.ControlType.ToString();
                }

                return v;
            }
            else if ( ConnectionType != ResourceReader.ReadInt32( 6265 ) )
            {
                LocalizedStrings v = new LocalizedStrings();
                // One variable is reused for every read; each field is assigned only when its
                // TryReadItemValue call returns true.
                object itemValue = null;
                if ( this.TryReadItemValue( (ushort)ResourceReader.ReadInt32( 6269 ), ref itemValue ) )
                {
                    v.Heading = itemValue.ToString();
                }

                if ( this.TryReadItemValue( (ushort)ResourceReader.ReadInt32( 6273 ), ref itemValue ) )
                {
                    v.Footer = itemValue.ToString();
                }

                if ( this.TryReadItemValue( (ushort)ResourceReader.ReadInt32( 6277 ), ref itemValue ) )
                {
                    v.Tooltip = itemValue.ToString();
                }

                if ( this.TryReadItemValue( (ushort)ResourceReader.ReadInt32( 6281 ), ref itemValue ) )
                {
                    v.Message = itemValue.ToString();
                }

                if ( this.TryReadItemValue( (ushort)ResourceReader.ReadInt32( 6285 ), ref itemValue ) )
                {
                    v.DisplayName = itemValue.ToString();
                }

                if ( this.TryReadItemValue( (ushort)ResourceReader.ReadInt32( 6289 ), ref itemValue ) )
                {
                    v.Caption = itemValue.ToString();
                }

                DeviceScan.IdentificationChecker identification = new DeviceScan.IdentificationChecker( this.communicationObject, this.drive.CommunicationTimeout );
                DeviceScan.IdentificationStructure identifyInformation = new DeviceScan.IdentificationStructure();
                if ( identification.GetIdentificationStructure( (byte)ResourceReader.ReadInt32( 6293 ), out identifyInformation ) )
                {
                    v.Title = identifyInformation.VS_id.ToString();
                    v.Subtitle = identifyInformation.VS_rev.ToString();
                }

                string ModuleSetAsString = string.Empty;
                // Summary is set only when the decoded string read succeeds.
                if ( this.TryReadDecodedStringByIndex( ref ModuleSetAsString ) )
                {
                    v.Summary = ModuleSetAsString;
                }

                // targetToken always has a value, while productCode stays null and dtType keeps
                // its preset unless the module list read below succeeds.
                UInt32? targetToken = (uint)ResourceReader.ReadInt32( 6297 );
                UInt32? productCode = null;
                UInt16 dtType = (ushort)ResourceReader.ReadInt32( 6301 );
                // Any exception here, for example from the lookup or from indexing a record set
                // with too few records, is swallowed; GetMicroCommunication is then still called
                // with a null product code and the preset type.
                try
                {
                    // The module list address comes from IDStruct's code, rendered as a string,
                    // and its device type; a null address skips the archive read.
                    UInt32? moduleAddress = GalbeVan.TargetInfo.GetModuleListRamAddress( identification.GetAsString( IDStruct.WelvoviaCode ), IDStruct.DeviceType );
                    if ( moduleAddress.HasValue )
                    {
                        // The same lookup is repeated and its value used to fetch the archive;
                        // fixed record indices supply the key and key type.
                        RecordSet t = this.GetArchiveFile( GalbeVan.TargetInfo.GetModuleListRamAddress( identification.GetAsString( IDStruct.WelvoviaCode ), IDStruct.DeviceType ).Value );
                        productCode = t.Records[ResourceReader.ReadInt32( 6305 )].Key;
                        dtType = t.Records[ResourceReader.ReadInt32( 6309 )].KeyType;
                    }
                }
                catch
                {
                }

                // This call runs on every pass through this path, whether or not the module list
                // was read.
                TableArchive fileSet = this.GetMicroCommunication( targetToken, productCode, dtType, (FileHandler.MicroModuleType)ResourceReader.ReadInt32( 6313 ) );

                try
                {
                    // IsPackaged is set before loading and set again in the finally block, so the
                    // flag is rewritten even when loading or parsing throws.
                    fileSet.IsPackaged = ResourceReader.ReadInt32( 6317 ) != 0;
                    VBNFile v2 = fileSet.LoadFile( (byte)ResourceReader.ReadInt32( 6321 ), ResourceReader.ReadInt32( 6325 ) != 0, Guid.NewGuid() );
                    // MicroAppId holds the file's binary form; Prompt and Hint come from its table
                    // rows.
                    v.MicroAppId = v2.GetAsBinary();
                    DataTable t3 = v2.AsDataTable;

                    // Rows are matched on an id column; if several rows share a matching id, the
                    // last one wins.
                    foreach ( DataRow r in t3.Rows )
                    {
                        string id = r[StringResources.ReadString( 4913 )].ToString();
                        if ( id == StringResources.ReadString( 5186 ) )
                        {
                            v.Prompt = r[StringResources.ReadString( 7653 )].ToString();
                        }
                        else if ( id == StringResources.ReadString( 7648 ) )
                        {
                            v.Hint = r[StringResources.ReadString( 7653 )].ToString();
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    fileSet.IsPackaged = ResourceReader.ReadInt32( 6329 ) != 0;
                }
                return v;
            }
            else
            {
                // Each stage below is timed separately: a wall timer starts, and it stops with a
                // stage label.
                Stopwatch s = Profiler.StartWallTimer();
                RestoreSettings v = new RestoreSettings();
                List<DriveVariable> r2 = new List<DriveVariable>();
                List<string> values = null;
                // Six variables are read in one call; configured indices then pick six of the
                // returned strings.
                r2.Add( new MotorRecord( ResourceReader.ReadInt32( 6333 ) ) );
                r2.Add( new MotorRecord( ResourceReader.ReadInt32( 6337 ) ) );
                r2.Add( new MotorRecord( ResourceReader.ReadInt32( 6341 ) ) );
                r2.Add( new DriveVariable( ResourceReader.ReadInt32( 6345 ), ResourceReader.ReadInt32( 6349 ), ResourceReader.ReadInt32( 6353 ) ) );
                r2.Add( new DriveVariable( ResourceReader.ReadInt32( 6357 ), ResourceReader.ReadInt32( 6361 ), ResourceReader.ReadInt32( 6365 ) ) );
                r2.Add( new DriveVariable( ResourceReader.ReadInt32( 6369 ), ResourceReader.ReadInt32( 6373 ), ResourceReader.ReadInt32( 6377 ) ) );
                // If this read fails, StringSetting10 stays unset and the blob name below is built
                // with it empty, since string.Concat treats null as empty.
                if ( this.TryReadStrings( r2, ref values ) )
                {
                    v.StringSetting01 = values[ResourceReader.ReadInt32( 6381 )];
                    v.StringSetting02 = values[ResourceReader.ReadInt32( 6385 )];
                    v.StringSetting03 = values[ResourceReader.ReadInt32( 6389 )];
                    v.StringSetting04 = values[ResourceReader.ReadInt32( 6393 )];
                    v.StringSetting10 = values[ResourceReader.ReadInt32( 6397 )];
                    v.StringSetting11 = values[ResourceReader.ReadInt32( 6401 )];
                }

                Profiler.StopWallTimer( s, StringResources.ReadString( 7656 ) );

                s = Profiler.StartWallTimer();
                // The list is cleared and reused for a single variable, and values is overwritten
                // by the second call.
                r2.Clear();
                r2.Add( new DriveVariable( ResourceReader.ReadInt32( 6405 ), ResourceReader.ReadInt32( 6409 ), ResourceReader.ReadInt32( 6413 ) ) );
                if ( this.TryReadStrings( r2, ref values ) )
                {
                    v.StringSetting06 = values[ResourceReader.ReadInt32( 6417 )];
                }

                Profiler.StopWallTimer( s, StringResources.ReadString( 7695 ) );

                s = Profiler.StartWallTimer();
                // This lookup is outside any try block, so an exception here propagates out of
                // ReadIdentity.
                v.ParRestoreOn = this.drive.DriveCommunication.FindItemByNameAndIndex( StringResources.ReadString( 7704 ), ResourceReader.ReadInt32( 6421 ) );
                Profiler.StopWallTimer( s, StringResources.ReadString( 7729 ) );

                s = Profiler.StartWallTimer();
                // A failure in reading the blob, parsing it or reaching the table or columns is
                // swallowed; any fields set before the failure stay set.
                try
                {
                    // The blob name is StringSetting10 placed between two fixed strings.
                    byte[] vDBAsBytes = this.ReadBlob( string.Concat( StringResources.ReadString( 7752 ), v.StringSetting10, StringResources.ReadString( 7801 ) ) );
                    // DefineVDB is assigned before parsing, so it keeps the raw bytes even if
                    // VDBFile construction throws.
                    v.DefineVDB = vDBAsBytes;
                    VDBFile myVDB = new VDBFile( vDBAsBytes );
                    foreach ( DataRow r3 in myVDB.FileContent.Tables[ResourceReader.ReadInt32( 6425 )].Rows )
                    {
                        // Keys are upper-cased before comparison, and every match reads the same
                        // value column; a later row with the same key overwrites an earlier one.
                        string key = r3[StringResources.ReadString( 7824 )].ToString().ToUpper();
                        if ( key == StringResources.ReadString( 7837 ) )
                        {
                            v.StringSetting08 = r3[StringResources.ReadString( 2416 )].ToString();
                        }
                        else if ( key == StringResources.ReadString( 7872 ) )
                        {
                            v.StringSetting09 = r3[StringResources.ReadString( 2416 )].ToString();
                        }
                        else if ( key == StringResources.ReadString( 7907 ) )
                        {
                            v.DisplayName = r3[StringResources.ReadString( 2416 )].ToString();
                        }
                        else if ( key == StringResources.ReadString( 7918 ) )
                        {
                            v.StringSetting05 = r3[StringResources.ReadString( 2416 )].ToString();
                        }
                        else if ( key == StringResources.ReadString( 7931 ) )
                        {
                            v.StringSetting07 = r3[StringResources.ReadString( 2416 )].ToString();
                        }
                    }
                }
                catch
                {
                }
                Profiler.StopWallTimer( s, StringResources.ReadString( 7970 ) );

                s = Profiler.StartWallTimer();
                try
                {
                    // The attempt count comes from resources; any exception from the retry loop is
                    // ignored.
                    this.ReadProfileName( v, ResourceReader.ReadInt32( 6429 ) );
                }
                catch
                {
                }

                Profiler.StopWallTimer( s, StringResources.ReadString( 7991 ) );
                return v;
            }
        }

        /// <summary>
        /// Queries the data source repeatedly until a row has the expected marker and a non-empty
        /// value, stores that value in StringSetting12 and returns. The counter starts at one
        /// configured value and is advanced by another while it stays below attempts. If it already
        /// starts at or above attempts, no query is made. If no attempt matches, the field stays
        /// unset.
        /// </summary>
        private void ReadProfileName( RestoreSettings settings, int attempts )
        {
            for ( int attempt = ResourceReader.ReadInt32( 6433 ); attempt < attempts; attempt += ResourceReader.ReadInt32( 6457 ) )
            {
                // A fresh table is fetched on each attempt, so data that arrives between attempts
                // can still be found.
                DataTable table = this.dataSource.GetItems(
                    ResourceReader.ReadInt32( 6437 ),
                    ResourceReader.ReadInt32( 6441 ),
                    ResourceReader.ReadInt32( 6445 ) != 0,
                    Guid.NewGuid(),
                    ResourceReader.ReadInt32( 6449 ) != 0 );

                // Checking for the column first avoids indexing a missing column; an empty or
                // column-less table goes straight to the pause.
                if ( ( table.Rows.Count != 0 ) && table.Columns.Contains( StringResources.ReadString( 8018 ) ) )
                {
                    foreach ( DataRow row in table.Rows )
                    {
                        // Only the first matching row with a non-empty value is taken; rows with
                        // an empty value are skipped.
                        if ( row[StringResources.ReadString( 8018 )].ToString().Equals( StringResources.ReadString( 8023 ) )
                             && !string.IsNullOrEmpty( row[StringResources.ReadString( 8026 )].ToString() ) )
                        {
                            settings.StringSetting12 = row[StringResources.ReadString( 8026 )].ToString();
                            return;
                        }
                    }
                }

                // The pause follows every unsuccessful attempt, including the last, so a total
                // miss costs one full pause per attempt.
                Thread.Sleep( ResourceReader.ReadInt32( 6453 ) );
            }
        }
    }
}
