/*
 * DctFolder is a tree node that carries a package reference, flags parsed from an attribute
 * string, and settable references to tables, variables, language data and config sources. The
 * constructor stores the name, host, expanded state and read-only flag, then runs ParseAttributes,
 * which sets flags and the ordinal from the string. CollectFolders walks Children recursively,
 * while PositionInParent and IsLastSibling scan the parent's Children and count only DctFolder
 * siblings. HasPayload and PayloadBytes both depend on whether SealedHolder25.Apply or
 * SharedHolder49.Apply returns an object for this folder.
 */
using System.Collections.Generic;

namespace Core
{
	public class DctFolder : ConfigNode
	{
		private PackageConfiguration resourceHost;

		private List<FileEntry> children2 = new List<FileEntry>();

		private bool isReadOnly;

		/// <summary>
		/// isHidden and isTemporary start with values read from Constants, and ParseAttributes may
		/// overwrite them afterwards.
		/// </summary>
		private bool isHidden = Constants.GetInt(1300) != 0;

		private bool isSystem;

		private bool isTemporary = Constants.GetInt(1304) != 0;

		private bool isMatched;

		private bool isFound;

		private int ordinal;

		private bool isExpanded;

		private bool uiGroup;

		private List<ObjectEntry> dctTables;

		private ConfigSource variables;

		private Dictionary<int, MessageEntry> dctLanguages;

		private ConfigSource dctLanguageLinkFile;

		private ConfigSource infofile;

		private VariableSet globalVariables;

		private VariableSet globalScales;

		private ConfigSource dctDefineVdbFile;

		private RecordTable dctMicroAppIdFile;

		public DctFolder(string name, PackageConfiguration package, bool readOnly, string attributes)
		{
			Name = name;
			ResourceHost = package;
			IsExpanded = Constants.GetInt(1308) != 0;
			isReadOnly = readOnly;
			ParseAttributes(attributes);
		}

		/// <summary>
		/// Each test passes Koi.Invoke(attributes) and a key to SealedHolder63.Invoke, and the
		/// tests are independent, so one string can set several flags.
		/// </summary>
		private void ParseAttributes(string attributes)
		{
			if (SealedHolder63.Invoke(Koi.Invoke(attributes), Messages.GetString(3158)))
			{
				isHidden = Constants.GetInt(1208) != 0;
			}
			if (SealedHolder63.Invoke(Koi.Invoke(attributes), Messages.GetString(3177)))
			{
				isSystem = Constants.GetInt(1212) != 0;
			}
			if (SealedHolder63.Invoke(Koi.Invoke(attributes), Messages.GetString(3190)))
			{
				isTemporary = Constants.GetInt(1216) != 0;
			}
			if (SealedHolder63.Invoke(Koi.Invoke(attributes), Messages.GetString(3207)))
			{
				MesaHolder.Apply(this, Constants.GetInt(1220) != 0);
			}
			if (SealedHolder63.Invoke(Koi.Invoke(attributes), OrdinalKey))
			{
				// The separator array's length, the slot filled and its character all come from
				// Constants, as do the loop's start index and step.
				char[] separator = new char[Constants.GetInt(1224)];
				separator[Constants.GetInt(1228)] = (char)Constants.GetInt(1232);
				string[] array = attributes.Split(separator);
				for (int i = Constants.GetInt(1236); i < array.Length; i += Constants.GetInt(1256))
				{
					string part = array[i];
					// The first piece that passes the OrdinalKey test has that key removed; if the
					// rest also passes the test for message 3218, that text is removed too and
					// isFound is set.
					if (SealedHolder63.Invoke(Koi.Invoke(part), OrdinalKey))
					{
						string value = Koi.Invoke(part).Replace(OrdinalKey, "");
						isMatched = Constants.GetInt(1240) != 0;
						if (SealedHolder63.Invoke(Koi.Invoke(value), Messages.GetString(3218)))
						{
							value = Koi.Invoke(value).Replace(Messages.GetString(3218), "");
							isFound = Constants.GetInt(1244) != 0;
						}
						// int.TryParse writes straight into ordinal. On success the loop stops and
						// the flags stay as set. On failure, ordinal becomes 0, both flags are
						// reset from Constants and the method returns.
						if (int.TryParse(value, out ordinal))
						{
							break;
						}
						isMatched = Constants.GetInt(1248) != 0;
						isFound = Constants.GetInt(1252) != 0;
						return;
					}
				}
			}
		}

		/// <summary>
		/// Only the node's Parent and this folder's childNodes are updated here.
		/// </summary>
		public override void AttachTo(ConfigNode node)
		{
			node.Parent = this;
			childNodes.Add(node);
		}

		/// <summary>
		/// Only direct Children are checked, so entries held in Children2 do not count. The scan
		/// stops at the first FileEntry.
		/// </summary>
		private bool ContainsFile()
		{
			foreach (ConfigNode item in Children)
			{
				if (item is FileEntry)
				{
					return Constants.GetInt(1260) != 0;
				}
			}
			return Constants.GetInt(1264) != 0;
		}

		/// <summary>
		/// This is a pre-order walk, so a folder is added before its descendants. Folders without a
		/// payload are skipped but their subfolders are still visited.
		/// </summary>
		public void CollectFolders(ref List<DctFolder> folders)
		{
			if (HasPayload)
			{
				folders.Add(this);
			}
			foreach (ConfigNode item2 in Children.FindAll((ConfigNode node) => node is DctFolder))
			{
				DctFolder item = (DctFolder)item2;
				item.CollectFolders(ref folders);
			}
		}

