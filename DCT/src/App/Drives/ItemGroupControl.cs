/*
 * Shows an item group's name in the template's LlpTextBlock and holds its links to a SignalBlock
 * and an InputLineBlock.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using GalbeVan;
using System.Printing;
using System.Windows.Xps.Packaging;

namespace App.Drives
{
	public class ItemGroupControl : BlockControlBase
	{
		#region Fields

		private GalbeVan.ItemGroup fItemGroup;
		private SignalBlock fGear;
		private InputLineBlock fLLPInputBlock;

		#endregion

		#region Construction / Destruction

		public ItemGroupControl()
		{
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Item Eigenschaft setzen
		/// </summary>
		/// <param name="itemGroup"></param>
		public void ShowGroupName(GalbeVan.ItemGroup itemGroup)
		{
			// Needs the template applied, or FindName finds nothing.
			fItemGroup = itemGroup;
			TextBlock heading = (TextBlock)base.Template.FindName("LlpTextBlock", this);
				heading.Text = itemGroup.GroupName;
		}

		#endregion

		#region Eigenschaften

		public GalbeVan.ItemGroup Group
		{
			get
			{
				return fItemGroup;
			}
		}

		public InputLineBlock LLPInputBlock
		{
			get
			{
				return fLLPInputBlock;
			}

			set
			{
				fLLPInputBlock = value;
			}
		}

		/// <summary>
		/// LLPInputBlock must be set before this setter runs, since it writes SignBehind, which is
		/// true exactly when a signal block is attached.
		/// </summary>
		public SignalBlock SignalBlock
		{
			set
			{
				fGear = value;

				if (fGear == null)
				{
					LLPInputBlock.SignBehind = false;
				}
				else
				{
					LLPInputBlock.SignBehind = true;
				}
			}
			get
			{
				return fGear;
			}
		}

		#endregion
	}
}
