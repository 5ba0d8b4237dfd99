/*
 * Copies a drive's debug logs into an archive through a handshake over named drive variables.
 * ExportLogs reads the list version and waits for the read status to be idle (0). It then writes
 * the version into RequestLogListVersion until the drive echoes it back, and sets LogReadControl
 * to 1 until the status reaches 2. Next it reads the list blob and copies every file, directory
 * and variable snapshot it names into the archive through the private helpers. Each message also
 * goes to mOperationsLogger, which is never cleared and is appended last as Session.log, so it
 * holds every call made on this instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace App {
	public class DriveLogExporter    {
		#region Private Constants
		private const int kiNumberOfFilesToXFer = 5;
		/// <summary>
		/// Attempt count in CopyLogFile (10 attempts); ReadAndWriteVariableToDSP steps its counter
		/// by 5, so there it allows only 2 reads.
		/// </summary>
		private const int kiNumberOfRetries = 10;
		/// <summary>
		/// Pause in CopyLogFile after a failed blob read, before the next attempt.
		/// </summary>
		private const int kiDelayBetweenOperationsMilliSeconds = 1000;
		/// <summary>
		/// Table and column names inside the parsed list VDB's DataSet.
		/// </summary>
		private const string SOURCE = "SOURCE";
		private const string DESTINATION = "DESTINATION";
		private const string NAME = "NAME";
		private const string MTR = "MTR";
		private const string TAG = "TAG";
		private const string STATUS = "STATUS";
		private const string IEC_TYPE = "IEC_TYPE";
		private const string VALUE = "VALUE";
		private const string DIRECTORIES = "DIRECTORIES";
		private const string VARIABLES = "VARIABLES";
		private const string FILES = "FILES";
		/// <summary>
		/// Drive variable names resolved with FindItemByName at the start of ExportLogs.
		/// </summary>
		private const string LogReadStatus = "LogReadStatus";
		private const string LogReadControl = "LogReadControl";
		private const string LogListVersionMax = "LogListVersionMax";
		private const string RequestLogListVersion = "RequestLogListVersion";
		/// <summary>
		/// Path on the drive of the list blob that is read once the status reaches 2.
		/// </summary>
		private const string DSP_LogPath = @"/ram0/debuglog/loglist.vdb";
		/// <summary>
		/// Archive entry names for the raw list blob and for the accumulated operations log.
		/// </summary>
		private const string HMI_LogListVDBFileName = "DebugLogList.vdb";
		private const string HMI_SessionLogFileName = "Session.log";
		#endregion

		#region Private Members
		private readonly ILogger mLogger;
		/// <summary>
		/// Timestamped record of every Log(string, ...) call, written out as the session log.
		/// </summary>
		private readonly StringWriter mOperationsLogger = new StringWriter();
		private readonly GalbeVan.Drive _drive;
		/// <summary>
		/// Compared against a stopwatch in the busy poll that waits for LogReadStatus to reach 2.
		/// </summary>
		private readonly TimeSpan _maxlogreadtime = new TimeSpan(0, 0, 10, 0);  //wait for 10 mins
		/// <summary>
		/// Turns the IEC type returned by a read into the text of the IEC_TYPE column.
		/// </summary>
		private readonly CommUtils.IECTypeConverter mIecTypeConvert = new CommUtils.IECTypeConverter();
		#endregion
	
		#region Public Functions
	
		public DriveLogExporter(GalbeVan.Drive arrDrive, ILogger loggerSupport) {
			// Constructor
			this.mLogger = loggerSupport;
			_drive = arrDrive;
		}
		
		/// <summary>
		/// Returns false as soon as a variable is missing or a handshake step runs out of attempts;
		/// entries already added stay in the archive. Once the list blob is read it returns true,
		/// even if individual copies fail, and those failures show only in the log.
		/// </summary>
		public bool ExportLogs(ref IArchive arrVDB) {
			Log("++DST:AttemptToReadAndSetVDBFromFlash");  //DST = debug Session Transfer
			Log("+DST:Check the communications interface");
			// Check the communications interface
			DriveVariable DSP_LogReadStatus = _drive.DriveCommunication.FindItemByName(LogReadStatus);
			if (null == DSP_LogReadStatus) {
				return (false);
			}
			Log("+DST:Check the log control variables");
			DriveVariable DSP_LogReadControl = _drive.DriveCommunication.FindItemByName(LogReadControl);
			DriveVariable DSP_LogFileListVersion = _drive.DriveCommunication.FindItemByName(LogListVersionMax);
			DriveVariable RequestLogFileListVersion = _drive.DriveCommunication.FindItemByName(RequestLogListVersion);
			if ((null == DSP_LogReadControl) || (null == DSP_LogFileListVersion) || (null == RequestLogFileListVersion)) {
				return (false);
			}
			Log("+DST:Create DebugLogList.VDB file from files in DSP");
			string LogFileListVersion;
			CommUtils.IECDataTypes FileListVersionIECDataTypeType;
			// A null result means every attempt in ReadValueFromDSP failed.
			LogFileListVersion = ReadValueFromDSP(DSP_LogFileListVersion, out FileListVersionIECDataTypeType);
			if (null == LogFileListVersion) {
				// Problem Reading.
				return (false);
			}
			Log("+DST:Wait for the DSP log reader to be idle");
			// Only reads and compares; returns true once LogReadStatus reads 0.
			if (ReadAndWriteVariableToDSP(DSP_LogReadStatus, 0) == false) {
				return (false);
			}
			Log("+DST:Fetched RequestLogFileListVersion {1}", 1, LogFileListVersion);
			// Clamps the version to 255: "300" gives 255, "12" gives 12. A non-numeric string
			// makes Convert.ToInt32 throw out of ExportLogs.
			var lLogFileListVersion = 255;
			if (Convert.ToInt32(LogFileListVersion) < 255) {
				lLogFileListVersion = Convert.ToInt32(LogFileListVersion);
			}
			// Ask DSP to generate the debug log list VDB file
			Log("DST:DSP wraps up current debug session into new debug log VDB");
			var RequestVersionValue = ReadValueFromDSP(RequestLogFileListVersion, out FileListVersionIECDataTypeType);
			var bLogReadCompleted = false;
			var bLogFileWriteCommand = false;
			int iLoop;
			// Up to 50 passes, each about 10 ms plus read time. Completion is
			// RequestLogListVersion reading back the requested version. The write is retried on
			// each pass until one succeeds, and then it is not sent again.
			for (iLoop = 0; iLoop < 50; iLoop++) {
				if (RequestVersionValue != null) {
					Log("+DST:DSP_LogRaadStatus : {0}", RequestVersionValue);
					if (Convert.ToInt32(RequestVersionValue) == lLogFileListVersion) {
						bLogReadCompleted = true;
						break;
					}
				} else {
					Log("DST:LogReadStatusValue is invalid. ignore.");
				}
				if (bLogFileWriteCommand == false) {
					Log("DST:lLogFileListVersion:{0}", lLogFileListVersion);
					bLogFileWriteCommand = WriteValueToDSP(RequestLogFileListVersion, lLogFileListVersion);
					if (bLogFileWriteCommand) {
						bLogFileWriteCommand = true;
					} else {
						Log("DST:Failed to write value to DSP");
					}
				}
				RequestVersionValue = ReadValueFromDSP(RequestLogFileListVersion, out FileListVersionIECDataTypeType);
				System.Threading.Thread.Sleep(10);
			}
			if (!bLogReadCompleted) {
				return false; // log read command failed
			}
			Log("++DST: gen new debug log VDB");
			string LogReadControlValue = ReadValueFromDSP(DSP_LogReadControl, out FileListVersionIECDataTypeType);
			if (null == LogReadControlValue) {
				return false;
			}
			var DSPLogReadCompleted = false;
			string LogReadStatusValue = null;
			Log("DST:Request the DSP to read the debug logs");
			int rgiLoop;
			// Writes 1 to LogReadControl on every pass until LogReadStatus reads a positive value.
			// A failed write skips the read and only sleeps.
			for (rgiLoop = 0; rgiLoop < 50; rgiLoop++) {
				Log("DST:DSP_LogFileListVersion");
				if (WriteValueToDSP(DSP_LogReadControl, 1)) {
					System.Threading.Thread.Sleep(10);
					LogReadStatusValue = ReadValueFromDSP(DSP_LogReadStatus, out FileListVersionIECDataTypeType);
					if (LogReadStatusValue != null) {
						Log("DST:LogFileListVersion {0}", LogReadStatusValue);
						if (Convert.ToInt32(LogReadStatusValue) > 0) {
							DSPLogReadCompleted = true;
							break;
						}
					} else {
						Log("ERR:SFETCH");
					}
				}
				System.Threading.Thread.Sleep(10);
			}
			if (!DSPLogReadCompleted) {
				return false;
			}
			// Any positive status counts as started; only 2 is treated as finished.
			if (Convert.ToInt32(LogReadStatusValue) != 2) {
				var stopwatch = new Stopwatch();
				stopwatch.Start();
				Log("DST:DSP_LogReadStatus");
				// wait for the DSP to finish reading the logs
				while ((LogReadStatusValue == null) || (Convert.ToInt32(LogReadStatusValue) != 2)) {
					LogReadStatusValue = ReadValueFromDSP(DSP_LogReadStatus, out FileListVersionIECDataTypeType);
					if (stopwatch.Elapsed > _maxlogreadtime) {
						return false;
					}
				}
				stopwatch.Stop();
				Log("DST:DSP_LogReadStatus new");
			}
			// time to read the file
			Log("DST:_drive.DriveCommunication.SoftwareUpdate.ReadFilesFromFlashSession");
			byte[] tempByteArray;
			// On failure, LogReadControl is put back to 0 before returning.
			if (!_drive.DriveCommunication.Blobs.ReadBlob(DSP_LogPath, out tempByteArray)) {
				var bSuccessReadingVariable = WriteValueToDSP(DSP_LogReadControl, 0);
				return false;
			}
			// The raw list is stored before parsing, so it is already in the archive even if a
			// later step throws.
			var bCopyVDBFileData = arrVDB.AddEntry(HMI_LogListVDBFileName, tempByteArray);
			// Each FILES and DIRECTORIES row maps a SOURCE path on the drive to a DESTINATION
			// entry name in the archive.
			var tempVDBFile = new FileHandler.VDBFile(tempByteArray);
			Log("DST:Reading the vdb filedata started");
			var files = tempVDBFile.FileContent.Tables[FILES];
			foreach (DataRow fileVariable in files.Rows) {
				CopyLogFile(arrVDB, fileVariable[SOURCE].ToString(), fileVariable[DESTINATION].ToString(), DSP_LogReadControl);
			}
			Log("DST:Reading the vdb filedata done");
			var directories = tempVDBFile.FileContent.Tables[DIRECTORIES];
			foreach (DataRow directoryRow in directories.Rows) {
				CopyLogDirectory(arrVDB, directoryRow[SOURCE].ToString(), directoryRow[DESTINATION].ToString(), DSP_LogReadControl);
			}
			Log("DST:Creating the Session Log Files.");
			// Collect the variable values per destination file
			var listOfFilePathToFileData = new Dictionary<string, StringWriter>();
			foreach (DataRow variableRow in tempVDBFile.FileContent.Tables[VARIABLES].Rows) {
				var destinationFileName = variableRow[DESTINATION].ToString();
				StringWriter curOpsLogger;
				if (!listOfFilePathToFileData.ContainsKey(destinationFileName)) {
					curOpsLogger = new StringWriter();
					Log(curOpsLogger, NAME, MTR, TAG, STATUS, IEC_TYPE, VALUE);
					listOfFilePathToFileData.Add(destinationFileName, curOpsLogger);
				} else {
					curOpsLogger = listOfFilePathToFileData[destinationFileName];
				}
				CreateOpsLogFileEntry(curOpsLogger, variableRow[NAME].ToString(), variableRow[MTR].ToString(), variableRow[TAG].ToString(), DSP_LogReadControl);
			}
			foreach (var destinationFileNameToFileData in listOfFilePathToFileData) {
				bool bCopyfileDataTemp = arrVDB.AddEntry(destinationFileNameToFileData.Key, Encoding.UTF8.GetBytes(destinationFileNameToFileData.Value.ToString()));
			}
			// Releases LogReadControl after all copies; the result is not checked.
			var bSuccess = WriteValueToDSP(DSP_LogReadControl, 0);
			Log("DST:Reading the directories finished");
			// Added last so the session log contains every message logged up to here.
			bool bCopyfileData = arrVDB.AddEntry(HMI_SessionLogFileName, Encoding.UTF8.GetBytes(mOperationsLogger.ToString()));
			return (true);
		}
		#endregion // Public Functions
		#region Private Functions
		/// <summary>
		/// strMessage is a composite format string for both sinks, so any literal braces in it
		/// would break string.Format.
		/// </summary>
		private void Log(string strMessage, params object[] args) {
			mOperationsLogger.WriteLine("LOG; {0}; {1}", DateTime.Now.ToString("g"), string.Format(strMessage, args));
			mLogger.DebugWithFormat(strMessage, args);

		}

		/// <summary>
		/// Writes one "; "-prefixed, comma-separated line; it serves both for the header and for
		/// value rows.
		/// </summary>
		private void Log(StringWriter opsLogger, string strName, string strMtr, string strTag, string strStatus,
			string strIecType, string strValue) {
			opsLogger.WriteLine(@"; {0}, {1}, {2}, {3}, {4}, {5}", strName, strMtr, strTag, strStatus, strIecType, strValue);
		}

		/// <summary>
		/// The value is sent as its decimal string.
		/// </summary>
		private bool WriteValueToDSP(DriveVariable arrVDBVariable, int arrValue) {
			return _drive.DriveCommunication.TryWriteItemValue(arrVDBVariable, arrValue.ToString());
		}


		/// <summary>
		/// timeOutTime is counted in steps of 5, so the default 10 gives two reads (at 0 and 5)
		/// with a 5 ms sleep after each failure. On success it returns the single value and its IEC
		/// type; otherwise it returns null with IEC_NONE.
		/// </summary>
		private string ReadValueFromDSP(DriveVariable arrVDBVariable, out CommUtils.IECDataTypes outIEC_Type, int timeOutTime = 10) {
			outIEC_Type = CommUtils.IECDataTypes.IEC_NONE;
			for (int readAttempt = 0; readAttempt < timeOutTime; readAttempt = readAttempt + 5) {
				List<string> lstVariable;
				List<CommUtils.IECDataTypes> lstIEC_Types;
				var lstVariables = new List<DriveVariable>();
				lstVariables.Add(arrVDBVariable);

				if (_drive.DriveCommunication.TryReadItemBatch(lstVariables, out lstVariable, out lstIEC_Types)) {
					outIEC_Type = lstIEC_Types[0];
					return lstVariable[0];
				}
				System.Threading.Thread.Sleep(5);
			}

			return null;
		}

		/// <summary>
		/// Never writes despite its name. It reads the variable until it equals arrValueToWrite,
		/// over 2 attempts; a non-numeric reading throws from Convert.ToInt32.
		/// </summary>
		private bool ReadAndWriteVariableToDSP(DriveVariable arrVariableToReadWrite, int arrValueToWrite) {
			var bIsSuccess = false;
			for (var iLoop = 0; iLoop < kiNumberOfRetries; iLoop = iLoop + 5) {
				var lstReadVariable = new List<string>();
				var lstVariablesToBeRead = new List<DriveVariable>();
				lstVariablesToBeRead.Add(arrVariableToReadWrite);
				if (_drive.DriveCommunication.TryReadItems(lstVariablesToBeRead, ref lstReadVariable)) {
					if (Convert.ToInt32(lstReadVariable[0]) == arrValueToWrite) {
						bIsSuccess = true;
						break;
					}
				}
				System.Threading.Thread.Sleep(5);
			}
			return bIsSuccess;
		}

		/// <summary>
		/// Recurses into entries whose attribute has bit 0x10 set and copies the rest as files.
		/// Paths are joined with forward slashes, so "/ram0/x" plus "a" gives "/ram0/x/a". A failed
		/// listing is skipped silently. An exception stops only the rest of this directory's
		/// entries, because each nested call catches its own.
		/// </summary>
		private void CopyLogDirectory(IArchive arrDestinationVDBFile, string arrSourceDirectory, string arrDestinationDirectory, DriveVariable arrLogReadControl) {
			Log("DST:Copying directory {0} to {1}", arrSourceDirectory, arrDestinationDirectory);
			try {
				IList<DriveDirectoryEntry> directoryEntries;
				if (_drive.DriveCommunication.Blobs.TryListDirectory(arrSourceDirectory, out directoryEntries)) {
					foreach (DriveDirectoryEntry directoryEntry in directoryEntries) {
						string sourcePath = Path.Combine(arrSourceDirectory, directoryEntry.Name).Replace('\\', '/');
						string destinationPath = Path.Combine(arrDestinationDirectory, directoryEntry.Name).Replace('\\', '/');
						if (((int)directoryEntry.Attribute & 0x10) == 0x10) {
							CopyLogDirectory(arrDestinationVDBFile, sourcePath, destinationPath, arrLogReadControl);
						} else {
							CopyLogFile(arrDestinationVDBFile, sourcePath, destinationPath, arrLogReadControl);
						}
					}
				}
			} catch (Exception ex) {
				Log("ERR:Failed to copy directory {0}: {1}", arrSourceDirectory, ex.Message);
			}
		}

		/// <summary>
		/// Up to 10 attempts. A failed read waits 1 s before retrying, while an exception retries
		/// at once. If every attempt fails, nothing is added and the caller is not told.
		/// </summary>
		private void CopyLogFile(IArchive arrDestinationVDBFile, string arrSourceLogFile, string arrDestinationLogFile, DriveVariable arrLogReadControl) {
			for (int iAttempt = 0; iAttempt < kiNumberOfRetries; iAttempt++) {
				try {
					Log("DST:Copying {0} to {1}", arrSourceLogFile, arrDestinationLogFile);
					// Writes LogReadControl 0 before every read attempt; the result is ignored.
					bool bIsDataWrite = WriteValueToDSP(arrLogReadControl, 0);
					byte[] tempByteArray;
					if (!_drive.DriveCommunication.Blobs.ReadBlob(arrSourceLogFile, out tempByteArray)) {
						Log("ERR:Failed to read {0}", arrSourceLogFile);
						System.Threading.Thread.Sleep(kiDelayBetweenOperationsMilliSeconds);
						continue;
					}
					bool bCopyfileData = arrDestinationVDBFile.AddEntry(arrDestinationLogFile, tempByteArray);
					Log("DST:Copied {0} to {1}", arrSourceLogFile, arrDestinationLogFile);
					break;
				} catch (Exception ex) {
					Log("ERR:Failed to copy {0}: {1}", arrSourceLogFile, ex.Message);
				}
			}
		}

		/// <summary>
		/// Resolves the variable by NAME when it is non-empty, otherwise by parsing MTR, then reads
		/// it and appends one row to arrData. A failed name lookup does not fall back to MTR.
		/// </summary>
		private void CreateOpsLogFileEntry(StringWriter arrData, string arrName, string arrMtr,
			string arrTag, DriveVariable arrLogReadControl) {
			bool bIsDataWrite = WriteValueToDSP(arrLogReadControl, 0);
			DriveVariable returnDevice = null;
			if (!string.IsNullOrEmpty(arrName)) {
				Log("DST:Looking up variable {0}", arrName);
				DriveVariable namedDevice = _drive.DriveCommunication.FindItemByName(arrName);
				if (null != namedDevice) {
					returnDevice = namedDevice;
				} else {
					Log("ERR:NVOLF");
				}
			} else {
				Log("DST:Parsing variable address {0}", arrMtr);
				try {
					string[] addressParts = arrMtr.Split('.');
					// MTR must have at least three dot-separated Int16 parts: "3.12.0" gives
					// DriveVariable(3, 12, 0). Extra parts are ignored, and fewer parts throw,
					// which is caught below.
					returnDevice = new DriveVariable(Convert.ToInt16(addressParts[0]), Convert.ToInt16(addressParts[1]), Convert.ToInt16(addressParts[2]));
				} catch (Exception ex) {
					Log("ERR:Invalid variable address: {0}", ex.Message);
				}
			}

			if (null != returnDevice) {
				Log("DST:Reading {0}", returnDevice.ToString());
				CommUtils.IECDataTypes outIEC_Type;
				string GenericResult;
				const int ciOpsLogRetryMax = 10;
				GenericResult = ReadValueFromDSP(returnDevice, out outIEC_Type, ciOpsLogRetryMax);
				if (null != GenericResult) {
					Log(arrData, arrName, arrMtr, arrTag, "OK", mIecTypeConvert.ConvertFromIEC(outIEC_Type), GenericResult);
					Log("DST:SG");
					return;
				}
				Log("DST:SG NULL");
			}
			// Reached when no variable was resolved or the read returned null; the status is ERR
			// with empty type and value.
			Log(arrData, arrName, arrMtr, arrTag, "ERR", string.Empty, string.Empty);
		}
		#endregion


	}
}