		public int ResolvedCount
		{
			get
			{
				// The Constants default survives only when ResourceHost is null. A non-numeric
				// PackageName makes TryParse leave 0, while a name of "12" gives 12.
				int result = Constants.GetInt(1268);
				if (ResourceHost != null)
				{
					int.TryParse(ResourceHost.PackageName, out result);
				}
				return result;
			}
		}

		public bool HasFiles
		{
			get
			{
				return ContainsFile();
			}
		}

		public PackageConfiguration ResourceHost
		{
			get
			{
				return resourceHost;
			}
			set
			{
				resourceHost = value;
			}
		}

		public List<FileEntry> Children2
		{
			get
			{
				return children2;
			}
			set
			{
				children2 = value;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return isReadOnly;
			}
		}

		public bool IsSystem
		{
			get
			{
				return isSystem;
			}
		}

		public bool IsHidden
		{
			get
			{
				return isHidden;
			}
		}

		public bool IsMatched
		{
			get
			{
				return isMatched;
			}
		}

		public bool IsFound
		{
			get
			{
				return isFound;
			}
		}

		public int Ordinal
		{
			get
			{
				return ordinal;
			}
		}

		public bool IsTemporary
		{
			get
			{
				return isTemporary;
			}
		}

		public bool IsExpanded
		{
			get
			{
				return isExpanded;
			}
			set
			{
				isExpanded = value;
			}
		}

		public bool UiGroup
		{
			get
			{
				return uiGroup;
			}
			private set
			{
				uiGroup = value;
			}
		}

		public int PositionInParent
		{
			get
			{
				// This counts DctFolder siblings up to and including this one, adding the
				// Constants step for each. With children [FileEntry, folder A, this], the step is
				// added twice.
				int num = Constants.GetInt(1272);
				if (Parent != null)
				{
					foreach (ConfigNode item in Parent.Children)
					{
						if (item is DctFolder)
						{
							num += Constants.GetInt(1276);
							if (item == this)
							{
								break;
							}
						}
					}
					return num;
				}
				return num;
			}
		}

		public bool IsLastSibling
		{
			get
			{
				bool result = Constants.GetInt(1280) != 0;
				if (Parent != null)
				{
					// Every DctFolder sibling overwrites result, so the value reflects whether the
					// last folder seen is this one. Non-folder children after it have no effect.
					foreach (ConfigNode item in Parent.Children)
					{
						if (item is DctFolder)
						{
							result = ((item == this) ? (Constants.GetInt(1284) != 0) : (Constants.GetInt(1288) != 0));
						}
					}
					return result;
				}
				return result;
			}
		}

		public List<ObjectEntry> DCTTables
		{
			get
			{
				return dctTables;
			}
			set
			{
				dctTables = value;
			}
		}

		public ConfigSource Variables
		{
			get
			{
				return variables;
			}
			set
			{
				variables = value;
			}
		}

		public Dictionary<int, MessageEntry> DCTLanguages
		{
			get
			{
				return dctLanguages;
			}
			set
			{
				dctLanguages = value;
			}
		}

		public ConfigSource DCTLanguageLinkFile
		{
			get
			{
				return dctLanguageLinkFile;
			}
			set
			{
				dctLanguageLinkFile = value;
			}
		}

		public ConfigSource Infofile
		{
			get
			{
				return infofile;
			}
			set
			{
				infofile = value;
			}
		}

		public VariableSet GlobalVariables
		{
			get
			{
				return globalVariables;
			}
			set
			{
				globalVariables = value;
			}
		}

		public VariableSet GlobalScales
		{
			get
			{
				return globalScales;
			}
			set
			{
				globalScales = value;
			}
		}

		public ConfigSource DCTDefineVDBFile
		{
			get
			{
				return dctDefineVdbFile;
			}
			set
			{
				dctDefineVdbFile = value;
			}
		}

		public RecordTable DCTMicroAppIDFile
		{
			get
			{
				return dctMicroAppIdFile;
			}
			set
			{
				dctMicroAppIdFile = value;
			}
		}

		public bool HasPayload
		{
			get
			{
				// Either object being non-null is enough, so this matches the cases where
				// PayloadBytes returns a digest.
				if (SealedHolder25.Apply(this) != null || SharedHolder49.Apply(this) != null)
				{
					return Constants.GetInt(1292) != 0;
				}
				return Constants.GetInt(1296) != 0;
			}
		}

		public byte[] PayloadBytes
		{
			get
			{
				// SealedHolder25 takes precedence, and Apply is called again to fetch the object.
				// The result is null when neither call returns an object.
				if (SealedHolder25.Apply(this) != null)
				{
					return SealedHolder25.Apply(this).ComputeDigest();
				}
				if (SharedHolder49.Apply(this) != null)
				{
					return SharedHolder49.Apply(this).ComputeDigest();
				}
				return null;
			}
		}

		/// <summary>
		/// The key is read from Messages once per type and shared by all instances in
		/// ParseAttributes.
		/// </summary>
		private static readonly string OrdinalKey = Messages.GetString(3221);
	}
}
