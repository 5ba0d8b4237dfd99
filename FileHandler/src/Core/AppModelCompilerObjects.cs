namespace Core
{
    public class ObjectEntry
    {
        private int tableNo;
        private int moduleNo;
        private RecordTable vbnFile;
        private ConfigSource vdbFile;
        private string name;

        /// <summary>
        /// Sets VBNFile and leaves VDBFile null, so code reading an entry built here must check
        /// VBNFile before VDBFile.
        /// </summary>
        public ObjectEntry( int anTableNo, int anModuleNo, RecordTable aoVbnFile, string asName )
        {
            // Each assignment goes through a plain setter with no checks, so negative numbers,
            // null sources and a null name are all stored as given.
            this.TableNo = anTableNo;
            this.ModuleNo = anModuleNo;
            this.VBNFile = aoVbnFile;
            this.Name = asName;
        }

        /// <summary>
        /// Sets VDBFile and leaves VBNFile null; the overloads differ only in which source field
        /// they fill, and either can be reassigned later through its setter.
        /// </summary>
        public ObjectEntry( int anTableNo, int anModuleNo, ConfigSource aoVdbFile, string asName )
        {
            this.TableNo = anTableNo;
            this.ModuleNo = anModuleNo;
            this.VDBFile = aoVdbFile;
            this.Name = asName;
        }

        public int TableNo
        {
            get
            {
                return tableNo;
            }
            set
            {
                tableNo = value;
            }
        }

        public int ModuleNo
        {
            get
            {
                return moduleNo;
            }
            set
            {
                moduleNo = value;
            }
        }

        /// <summary>
        /// Null when the entry came from the ConfigSource constructor and nothing assigned it
        /// afterwards.
        /// </summary>
        public RecordTable VBNFile
        {
            get
            {
                return vbnFile;
            }
            set
            {
                vbnFile = value;
            }
        }

        /// <summary>
        /// Null when the entry came from the RecordTable constructor and nothing assigned it
        /// afterwards.
        /// </summary>
        public ConfigSource VDBFile
        {
            get
            {
                return vdbFile;
            }
            set
            {
                vdbFile = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
    }

    public class MessageEntry
    {
        private int number;
        private ConfigSource textFile;
        /// <summary>
        /// No constructor takes this value, so it stays null until HelpTextFile is assigned.
        /// </summary>
        private ConfigSource helpTextFile;

        /// <summary>
        /// Fills Number and TextFile only; HelpTextFile must be set separately after construction.
        /// </summary>
        public MessageEntry( int anNumber, ConfigSource aoTextFile )
        {
            this.Number = anNumber;
            this.TextFile = aoTextFile;
        }

        public int Number
        {
            get
            {
                return number;
            }
            set
            {
                number = value;
            }
        }

        public ConfigSource TextFile
        {
            get
            {
                return textFile;
            }
            set
            {
                textFile = value;
            }
        }

        /// <summary>
        /// Callers should expect null here whenever no help text was attached after construction.
        /// </summary>
        public ConfigSource HelpTextFile
        {
            get
            {
                return helpTextFile;
            }
            set
            {
                helpTextFile = value;
            }
        }
    }
}
