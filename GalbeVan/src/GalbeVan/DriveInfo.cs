/*
 * Models drive information as a tree in which DriveInfoGroup nodes hold child groups and
 * DriveInfoItem leaves. Each item carries a value, a CommUtils.clsMtr and ready/failed state.
 * DriveInfoManager owns the root group created by Init and reaches items by flattening the tree
 * depth-first. It uses that flattening to look items up by MTR ID, to decide overall readiness and
 * to write the tree as tab-indented UTF-8 text. Items become ready when their Value or
 * FailedToRead is set, and each such change raises PropertyChanged. Init must run before
 * DriveInfos, GetDriveInfo or IsReady, because they dereference the root group.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;

namespace GalbeVan
{
	public class DriveInfoManager
	{
		private DriveInfoGroup m_rootDriveInfoGroup = null;
		private string m_sNotAvaiableText = string.Empty;


		public DriveInfoManager()
		{

		}

		/// <summary>
		/// An empty tree counts as ready. A single item still waiting for a Value or FailedToRead
		/// keeps the manager not ready.
		/// </summary>
		private bool IsDriveInfoReady()
		{
			foreach(DriveInfoItem info in DriveInfos)
			{
				if (!info.IsReady)
				{
					return false;
				}
			}

			return true;
		}
		
		public void Init(string name)
		{
			Init(name, string.Empty);
		}

		/// <summary>
		/// Replaces any earlier tree with a new, empty root that uses name as both Name and UIText.
		/// </summary>
		public void Init(string name, string sNotAvaiableText)
		{
			m_rootDriveInfoGroup = new DriveInfoGroup(name, name);
			m_sNotAvaiableText = sNotAvaiableText;
		}

		/// <summary>
		/// Searches the flattened tree depth-first and returns the first item whose MTR.ID matches;
		/// no match throws.
		/// </summary>
		public DriveInfoItem GetDriveInfo(int id)
		{
			foreach (DriveInfoItem info in DriveInfos)
			{
				if (info.MTR.ID == id)
				{
					return info;
				}
			}

			throw new Exception("DriveInfo, id " + id.ToString() + " not found.");
		}

		/// <summary>
		/// Rebuilt by walking the tree on every read, so adding to the returned list does not
		/// change the tree.
		/// </summary>
		public List<DriveInfoItem> DriveInfos
		{
			get
			{
				return m_rootDriveInfoGroup.GetAllInfos();
			}
		}

		/// <summary>
		/// Overwrites any file at filePath. With no root group the file is still created, empty.
		/// </summary>
		public void Save(string filePath)
		{
			StringBuilder sb = new StringBuilder();
			if (m_rootDriveInfoGroup != null)
			{
				WriteFile(ref sb, m_rootDriveInfoGroup, 0, true, true);
			}

			TextWriter tw = new StreamWriter(filePath, false, Encoding.UTF8);
			tw.Write(sb.ToString());
			tw.Flush();
			tw.Close();
		}

		/// <summary>
		/// Writes the group heading at depth level, its items at the same depth and its child
		/// groups one tab deeper, then a blank line, all in child order. For example, root Drive
		/// holding item Serial with value 123 and then an empty group Power writes Drive, then
		/// Serial: 123, then a tab and Power: with the not-available text, then two blank lines.
		/// </summary>
		private void WriteFile(ref StringBuilder sb, DriveInfoGroup group, int level, bool bHideEmptyChildrens, bool bPrintNotAvaiableEmptyGroups)
		{
			string lineString = string.Empty;
			if (group.UIText.Equals(group.Name))
			{
				lineString = group.UIText;
			}
			else
			{
				lineString = string.Format("{0} - {1}", group.Name, group.UIText);
			}

			AddTabs(ref sb, level);
			if (bPrintNotAvaiableEmptyGroups && !group.ContainsVisibleElements())
			{
				sb.AppendLine(lineString + ": " + m_sNotAvaiableText);
			}
			else
			{
				sb.AppendLine(lineString);
			}
			
			foreach (DriveInfoElement element in group.Children)
			{
				if (element is DriveInfoGroup)
				{
					level = level + 1;
					WriteFile(ref sb, element as DriveInfoGroup, level, bHideEmptyChildrens, bPrintNotAvaiableEmptyGroups);
					level = level - 1;
				}
				else
				{
					// A group with nothing visible prints none of its items. Otherwise, with empty
					// values hidden, an item is printed whenever its Value is non-empty, even if
					// FailedToRead was set.
					if (group.ContainsVisibleElements())
					{
						if (element.UIText.Equals(element.Name))
						{
							lineString = element.UIText;
						}
						else
						{
							lineString = string.Format("{0} - {1}", element.Name, element.UIText);
						}

						if (!bHideEmptyChildrens)
						{
							AddTabs(ref sb, level);
							sb.AppendLine(lineString + ": " + element.Value);
						}
						else if (!string.IsNullOrEmpty(element.Value))
						{
							AddTabs(ref sb, level);
							sb.AppendLine(lineString + ": " + element.Value);
						}
					}
				}
			}
			sb.AppendLine();
		}

		private void AddTabs(ref StringBuilder sb, int level)
		{
			for (int i = 0; i < level; i++)
			{
				sb.Append("\t");
			}
		}
		
		public DriveInfoGroup RootDriveInfoGroup
		{
			get
			{
				return m_rootDriveInfoGroup;
			}
		}

		public bool IsReady
		{
			get
			{
				return IsDriveInfoReady();
			}
		}
	}
	
	
	
	#region DriveInfoComponents

	/// <summary>
	/// Abstract class
	/// </summary>
	public abstract class DriveInfoElement : INotifyPropertyChanged
	{
		/// <summary>
		/// Backing delegate for PropertyChanged; add and remove lock the instance.
		/// </summary>
		private PropertyChangedEventHandler am;
		protected List<DriveInfoElement> m_children = null;
		private DriveInfoElement m_parent = null;

		public DriveInfoElement(string name, string UItext)
		{
			this.UIText = UItext;
			this.Name = name;
			m_children = new List<DriveInfoElement>();
			m_parent = null;
		}
		
		public string UIText
		{
			get;
			private set;
		}

		public string Name
		{
			get;
			private set;
		}

		/// <summary>
		/// Groups keep this default, so their Value is empty and assignments to it are ignored.
		/// </summary>
		public virtual string Value
		{
			get
			{
				return string.Empty;
			}
			set
			{
			}
		}

		public DriveInfoElement Parent
		{
			get
			{
				return m_parent;
			}

			set
			{
				m_parent = value;
			}
		}

		public List<DriveInfoElement> Children
		{
			get
			{
				return m_children;
			}
		}
		
		// Interface code block
		public event PropertyChangedEventHandler PropertyChanged
		{
			[MethodImpl( MethodImplOptions.Synchronized )]
			add
			{
				this.am += value;
			}

			[MethodImpl( MethodImplOptions.Synchronized )]
			remove
			{
				this.am -= value;
			}
		}

		protected void NotifyPropertyChanged( string name )
		{
			if (this.am != null) {
				this.am( this, new PropertyChangedEventArgs( name ) );
			}
		}
	}

	public class DriveInfoGroup : DriveInfoElement
	{
		public DriveInfoGroup(string name, string UItext) : base(name, UItext)
		{

		}

		public DriveInfoGroup(string UItext) : this(UItext, UItext)
		{
		}
		
		/// <summary>
		/// Any other element type is ignored without error. The element's Parent becomes this
		/// group, but it is not removed from an earlier parent's children.
		/// </summary>
		public void AddElement(DriveInfoElement element)
		{
			if (element is DriveInfoGroup || element is DriveInfoItem)
			{
				element.Parent = this;
				m_children.Add(element);
			}
		}

		public List<DriveInfoItem> GetAllInfos()
		{
			List<DriveInfoItem> returnList = new List<DriveInfoItem>();

			AddInfosToList(this, ref returnList);

			return returnList;

		}

		/// <summary>
		/// Works depth-first in child order: each child group is expanded in place before the next
		/// sibling.
		/// </summary>
		public void AddInfosToList(DriveInfoGroup group, ref List<DriveInfoItem> infos)
		{
			foreach (DriveInfoElement element in group.Children)
			{
				if (element is DriveInfoItem)
				{
					infos.Add(element as DriveInfoItem);
				}
				else
				{
					AddInfosToList(element as DriveInfoGroup, ref infos);
				}
			}
		}

		/// <summary>
		/// Recursive: true when any item at any depth below has FailedToRead false, which also
		/// requires a non-empty Value.
		/// </summary>
		public bool ContainsVisibleElements()
		{
			foreach(DriveInfoElement element in Children)
			{
				if (element is DriveInfoItem)
				{
					if ((element as DriveInfoItem).FailedToRead)
					{ 
						// not visible and do not count
					}
					else
					{
						return true;
					}
				}
				else
				{
					if (element is DriveInfoGroup && (element as DriveInfoGroup).ContainsVisibleElements())
						return true;
				}
			}

			return false;
		}
	}


	public class DriveInfoItem : DriveInfoElement
	{
		public enum DriveInfoItemType
		{
			Normal,
			// The name the DCT views use for Normal.
			STANDARD = Normal,
			SLOTC_Name,
			SLOTC_Serial,
			SLOTD_Name,
			SLOTD_Serial,
			SLOTE_Name,
			SLOTE_Serial,
			CONTROL_BoardLabel,
			CONTROL_ModuleLabel,
			CONTROL_ProductLabel,
			POWER1_BoardLabel,
			POWER1_ModuleLabel,
			POWER1_ProductLabel,
			POWER1_FreqConverterProductLabel,
			MONDEO_ENGINEERING_SW_VERSION,
			MONDEO_ENGINEERING_SW_SERIAL_NUMBER,
			MONDEO_ADDITIONAL_SW_VERSION,
			MONDEO_ADDITIONAL_SW_SERIAL_NUMBER,
			MONDEO_COMPLETE_DEVICE_SERIALNUMBER
		};

		private DriveInfoItemType m_type = DriveInfoItemType.Normal;
		private CommUtils.clsMtr m_mtr = null;
		private bool m_update = false;
		private bool m_ready = false;
		private bool m_failedToRead = false;
		private string m_value = string.Empty;

		public DriveInfoItem(string name, string UItext, string value, CommUtils.clsMtr mtr, bool update) : base(name, UItext)
		{
			m_value = value;
			m_mtr = mtr;
			m_update = update;

			if (mtr is CommUtils.clsID && mtr.ID <= 0) { 
				//Special case; ID 0 is CHECKSUM
				m_ready = true;
			}
		}

		public DriveInfoItem(string UItext, string value, CommUtils.clsMtr mtr, bool update) : this(UItext, UItext, value, mtr, update)
		{
		}

		public DriveInfoItem(string UItext, string value, CommUtils.clsMtr mtr, bool update, DriveInfoItemType type) : this(UItext, UItext, value, mtr, update, type)
		{
		}

		public DriveInfoItem(string name, string UItext, string value, CommUtils.clsMtr mtr, bool update, DriveInfoItemType type) : this(name, UItext, value, mtr, update)
		{
			m_type = type;
			// Typed items start not ready even for a clsID with ID at or below zero, so they stay
			// pending until a value or failure is recorded.
			if(m_type != DriveInfoItemType.Normal)
			{
				m_ready = false;
			}
		}
		
		public override string Value
		{
			get
			{
				return m_value;
			}
			set
			{
				// Any assignment, even an empty string, marks the item ready before listeners are
				// notified.
				m_ready = true;
				m_value = value;
				NotifyPropertyChanged("Value");
			}
		}

		public DriveInfoItemType Type
		{
			get
			{
				return m_type;
			}
		}

		public CommUtils.clsMtr MTR
		{
			get
			{
				return m_mtr;
			}
		}

		public bool Update
		{
			get
			{
				return m_update;
			}
		}

		public bool IsReady
		{
			get
			{
				return m_ready;
			}
		}

		public bool FailedToRead
		{
			get
			{
				// An empty value counts as failed whatever the flag holds.
				if (Value.Equals(string.Empty))
				{
					return true;
				}
				
				return m_failedToRead;
			}
			set
			{
				// Recording either outcome marks the item ready.
				m_ready = true;
				m_failedToRead = value;
				NotifyPropertyChanged("FailedToRead");
			}
		}
	}
	#endregion
}
