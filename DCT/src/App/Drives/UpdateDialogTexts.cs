/*
 * Holds thirteen display strings, each in a read/write property backed by a private field. The
 * constructor that takes a LanguageManager reads an ID from StringPool for each property and
 * stores whatever GetValueFromLanguageFileByID returns for that ID. The parameterless constructor
 * stores StringPool strings directly, with no language-file lookup. Callers can overwrite any text
 * after construction through the setters.
 */
namespace App.Drives
{
	public class UpdateDialogTexts
	{
		/// <summary>
		/// localization is used on the first statement, so a null argument throws before any
		/// property is set. Each property gets its own pool ID, and the language file's value for
		/// that ID is stored as is.
		/// </summary>
		public UpdateDialogTexts(DCT.LanguageManager localization)
		{
			this.OkTxt = localization.GetValueFromLanguageFileByID(StringPool.ReadString(5750));
			this.CancelTxt = localization.GetValueFromLanguageFileByID(StringPool.ReadString(14948));
			this.UpdateCountTxt = localization.GetValueFromLanguageFileByID(StringPool.ReadString(91693));
			this.UpdateSizeTxt = localization.GetValueFromLanguageFileByID(StringPool.ReadString(91730));
			this.UpdateTxt = localization.GetValueFromLanguageFileByID(StringPool.ReadString(91767));
			this.UpdateNameTxt = localization.GetValueFromLanguageFileByID(StringPool.ReadString(91804));
			this.TitleTxt = localization.GetValueFromLanguageFileByID(StringPool.ReadString(91841));
			this.LangUpdateTxt = localization.GetValueFromLanguageFileByID(StringPool.ReadString(91878));
			this.SupportUpdateTxt = localization.GetValueFromLanguageFileByID(StringPool.ReadString(91915));
			this.Status1 = localization.GetValueFromLanguageFileByID(StringPool.ReadString(91952));
			this.Status2 = localization.GetValueFromLanguageFileByID(StringPool.ReadString(91989));
			this.Status3 = localization.GetValueFromLanguageFileByID(StringPool.ReadString(92026));
			this.Status4 = localization.GetValueFromLanguageFileByID(StringPool.ReadString(92063));
		}

		/// <summary>
		/// Reads different StringPool entries than the other constructor and stores them unchanged,
		/// so these texts do not depend on any loaded language file.
		/// </summary>
		public UpdateDialogTexts()
		{
			this.OkTxt = StringPool.ReadString(2258);
			this.CancelTxt = StringPool.ReadString(92100);
			this.UpdateCountTxt = StringPool.ReadString(92113);
			this.UpdateSizeTxt = StringPool.ReadString(92124);
			this.UpdateTxt = StringPool.ReadString(92133);
			this.UpdateNameTxt = StringPool.ReadString(2409);
			this.TitleTxt = StringPool.ReadString(92146);
			this.LangUpdateTxt = StringPool.ReadString(92201);
			this.SupportUpdateTxt = StringPool.ReadString(92232);
			this.Status1 = StringPool.ReadString(92265);
			this.Status2 = StringPool.ReadString(92302);
			this.Status3 = StringPool.ReadString(92363);
			this.Status4 = StringPool.ReadString(92416);
		}
		/// <summary>
		/// Backing fields start as null, but both constructors assign all thirteen of them before
		/// returning.
		/// </summary>
		private string okTxt;
		private string cancelTxt;
		private string updateCountTxt;
		private string updateSizeTxt;
		private string updateTxt;
		private string updateNameTxt;
		private string titleTxt;
		private string langUpdateTxt;
		private string supportUpdateTxt;
		/// <summary>
		/// The four status texts are numbered only; nothing in this class links them to a
		/// particular state or order.
		/// </summary>
		private string status1;
		private string status2;
		private string status3;
		private string status4;
		/// <summary>
		/// Every property is a plain pass-through with no checks, so any value, including null or
		/// empty, is stored and returned unchanged.
		/// </summary>
		public string OkTxt
		{
			get
			{
				return this.okTxt;
			}
			set
			{
				this.okTxt = value;
			}
		}

		public string CancelTxt
		{
			get
			{
				return this.cancelTxt;
			}
			set
			{
				this.cancelTxt = value;
			}
		}

		public string UpdateCountTxt
		{
			get
			{
				return this.updateCountTxt;
			}
			set
			{
				this.updateCountTxt = value;
			}
		}

		public string UpdateSizeTxt
		{
			get
			{
				return this.updateSizeTxt;
			}
			set
			{
				this.updateSizeTxt = value;
			}
		}

		public string UpdateTxt
		{
			get
			{
				return this.updateTxt;
			}
			set
			{
				this.updateTxt = value;
			}
		}

		public string UpdateNameTxt
		{
			get
			{
				return this.updateNameTxt;
			}
			set
			{
				this.updateNameTxt = value;
			}
		}

		public string TitleTxt
		{
			get
			{
				return this.titleTxt;
			}
			set
			{
				this.titleTxt = value;
			}
		}

		public string LangUpdateTxt
		{
			get
			{
				return this.langUpdateTxt;
			}
			set
			{
				this.langUpdateTxt = value;
			}
		}

		public string SupportUpdateTxt
		{
			get
			{
				return this.supportUpdateTxt;
			}
			set
			{
				this.supportUpdateTxt = value;
			}
		}

		public string Status1
		{
			get
			{
				return this.status1;
			}
			set
			{
				this.status1 = value;
			}
		}

		public string Status2
		{
			get
			{
				return this.status2;
			}
			set
			{
				this.status2 = value;
			}
		}

		public string Status3
		{
			get
			{
				return this.status3;
			}
			set
			{
				this.status3 = value;
			}
		}

		public string Status4
		{
			get
			{
				return this.status4;
			}
			set
			{
				this.status4 = value;
			}
		}
	}
}
