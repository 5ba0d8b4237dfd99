/*
 * Resolves signal entries to a numeric type group through the protocol object, picks or creates
 * communication handlers for micro modules, the Mondeo unit and VCX packages, and writes HMI and
 * protocol log messages. GetMicroCommunication, InitMondeo and SelectVcxPackage each set the
 * shared dataSource field to the handler they chose, so the last of them to run decides the active
 * source. Micro handlers are kept in MicroCommunicationHandlers and reused by address or module
 * ID. ApplyIdentification fills in and loads the file of each newly created handler, and of any
 * stored one whose Package is null, from drive.CommunicationSettings.CurrentConfigurationInfo.
 * FilterSignals relies on ParseSignalCode returning zero for entries that can't be resolved.
 */
using System;
using System.Collections.Generic;
using CommUtils;
using FileHandler;

namespace App
{
	public partial class DriveItemLoader
	{
        /// <summary>
        /// Return the type group of a representation
        /// </summary>
        /// <param name="representation"></param>
        /// <returns></returns>
        public int ParseSignalCode(SignalEntry representation)
		{
		    // A null entry gets a constant read from ResourceReader instead of an exception.
		    if (representation == null)
                return ResourceReader.ReadInt32(6037);

		    // A nonzero SignalType already stored on the entry is returned as is, so the protocol
		    // lookup below runs only for entries whose SignalType is 0.
		    if (representation.SignalType != 0)
                return representation.SignalType;

            List<IECDataTypes> typesResult;
		    List<byte[]> dataCommand;
		    var queryPath = new List<DriveVariable>();
		    // Type is offset by a resource constant so that cases 0 to 3 choose how Signal becomes
		    // a query path; any other value leaves queryPath empty and ends at the fallback
		    // return.
		    switch ((int)representation.Type - ResourceReader.ReadInt32(6041))
			{
                case 2:
					int resultItem;
					// A non-numeric Signal adds nothing, so the path count check below fails and
					// the fallback value is returned.
					if (int.TryParse(representation.Signal, out resultItem))
						queryPath.Add((DriveVariable)new MotorRecord(resultItem));
					break;
                case 1:
					int node;
					int nRequest;
					int nData;
					// The separator array and the expected part count come from resource values; a
					// wrong part count or any part that isn't an integer leaves the path empty.
					var separators = new char[ResourceReader.ReadInt32(6053)];
					separators[ResourceReader.ReadInt32(6057)] = (char)ResourceReader.ReadInt32(6061);
					var representationsSplitted = representation.Signal.Split(separators);
					if (representationsSplitted.Length == ResourceReader.ReadInt32(6065))
					{
						if (int.TryParse(representationsSplitted[ResourceReader.ReadInt32(6069)], out node))
						{
							if (int.TryParse(representationsSplitted[ResourceReader.ReadInt32(6073)], out nRequest))
							{
								if (int.TryParse(representationsSplitted[ResourceReader.ReadInt32(6077)], out nData))
									queryPath.Add(new DriveVariable(node, nRequest, nData));
							}
						}
					}
					break;
                case 0:
					// The out parameter replaces the empty list; when the protocol can't build a
					// path, a resource constant is returned at once without the byte lookup.
					if (!protocol.GetCANQueryPathFromDataStructure(new List<string> { representation.Signal }, out queryPath))
						return ResourceReader.ReadInt32(6081);
					break;
                case 3:
                    // SignalType is 0 when this case is reached, because nonzero values returned
                    // earlier.
                    return representation.SignalType;
			}

			// The protocol is asked for types only when the path has exactly the resource-given
			// count, and the first returned type, cast to int, is the type group.
			if (queryPath.Count == ResourceReader.ReadInt32(6085))
			{
				if (protocol.GetCommBytesFromQueryPath(queryPath, out typesResult, out dataCommand))
				{
					if (typesResult.Count > ResourceReader.ReadInt32(6089))
						return (int)typesResult[ResourceReader.ReadInt32(6093)];
				}
			}

			// Fallback for a path of the wrong length, a failed byte lookup or an empty type list.
			return ResourceReader.ReadInt32(6097);
		}

