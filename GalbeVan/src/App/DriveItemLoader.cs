/*
 * Sets up the loading context for one drive. The constructor wraps the communication manager's
 * channel in a DbSettings protocol object and builds a TableCache on it, which becomes the item
 * repository. It also starts a thread-pool timer that calls AdvanceProgress. The static descriptor
 * tables, address table and timing values are read from resource integers once per type and shared
 * by every instance, as are the Debug flags and GlobalState. When the channel is a
 * DriveDataSource, its line settings come from GlobalState at construction, so GlobalState must be
 * set before a loader is constructed for new values to apply.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Xml;

using FileHandler.DCTArchiveFile.DTO;

using CommUtils;

namespace App {
    public partial class DriveItemLoader {
        /// <summary>
        /// As a public const, this value is compiled into any assembly that reads it, so changing
        /// it needs those callers rebuilt as well.
        /// </summary>
        public const int MaxRetries = 7;

        private const string MenuName = "Menu";

        private CommUtils.IECTypeConverter typeConverter = new CommUtils.IECTypeConverter();

        private GalbeVan.Drive drive;
        private DbSettings protocol;
        private CommunicationChannel communicationObject;

        private IItemRepository dataSource;

        private RecordSet activeMicro;
        private uint activeMicroFileId;

        private List<TableProvider> pendingRequests = new List<TableProvider>();

        /// <summary>
        /// The explicit accessors store handlers in stateChangedSubscribers. Delegate combining
        /// accepts a null field, so the first add works. Removing a handler that was never added
        /// leaves the list unchanged.
        /// </summary>
        public event ItemGroupHandler StateChanged {
            add {
                stateChangedSubscribers += value;
            }
            remove {
                stateChangedSubscribers -= value;
            }
        }

        /// <summary>
        /// Null means no handlers are attached, so any code that raises the event must check for
        /// null first, or the invoke throws.
        /// </summary>
        private ItemGroupHandler stateChangedSubscribers = null;

        private System.Threading.TimerCallback timerCallback;
        private System.Threading.Timer pollTimer;
        private bool commFailed = false;
        private int lastStatus = 0;
        /// <summary>
        /// Read once per instance, when the field initializers run before the constructor body.
        /// </summary>
        private int pollIntervalMs = ResourceReader.ReadInt32(7121);
        private byte deviceAddress = 0;
        private int channelId = 0;
        private bool cancelled = false;
        /// <summary>
        /// Any nonzero resource value turns this on; zero leaves it off.
        /// </summary>
        private bool isEnhancedMode = ResourceReader.ReadInt32(7125) != 0;

        private System.ComponentModel.BackgroundWorker primaryWorker;
        private System.ComponentModel.BackgroundWorker secondaryWorker;
        private System.ComponentModel.BackgroundWorker monitorWorker;

        private SortedList<string, DataPoint> filteredEntries;
        private SortedList<string, DataPoint> groupedEntries;

        private List<TableItem> pendingMessages;

        private BlobReader blobReader;

        private static int instanceCount;
        private TableArchive microCom;
        private TableCache mondeoCom;

        /// <summary>
        /// List of Communication Handlers that are setup for this drive.
        /// </summary>
        private List<TableArchive> microCommunicationHandlers;

        /// <summary>
        /// Static, so one setting covers every loader in the process.
        /// </summary>
        private static bool debugEnabled = false;
        private static bool hmiDebugEnabled = false;


        /// <summary>
        /// Each record takes three resource integers. The third is cast to DriveInfoType, and a C#
        /// enum cast accepts any integer, so a value with no named member still gets through.
        /// </summary>
        private readonly static List<DriveInfoRecord> primaryDescriptors = new List<DriveInfoRecord>() {
            new DriveInfoRecord(ResourceReader.ReadInt32(7141), ResourceReader.ReadInt32(7145), (DriveInfoType)ResourceReader.ReadInt32(7149)),
            new DriveInfoRecord(ResourceReader.ReadInt32(7153), ResourceReader.ReadInt32(7157), (DriveInfoType)ResourceReader.ReadInt32(7161)),
            new DriveInfoRecord(ResourceReader.ReadInt32(7165), ResourceReader.ReadInt32(7169), (DriveInfoType)ResourceReader.ReadInt32(7173)),
            new DriveInfoRecord(ResourceReader.ReadInt32(7177), ResourceReader.ReadInt32(7181), (DriveInfoType)ResourceReader.ReadInt32(7185))
        };

        /// <summary>
        /// Built the same way as primaryDescriptors: four records, each from three consecutive
        /// resource reads.
        /// </summary>
        private readonly static List<DriveInfoRecord> secondaryDescriptors = new List<DriveInfoRecord>() {
            new DriveInfoRecord(ResourceReader.ReadInt32(7189), ResourceReader.ReadInt32(7193), (DriveInfoType)ResourceReader.ReadInt32(7197)),
            new DriveInfoRecord(ResourceReader.ReadInt32(7201), ResourceReader.ReadInt32(7205), (DriveInfoType)ResourceReader.ReadInt32(7209)),
            new DriveInfoRecord(ResourceReader.ReadInt32(7213), ResourceReader.ReadInt32(7217), (DriveInfoType)ResourceReader.ReadInt32(7221)),
            new DriveInfoRecord(ResourceReader.ReadInt32(7225), ResourceReader.ReadInt32(7229), (DriveInfoType)ResourceReader.ReadInt32(7233))
        };

        private readonly static List<DriveInfoRecord> tertiaryDescriptors = new List<DriveInfoRecord>() {
            new DriveInfoRecord(ResourceReader.ReadInt32(7237), ResourceReader.ReadInt32(7241), (DriveInfoType)ResourceReader.ReadInt32(7245)),
            new DriveInfoRecord(ResourceReader.ReadInt32(7249), ResourceReader.ReadInt32(7253), (DriveInfoType)ResourceReader.ReadInt32(7257)),
            new DriveInfoRecord(ResourceReader.ReadInt32(7261), ResourceReader.ReadInt32(7265), (DriveInfoType)ResourceReader.ReadInt32(7269)),
            new DriveInfoRecord(ResourceReader.ReadInt32(7273), ResourceReader.ReadInt32(7277), (DriveInfoType)ResourceReader.ReadInt32(7281))
        };

        private readonly static List<DriveInfoRecord> quaternaryDescriptors = new List<DriveInfoRecord>() {
            new DriveInfoRecord(ResourceReader.ReadInt32(7285), ResourceReader.ReadInt32(7289), (DriveInfoType)ResourceReader.ReadInt32(7293)),
            new DriveInfoRecord(ResourceReader.ReadInt32(7297), ResourceReader.ReadInt32(7301), (DriveInfoType)ResourceReader.ReadInt32(7305)),
            new DriveInfoRecord(ResourceReader.ReadInt32(7309), ResourceReader.ReadInt32(7313), (DriveInfoType)ResourceReader.ReadInt32(7317)),
            new DriveInfoRecord(ResourceReader.ReadInt32(7321), ResourceReader.ReadInt32(7325), (DriveInfoType)ResourceReader.ReadInt32(7329))
        };

        private readonly static List<DriveInfoRecord> quinaryDescriptors = new List<DriveInfoRecord>() {
            new DriveInfoRecord(ResourceReader.ReadInt32(7333), ResourceReader.ReadInt32(7337), (DriveInfoType)ResourceReader.ReadInt32(7341)),
            new DriveInfoRecord(ResourceReader.ReadInt32(7345), ResourceReader.ReadInt32(7349), (DriveInfoType)ResourceReader.ReadInt32(7353)),
            new DriveInfoRecord(ResourceReader.ReadInt32(7357), ResourceReader.ReadInt32(7361), (DriveInfoType)ResourceReader.ReadInt32(7365)),
            new DriveInfoRecord(ResourceReader.ReadInt32(7369), ResourceReader.ReadInt32(7373), (DriveInfoType)ResourceReader.ReadInt32(7377))
        };

        private readonly static List<DriveInfoRecord> senaryDescriptors = new List<DriveInfoRecord>() {
            new DriveInfoRecord(ResourceReader.ReadInt32(7381), ResourceReader.ReadInt32(7385), (DriveInfoType)ResourceReader.ReadInt32(7389)),
            new DriveInfoRecord(ResourceReader.ReadInt32(7393), ResourceReader.ReadInt32(7397), (DriveInfoType)ResourceReader.ReadInt32(7401)),
            new DriveInfoRecord(ResourceReader.ReadInt32(7405), ResourceReader.ReadInt32(7409), (DriveInfoType)ResourceReader.ReadInt32(7413)),
            new DriveInfoRecord(ResourceReader.ReadInt32(7417), ResourceReader.ReadInt32(7421), (DriveInfoType)ResourceReader.ReadInt32(7425))
        };

        /// <summary>
        /// Three variables, each built from three resource integers, shared by all instances.
        /// </summary>
        private readonly static List<DriveVariable> addresses = new List<DriveVariable>() {
            new DriveVariable(ResourceReader.ReadInt32(7429), ResourceReader.ReadInt32(7433), ResourceReader.ReadInt32(7437)),
            new DriveVariable(ResourceReader.ReadInt32(7441), ResourceReader.ReadInt32(7445), ResourceReader.ReadInt32(7449)),
            new DriveVariable(ResourceReader.ReadInt32(7453), ResourceReader.ReadInt32(7457), ResourceReader.ReadInt32(7461))
        };

        /// <summary>
        /// These static values are read once when the type initializes, so a later change to the
        /// resource has no effect on a running process.
        /// </summary>
        private static int firstIndex = ResourceReader.ReadInt32(7465);

        private static int retryDelay = ResourceReader.ReadInt32(7469);

        private static int shutdownDelay = ResourceReader.ReadInt32(7473);



        /// <summary>
        /// Returns dataSource, which the constructor sets to a TableCache. It does not return the
        /// DbSettings object kept in the protocol field.
        /// </summary>
        public IItemRepository Protocol {
            get {
                return dataSource;
            }
        }

        public TableArchive MicroCom {
            get {
                return microCom;
            }
            private set {
                microCom = value;
            }
        }

        public TableCache MondeoCom {
            get {
                return mondeoCom;
            }
            private set {
                mondeoCom = value;
            }
        }

        /// <summary>
        /// List of Communication Handlers that are setup for this drive.
        /// </summary>
        public List<TableArchive> MicroCommunicationHandlers {
            get {
                return microCommunicationHandlers;
            }
            private set {
                microCommunicationHandlers = value;
            }
        }

        public static bool Debug {
            get {
                return debugEnabled;
            }
            set {
                debugEnabled = value;
            }
        }

        public static bool HMIDebug {
            get {
                return hmiDebugEnabled;
            }
            set {
                hmiDebugEnabled = value;
            }
        }

        private static ReadState globalState = new ReadState();
        /// <summary>
        /// The setter swaps the shared instance for all loaders. Loaders that already exist have
        /// read its values in their constructors and do not pick up the change.
        /// </summary>
        public static ReadState GlobalState {
            get {
                return globalState;
            }
            set {
                globalState = value;
            }
        }

        public DriveItemLoader(GalbeVan.Drive parentDrive, GalbeVan.CommunicationManager communicationManager, int sourceChannel) {
            drive = parentDrive;
            channelId = sourceChannel;

            // Starts empty so readers of MicroCommunicationHandlers never see null.
            MicroCommunicationHandlers = new List<TableArchive>();

            timerCallback = new TimerCallback(AdvanceProgress);
            // A Timer built from only a callback has infinite due time and period, so it stays
            // idle until Change is called.
            pollTimer = new System.Threading.Timer(timerCallback);
            // Change sets the first delay and the repeat interval from resource values.
            // AdvanceProgress then runs on thread-pool threads, separate from the caller of this
            // constructor.
            var timerStarted = pollTimer.Change(ResourceReader.ReadInt32(7129), ResourceReader.ReadInt32(7133));

            communicationObject = communicationManager.CommunicationObject;
            // CommunicationTimeout is nullable. When it has a value, that value is passed to
            // DbSettings; otherwise the one-argument constructor is used.
            if (drive.CommunicationTimeout != null) {
                protocol = new DbSettings(communicationManager.CommunicationObject, drive.CommunicationTimeout.Value);
            } else {
                protocol = new DbSettings(communicationManager.CommunicationObject);
            }
            // Attached before the repository is built, so faults raised while the repository is
            // set up or used are already logged.
            protocol.Fault += LogProtocolResult;

            int id = ResourceReader.ReadInt32(7137);
            // The version id from the drive's device info is parsed into id, which is passed to
            // the TableCache with the source channel.
            int.TryParse(drive.CommunicationSettings.DeviceInfo.MondeoVersionInfos.VersionId, out id);
            // The repository is built on the same protocol object, so it shares that object's
            // channel and its Fault logging.
            dataSource = new TableCache(protocol, sourceChannel, id);

            // Only DriveDataSource channels get line settings and handlers. Any other channel type
            // is used as it is.
            if (communicationManager.CommunicationObject is DriveDataSource) {
                var driveSource = communicationManager.CommunicationObject as DriveDataSource;
                // GlobalState's fields are mapped as shown: Length to Handshake, Flags to
                // DataBits, Start to Parity.
                driveSource.Handshake = globalState.Length;
                driveSource.DataBits = globalState.Flags;
                driveSource.Parity = globalState.Start;
                // Each subscription makes the channel hold a reference to this loader. Status,
                // event, error and monitor value changes from the channel then reach this loader's
                // handlers.
                driveSource.StatusReceived += HandleHmiStatus;
                driveSource.EventReceived += HandleHmiEvent;
                driveSource.ErrorOccurred += LogHmiMessage;
                driveSource.Monitor.ValueChanged += new ValueChangedHandler(LogInfo);
            }

        }
    }
}
