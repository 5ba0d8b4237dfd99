/*
 * Writes a drive's data to a file of the kind chosen at construction and reports the outcome
 * through the Completed event and the Saved flag. Save maps the kind to a writer target, then
 * picks one of three paths: export the item group or data table through ItemExporter, write a
 * monitor document through SaveDocument, or build an archive entry and put it into the drive's
 * archive file. After a successful write, if the owner main window is closing and nothing remains
 * unsaved, closing the window is queued on its dispatcher. Every failure is logged inside Save
 * instead of reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using GalbeVan;
using FileHandler.Archive;
using FileHandler.DCTArchiveFile;
namespace App.Drives
{
	public class DriveSaver
	{
		/// <summary>
		/// Save throws into its own catch for UNDEFINED and for any kind with no case in its first
		/// switch, such as MONITOR_DDD, so Saved stays false for those kinds.
		/// </summary>
		public enum SaveFileKind
		{
			UNDEFINED = 0,
			PARAM_DPD,
			PARAM_CSV,
			FAULT_DFD,
			FAULT_CSV,
			MONITOR_DMD,
			MONITOR_DDD,
			MONITOR_CSV,
			USER_SET_DFV,
			USER_SET_CSV
		}
		public delegate void SaveCompletedHandler();
		/// <summary>
		/// Backing delegate for Completed; Save invokes it once per call, whether the write
		/// succeeded or failed.
		/// </summary>
		private DriveSaver.SaveCompletedHandler _completed;
		private Window _ownerWindow;
		private ItemGroup _itemGroup;
		private ConvPairTables _convPairTables;
		private FormatManager _formatManager;
		private List<string> _comments;
		private Drive _drive;
		private DriveSaver.SaveFileKind _fileKind;
		private TargetInfo _targetInfo;
		private DataTable _dataTable;
		private IMonitorSignalHost _monitorSignalHost;
		/// <summary>True once Save has written the file; read it in a Completed handler.</summary>
		public bool Saved { get; private set; }
		public event DriveSaver.SaveCompletedHandler Completed
		{
			// Lock-free subscribe: combine the handler with a snapshot and retry whenever another
			// thread swapped the delegate in between, so concurrent subscriptions are not lost.
			add
			{
				DriveSaver.SaveCompletedHandler current = this._completed;
				DriveSaver.SaveCompletedHandler previous;
				do
				{
					previous = current;
					current = Interlocked.CompareExchange<DriveSaver.SaveCompletedHandler>(ref this._completed, (DriveSaver.SaveCompletedHandler)Delegate.Combine(previous, value), current);
				}
				while (current != previous);
			}
			remove
			{
				DriveSaver.SaveCompletedHandler current = this._completed;
				DriveSaver.SaveCompletedHandler previous;
				do
				{
					previous = current;
					current = Interlocked.CompareExchange<DriveSaver.SaveCompletedHandler>(ref this._completed, (DriveSaver.SaveCompletedHandler)Delegate.Remove(previous, value), current);
				}
				while (current != previous);
			}
		}
		/// <summary>
		/// Chains with a null item group, so the paths that read _itemGroup get null when built
		/// this way.
		/// </summary>
		public DriveSaver(IMonitorSignalHost monitorSignalHost, Drive drive, Window ownerWindow, DriveSaver.SaveFileKind fileKind, string filePath) : this(drive, ownerWindow, fileKind, filePath, null)
		{
			this._monitorSignalHost = monitorSignalHost;
		}
		public DriveSaver(DataTable dataTable, Drive drive, Window ownerWindow, DriveSaver.SaveFileKind fileKind, string filePath) : this(drive, ownerWindow, fileKind, filePath, null)
		{
			this._dataTable = dataTable;
		}
		private string _filePath = string.Empty;
		private string _windowTitle = string.Empty;
		/// <summary>
		/// The drive is dereferenced at once and must not be null; a null owner window leaves the
		/// title empty and skips the close handling in Save.
		/// </summary>
		public DriveSaver(Drive drive, Window ownerWindow, DriveSaver.SaveFileKind fileKind, string filePath, ItemGroup itemGroup)
		{
			this._ownerWindow = ownerWindow;
			this._fileKind = fileKind;
			this._filePath = filePath;
			if (this._ownerWindow != null)
			{
				this._windowTitle = ownerWindow.Title;
			}
			this._itemGroup = itemGroup;
			this._drive = drive;
			this._comments = drive.Comments;
			this._targetInfo = drive.CommunicationSettings.TargetInfo;
			this._convPairTables = drive.ConvPairTableStorage;
			this._formatManager = drive.SDTFormatManager;
		}
		/// <summary>
		/// Every failure, including an unsupported kind, is caught and logged here rather than
		/// rethrown, so callers learn of completion only through Completed, and of success through
		/// Saved.
		/// </summary>
		public void Save()
		{
			PlainCallback closeCallback = null;
			try
			{
				// The starting target is replaced in every accepted case below and is read only by
				// the archive path.
				ArchiveJob.WriterTarget target = (ArchiveJob.WriterTarget)ConstantPool.ReadInt32(29419);
				if (this._fileKind == DriveSaver.SaveFileKind.UNDEFINED)
				{
					throw new Exception(null);
				}
				switch (this._fileKind)
				{
				case DriveSaver.SaveFileKind.PARAM_DPD:
					target = (ArchiveJob.WriterTarget)ConstantPool.ReadInt32(29423);
					break;
				case DriveSaver.SaveFileKind.PARAM_CSV:
					target = (ArchiveJob.WriterTarget)ConstantPool.ReadInt32(29427);
					break;
				case DriveSaver.SaveFileKind.USER_SET_DFV:
					target = (ArchiveJob.WriterTarget)ConstantPool.ReadInt32(29431);
					break;
				case DriveSaver.SaveFileKind.USER_SET_CSV:
					target = (ArchiveJob.WriterTarget)ConstantPool.ReadInt32(29435);
					break;
				case DriveSaver.SaveFileKind.FAULT_DFD:
					target = (ArchiveJob.WriterTarget)ConstantPool.ReadInt32(29439);
					break;
				case DriveSaver.SaveFileKind.FAULT_CSV:
					target = (ArchiveJob.WriterTarget)ConstantPool.ReadInt32(29443);
					break;
				case DriveSaver.SaveFileKind.MONITOR_DMD:
					target = (ArchiveJob.WriterTarget)ConstantPool.ReadInt32(29447);
					break;
				case DriveSaver.SaveFileKind.MONITOR_CSV:
					target = (ArchiveJob.WriterTarget)ConstantPool.ReadInt32(29451);
					break;
				default:
					throw new Exception(null);
				}
				ItemExporter exporter = new ItemExporter();
				// The case labels are offsets from a base taken from the pool, not raw enum
				// values.
				switch ((int)this._fileKind - ConstantPool.ReadInt32(29455))
				{
				case 0:
				case 7:
					exporter.Export(this._targetInfo, this._fileKind, this._filePath, this._itemGroup);
					break;
				case 2:
					exporter.Export(this._targetInfo, this._fileKind, this._filePath, this._dataTable);
					break;
				case 3:
				case 5:
					this.SaveDocument(this._monitorSignalHost, this._drive, this._fileKind, this._filePath, this._windowTitle);
					break;
				default:
				{
					// Archive path: the job serializes the item group, conversion tables, formats
					// and comments into a single entry.
					ArchiveContext archiveContext = new ArchiveContext();
					DCTFileProvider fileProvider = new DCTFileProvider(new ZipArchiveProvider(archiveContext), archiveContext);
					ArchiveJob job = new ArchiveJob((ArchiveJob.WriterMode)ConstantPool.ReadInt32(29459), this._targetInfo, target, this._windowTitle);
					job.Build(this._itemGroup, this._convPairTables, this._formatManager, this._comments);
					ArchiveEntry entry = new ArchiveEntry(string.Empty, job.GetResult(), archiveContext);
					DCTFileVersion0 archiveFile;
					// Reusing the drive's loaded archive keeps its other entries; a new file
					// instead gets the drive information stamped on it.
					if (this._drive.Archive != null)
					{
						archiveFile = this._drive.Archive;
					}
					else
					{
						archiveFile = fileProvider.CreateNewFile();
						((DCTFileVersion1)archiveFile).DriveInfo = this._drive.DriveInformation;
					}
					// This offset uses its own base; when no slot matches, the entry is not
					// attached but the file is still saved.
					int kindOffset = (int)this._fileKind - ConstantPool.ReadInt32(29463);
					if (kindOffset == 0)
					{
						archiveFile.ParameterFile = entry;
					}
					else if (kindOffset == 2)
					{
						archiveFile.FaultFile = entry;
					}
					else if (kindOffset != 1 && (int)this._fileKind == ConstantPool.ReadInt32(29467))
					{
						archiveFile.UserSetFile = entry;
					}
					// A false return becomes a logged error, and Saved stays false.
					if (!fileProvider.SaveFile(this._filePath, archiveFile))
					{
						throw new Exception(null);
					}
					if (this._drive != null && this._drive.DriveProperties != null)
					{
						this._drive.DriveProperties.FileModified = ConstantPool.ReadInt32(29471) != 0;
					}
					break;
				}
				}
				// Saved is set before the owner checks, so an owner that is not a MainWindow3 is
				// logged as an error while Saved stays true.
				this.Saved = true;
				if (this._ownerWindow != null)
				{
					if (!(this._ownerWindow is MainWindow3))
					{
						throw new Exception(null);
					}
					// The close is queued with BeginInvoke, so it runs later on the window's
					// dispatcher thread and not inside this call; the callback is created here
					// only once.
					if (((MainWindow3)this._ownerWindow).MainIsClosing)
					{
						if (((MainWindow3)this._ownerWindow).UnsavedItems.Count == 0)
						{
							Dispatcher dispatcher = ((MainWindow3)this._ownerWindow).Dispatcher;
							DispatcherPriority priority = (DispatcherPriority)ConstantPool.ReadInt32(29475);
							if (closeCallback == null)
							{
								closeCallback = new PlainCallback(this.CloseOwnerWindow);
							}
							dispatcher.BeginInvoke(priority, closeCallback);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Logged with a prefix and never rethrown.
				ErrorLog.ReportError(new LogEntry(TextHelper.PrefixText("Save file task: ") + TextHelper.FormatMessage(ex.Message), (LogEntry.LogSeverity)ConstantPool.ReadInt32(29479)));
			}
			// Raised after the try/catch so handlers run after both success and failure and can
			// read Saved.
			if (this._completed != null)
			{
				this._completed.Invoke();
			}
		}
		/// <summary>
		/// Writes one of two monitor document kinds through DocumentStore; any other kind returns
		/// without writing, and a false from LoadDocument throws.
		/// </summary>
		private void SaveDocument(IMonitorSignalHost monitorSignalHost, Drive drive, DriveSaver.SaveFileKind fileKind, string filePath, string title)
		{
			DocumentStore store = new DocumentStore(drive, monitorSignalHost);
			if ((int)fileKind == ConstantPool.ReadInt32(29483))
			{
				string extension = Path.GetExtension(filePath);
				if (!string.IsNullOrEmpty(extension))
				{
					// Lowercasing makes ".DFD" and ".dfd" take the same branch.
					if (extension.ToLower() == ".dfd")
					{
						if (!store.LoadDocument((DocumentStore.DataSource)ConstantPool.ReadInt32(29487), filePath, title))
						{
							throw new Exception(null);
						}
					}
					else
					{
						if (!(extension.ToLower() == ".dpd"))
						{
							throw new Exception(null);
						}
						// An existing .dpd file is deleted before writing. If the delete fails,
						// its message is logged and a new exception is thrown, which Save logs a
						// second time.
						if (File.Exists(filePath))
						{
							try
							{
								File.Delete(filePath);
							}
							catch (Exception ex)
							{
								ErrorLog.Log(new LogEntry(ex.Message, (LogEntry.LogSeverity)ConstantPool.ReadInt32(29491)));
								throw new Exception(null);
							}
						}
						if (!store.LoadDocument((DocumentStore.DataSource)ConstantPool.ReadInt32(29495), filePath, title))
						{
							throw new Exception(null);
						}
					}
				}
				else
				{
					// A path with no extension is rejected.
					throw new Exception(null);
				}
			}
			else if ((int)fileKind == ConstantPool.ReadInt32(29499))
			{
				if (!store.LoadDocument((DocumentStore.DataSource)ConstantPool.ReadInt32(29503), filePath, title))
				{
					throw new Exception(null);
				}
			}
		}
		/// <summary>
		/// Runs on the dispatcher after Save queued it, so the owner was already checked to be a
		/// MainWindow3; it sets the flag before closing.
		/// </summary>
		private void CloseOwnerWindow()
		{
			((MainWindow3)this._ownerWindow).UnsavedItemsHandled = ConstantPool.ReadInt32(29507) != 0;
			((MainWindow3)this._ownerWindow).Close();
		}
	}
}