		/// <summary>
		/// Collect the representations whose type group can't be computed
		/// </summary>
		/// <param name="MondeoControllingVariablesFilter">Filter applied to requested data</param>
		/// <param name="representationsResult">Representations whose type group can't be computed</param>
		/// <returns>false, if at least one representation can't be computed</returns>
		public bool FilterSignals(SignalContainer MondeoControllingVariablesFilter, out List<SignalEntry> representationsResult)
		{
            // IsOK starts from one resource constant and is overwritten with another when any
            // entry can't be resolved; every unresolved entry is collected, not just the first.
            bool IsOK = ResourceReader.ReadInt32(6101) != 0;
			representationsResult = new List<SignalEntry>();

			foreach (var HMITreeItem in MondeoControllingVariablesFilter.HMITreeItems)
			{
				// Items whose Type equals the resource constant are not checked at all.
				if ((int)HMITreeItem.Type != ResourceReader.ReadInt32(6105))
				{
					var t = ParseSignalCode(HMITreeItem);
					// A zero type group marks the item as unresolved; items are added in tree
					// order.
					if (t == 0)
					{
                        IsOK = ResourceReader.ReadInt32(6109) != 0;
						representationsResult.Add(HMITreeItem);
					}
				}
			}

			// The complete application representation is checked after the tree items under the
			// same rules, and skipped when null.
			if (MondeoControllingVariablesFilter.CompleteMondeoApplicationRepresentation != null)
			{
				if ((int)MondeoControllingVariablesFilter.CompleteMondeoApplicationRepresentation.Type != ResourceReader.ReadInt32(6113))
				{
					var t = ParseSignalCode(MondeoControllingVariablesFilter.CompleteMondeoApplicationRepresentation);
					if (t == 0)
					{
						IsOK = ResourceReader.ReadInt32(6117) != 0;
						representationsResult.Add(MondeoControllingVariablesFilter.CompleteMondeoApplicationRepresentation);
					}
				}
			}
            return IsOK;
		}

		/// <summary>
		/// Reset the micro communication
		/// </summary>
		public void ResetMicroState()
		{
            // Both the active micro and every stored handler are dropped, so the next
            // GetMicroCommunication call builds new handlers and reloads their files.
            activeMicro = null;
            MicroCommunicationHandlers.Clear();
		}

		/// <summary>
		/// Remove a communication handler
		/// </summary>
		/// <param name="address">Micro address</param>
		/// <param name="moduleId">Micro module ID</param>
		public void RemoveMicroHandler(uint? address, uint? moduleId)
		{
			// The list is the lock object, so callers that lock it too are serialized with this
			// removal.
			lock (MicroCommunicationHandlers)
			{
				foreach (TableArchive item in MicroCommunicationHandlers)
				{
					// For each item the address match is tested before the module ID match, and
					// the first item matching either is removed; returning right after the removal
					// ends the enumeration. A null argument never matches here because of the
					// HasValue checks.
					if (item.SecondaryOffset.HasValue && item.SecondaryOffset == address)
					{
						MicroCommunicationHandlers.Remove(item);
						return;
					}

					if (item.RootOffset.HasValue && item.RootOffset == moduleId)
					{
						MicroCommunicationHandlers.Remove(item);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Log an information message
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="messageData">Message</param>
		private void LogInfo(object sender, string messageData)
		{
			// The sender is ignored; the level is a resource constant cast to LogEntry.LogLevel.
			WriteLog(new LogEntry(messageData, drive.DriveName, (LogEntry.LogLevel)ResourceReader.ReadInt32(6129)));
		}

		/// <summary>
		/// Debug function to log a protocol result
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="messageData">Message</param>
		/// <param name="result">Protocol result</param>
		private void LogProtocolResult(object sender, string messageData, DataSource.ProtocolResult result)
		{
			// Nothing is logged unless Debug is set.
			if (!Debug)
			{
				return;
			}

			// Three result values each get their own log level with the same message prefix; any
			// other result is not logged.
			if (result == 0)
			{
                WriteLog(new LogEntry(StringResources.ReadString(7307) + messageData, drive.DriveName, (LogEntry.LogLevel)ResourceReader.ReadInt32(6133)));
				return;
			}

			if ((int)result == ResourceReader.ReadInt32(6137))
			{
                WriteLog(new LogEntry(StringResources.ReadString(7307) + messageData, drive.DriveName, (LogEntry.LogLevel)ResourceReader.ReadInt32(6141)));
				return;
			}

			if ((int)result == ResourceReader.ReadInt32(6145))
			{
                WriteLog(new LogEntry(StringResources.ReadString(7307) + messageData, drive.DriveName, (LogEntry.LogLevel)ResourceReader.ReadInt32(6149)));
			}
		}

		/// <summary>
		/// Get a communication class and creates it if it doesn't exist
		/// </summary>
		/// <param name="moduleId">Module ID filter</param>
		/// <param name="address">Micro address filter</param>
		/// <param name="protocolVersion">Protocol Version</param>
		/// <param name="type">Type of communication</param>
		/// <returns>The communication class</returns>
		public TableArchive GetMicroCommunication(uint? moduleId, uint? address, ushort protocolVersion, MicroModuleType type)
		{
            // The size limits on the shared communicationObject are set before the lookup, so they
            // apply even when a cached handler is returned.
            communicationObject.MaxBlockDataSize = (uint)ResourceReader.ReadInt32(6153);
            communicationObject.MaxMessageDataSize = (uint)ResourceReader.ReadInt32(6157);
            TableArchive foundHandler = null;

			// With an address, handlers are matched on SecondaryOffset only; a cached handler with
			// no Package gets its identification and file loaded again before reuse.
			if (address.HasValue)
			{
				foreach (TableArchive item in MicroCommunicationHandlers)
				{
					if (item.SecondaryOffset == address)
					{
						if (item.Package == null)
						{
							ApplyIdentification(item);
						}

						// dataSource and MicroCom both point at the handler returned.
						dataSource = item;
						MicroCom = item;
						return MicroCom;
					}
				}

                // With no address match, a new address-based handler is built, and the non-null
                // foundHandler skips the module ID search.
                foundHandler = new TableArchive((DataSource)protocol, address.Value, protocolVersion, type);
                ApplyIdentification(foundHandler);
			}

			// Reached only when address is null; the lifted == also matches a null moduleId to
			// handlers whose RootOffset is null.
			if (foundHandler == null)
			{
                foreach (TableArchive item in MicroCommunicationHandlers)
			    {
                    if (item.RootOffset == moduleId)
                    {
                        if (item.Package == null)
                            ApplyIdentification(item);

                        dataSource = item;
                        MicroCom = item;
                        return MicroCom;
                    }
                }

                // moduleId must have a value here, since .Value on a null uint? throws
                // InvalidOperationException.
                foundHandler = new TableArchive((DataSource)protocol, moduleId.Value, type);

                // The chunk size is overridden only when the drive's current protocol equals the
                // resource constant.
                if ((int)drive.CommunicationSettings.CurrentProtocol == ResourceReader.ReadInt32(6169))
                {
                    foundHandler.ChunkSize = (byte)ResourceReader.ReadInt32(6173);
                }

                ApplyIdentification(foundHandler);
			}

			// Only newly created handlers reach this point; cached ones returned above.
			MicroCommunicationHandlers.Add(foundHandler);
			dataSource = foundHandler;
            MicroCom = foundHandler;
			return MicroCom;
		}
		
        /// <summary>
        /// Fill the identification of a communication and load its file
        /// </summary>
		private void ApplyIdentification(IItemRepository communication)
		{
            try
            {
                var fileInfo = new DriveFileInfo();
                // MCode and DeviceType are set for both handler kinds; the other fields depend on
                // the kind.
                fileInfo.Identification.MCode = drive.CommunicationSettings.CurrentConfigurationInfo.MCode;
                fileInfo.Identification.DeviceType = drive.CommunicationSettings.CurrentConfigurationInfo.DeviceType;

                if (communication is TableArchive)
                {
                    var msgType = ((TableArchive)communication).Module;
                    // Module, offset by a resource constant, selects which micro version fields
                    // identify the file; other values load a file identified only by MCode and
                    // DeviceType.
                    switch ((int)msgType - ResourceReader.ReadInt32(6177))
                    {
                        case 0:
                            fileInfo.Identification.MicroAppId = drive.CommunicationSettings.CurrentConfigurationInfo.MicroVersionInfos.MicroAppId;
                            fileInfo.Identification.ApplicationID = drive.CommunicationSettings.CurrentConfigurationInfo.MicroVersionInfos.ApplicationID;
                            fileInfo.Identification.ApplicationRevision = drive.CommunicationSettings.CurrentConfigurationInfo.MicroVersionInfos.ApplicationRevision;
                            break;
                        case 1:
                            fileInfo.Identification.APISWID = drive.CommunicationSettings.CurrentConfigurationInfo.MicroVersionInfos.APISWID;
                            fileInfo.Identification.APISWVersion = drive.CommunicationSettings.CurrentConfigurationInfo.MicroVersionInfos.APISWVersion;
                            break;
                        case 2:
                            fileInfo.Identification.FB1 = drive.CommunicationSettings.CurrentConfigurationInfo.MicroVersionInfos.FB1;
                            fileInfo.Identification.FB2 = drive.CommunicationSettings.CurrentConfigurationInfo.MicroVersionInfos.FB2;
                            fileInfo.Identification.FB3 = drive.CommunicationSettings.CurrentConfigurationInfo.MicroVersionInfos.FB3;
                            fileInfo.Identification.FB4 = drive.CommunicationSettings.CurrentConfigurationInfo.MicroVersionInfos.FB4;
                            fileInfo.Identification.FB5 = drive.CommunicationSettings.CurrentConfigurationInfo.MicroVersionInfos.FB5;
                            break;
                    }
                    ((TableArchive)communication).Package = RenlatorFileCache.LoadRenlatorFile(fileInfo);
                }
                else if (communication is TableCache)
                {
                    // A TableCache loads two files: the application file keyed by DefineVDB, then
                    // the system software file.
                    fileInfo.Identification.DefineVDB = drive.CommunicationSettings.CurrentConfigurationInfo.MondeoVersionInfos.DefineVDB;
                    ((TableCache)communication).ApplicationFileCommunication = RenlatorFileCache.LoadRenlatorFile(fileInfo);
                    // A fresh DriveFileInfo is used, so the system file lookup carries no MCode,
                    // DeviceType or DefineVDB.
                    fileInfo = new DriveFileInfo();
                    fileInfo.Identification.UUID = drive.CommunicationSettings.CurrentConfigurationInfo.MondeoVersionInfos.MondeoControlUnitID;
                    fileInfo.Identification.SWPackageID = drive.CommunicationSettings.CurrentConfigurationInfo.MondeoVersionInfos.SystemSWFileID;
                    fileInfo.Identification.SWPackageVersion = drive.CommunicationSettings.CurrentConfigurationInfo.MondeoVersionInfos.SystemSWFileRevision;
                    ((TableCache)communication).SystemSWFileCommunication = RenlatorFileCache.LoadRenlatorFile(fileInfo);
                }
            }
			catch (Exception)
			{
                // Any exception is swallowed after a console message, so a failed load leaves
                // earlier assignments in place and the later file properties unchanged.
                System.Console.WriteLine(StringResources.ReadString(7338));
			}
		}

		/// <summary>
		/// Initialize the communication class for the Mondeo communication
		/// </summary>
		public void InitMondeo()
		{
			// The Mondeo size limits overwrite whatever a previous micro lookup set on
			// communicationObject.
			communicationObject.MaxBlockDataSize = (uint)ResourceReader.ReadInt32(6181);
			communicationObject.MaxMessageDataSize = (uint)ResourceReader.ReadInt32(6185);
			int protocolVersion;
			// A non-numeric MondeoAPIVersion falls back to a resource constant.
			if (!int.TryParse(drive.CommunicationSettings.CurrentConfigurationInfo.MondeoVersionInfos.MondeoAPIVersion, out protocolVersion))
				protocolVersion = ResourceReader.ReadInt32(6189);
			// Each call builds a new TableCache that replaces the previous MondeoCom and becomes
			// the active dataSource before its files are loaded.
			MondeoCom = new TableCache(protocol, channelId, protocolVersion);
			dataSource = MondeoCom;
			ApplyIdentification(MondeoCom);
		}

		/// <summary>
		/// Select the provider of a package and creates it if it doesn't exist
		/// </summary>
		/// <param name="package">Package</param>
		public void SelectVcxPackage(VCXPackage package)
		{
			// Providers are matched by reference identity of the package, so an equal but separate
			// package instance gets its own provider.
			foreach (TableProvider item in pendingRequests)
			{
				if (ReferenceEquals(item.Package, package))
				{
					dataSource = item;
					return;
				}
			}

            var provider = new TableProvider(package);
			pendingRequests.Add(provider);
			dataSource = provider;
		}

        /// <summary>
        /// Events are logged only when HMIDebug is set; HandleHmiStatus below behaves the same way.
        /// </summary>
        private void HandleHmiEvent(object sender, CommandMessage e)
        {
            if (HMIDebug)
            {
                LogCommand(e);
            }
        }

        private void HandleHmiStatus(object sender, CommandMessage e)
        {
            if (HMIDebug)
            {
                LogCommand(e);
            }
        }

        /// <summary>
        /// The HMI text is prefixed with a resource string and logged at a resource-given level,
        /// only when HMIDebug is set.
        /// </summary>
        private void LogHmiMessage(object sender, string e)
        {
            if (HMIDebug)
                WriteLog(new LogEntry(StringResources.ReadString(7385) + e, drive.DriveName, (LogEntry.LogLevel)ResourceReader.ReadInt32(6193)));
        }
    }
}
