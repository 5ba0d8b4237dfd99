/*
 * Shows a WPF dialog that lists print views, lets the user choose which to print and edit their
 * comments, and hands the chosen PrintOptions back to the caller. The constructor wraps each
 * PrintOptions in a PrintViewWM, and the window binds to itself through DataContext. A shared
 * comment and its on/off flag are pushed into every wrapper when they change. After the dialog
 * closes, ViewsToPrint writes the shared comment into the models if it is enabled and returns only
 * the models marked for printing. Label and button texts come from the localization manager, with
 * a fallback string when a lookup yields nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using Expression = System.Linq.Expressions.Expression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DCT.PrintViews;

namespace App.Drives
{
	public partial class PrintCommentDialog : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Backing value of CommonCommentEnabled; changing it through the property also rewrites
		/// the flags on every view.
		/// </summary>
		private bool commonCommentEnabled;

		private string commonComment;

		/// <summary>
		/// Stays null when the parameterless constructor is used, so every text property then
		/// returns its fallback.
		/// </summary>
		private LocalizationManager localization;

		private ObservableCollection<PrintViewWM> printViews;

		public bool CommonCommentEnabled
		{
			get
			{
				return this.commonCommentEnabled;
			}
			set
			{
				// The field is stored before the loop so each view gets the same value the getter
				// will report.
				this.commonCommentEnabled = value;
				// Both flags on every view are set to the new value, so turning the shared comment
				// on also turns on comment printing for all views, and turning it off clears both.
				// This loop needs PrintViews to exist already.
				for (int i = 0; i < this.PrintViews.Count; i++)
				{
					this.PrintViews[i].UseCommonComment = this.commonCommentEnabled;
					this.PrintViews[i].PrintComment = this.commonCommentEnabled;
				}
				if (this.PropertyChanged != null)
				{
					// Builds an expression tree that reads this property and passes it to
					// ObservableBase.GetPropertyName; the result is the property name carried by
					// the event, so bindings on CommonCommentEnabled refresh.
					this.PropertyChanged(this, new PropertyChangedEventArgs(ObservableBase.GetPropertyName<bool>(Expression.Lambda<Func<bool>>(Expression.Property(Expression.Constant(this, typeof(PrintCommentDialog)), typeof(PrintCommentDialog).GetMethod("get_CommonCommentEnabled")), new ParameterExpression[0]))));
				}
			}
		}

		public string CommonComment
		{
			get
			{
				return this.commonComment;
			}
			set
			{
				this.commonComment = value;
				// Copies the shared text into each current view; views added later are not touched
				// by this setter.
				for (int i = 0; i < this.PrintViews.Count; i++)
				{
					this.PrintViews[i].CommonCommentValue = this.commonComment;
				}
			}
		}

		public string CancelText
		{
			get
			{
				// Each text property does the same thing: a lookup key and a fallback go to
				// GetLocalizedText, and the result is computed again on every read.
				return this.GetLocalizedText(StringPool.ReadString(14948), StringPool.ReadString(48410));
			}
		}

		public string OKText
		{
			get
			{
				return this.GetLocalizedText(StringPool.ReadString(5750), StringPool.ReadString(48431));
			}
		}

		public string LocalizedTitle
		{
			get
			{
				return this.GetLocalizedText(StringPool.ReadString(48444), StringPool.ReadString(48481));
			}
		}

		public string LabelCommonComment
		{
			get
			{
				return this.GetLocalizedText(StringPool.ReadString(48530), StringPool.ReadString(48567));
			}
		}

		public string LabelSelectItemsToPrint
		{
			get
			{
				return this.GetLocalizedText(StringPool.ReadString(48612), StringPool.ReadString(48649));
			}
		}

		public string LabelDrive
		{
			get
			{
				return this.GetLocalizedText(StringPool.ReadString(48704), StringPool.ReadString(48741));
			}
		}

		public string LabelView
		{
			get
			{
				return this.GetLocalizedText(StringPool.ReadString(48770), StringPool.ReadString(48807));
			}
		}

		public string LabelComment
		{
			get
			{
				return this.GetLocalizedText(StringPool.ReadString(48824), StringPool.ReadString(48861));
			}
		}

		public bool OKenabled
		{
			get
			{
				// Scans the views in order and returns on the first one marked for printing; an
				// empty collection or one with nothing marked gives false. Nothing caches this
				// value, so the UI only sees a change after the OKenabled notification.
				for (int i = 0; i < this.PrintViews.Count; i++)
				{
					if (this.PrintViews[i].Print)
					{
						return true;
					}
				}
				return false;
			}
		}

		public ObservableCollection<PrintViewWM> PrintViews
		{
			get
			{
				return this.printViews;
			}
			private set
			{
				this.printViews = value;
			}
		}

		public IList<PrintOptions> ViewsToPrint
		{
			get
			{
				// A new list is built on each read, so callers can change it without touching the
				// dialog's collection.
				IList<PrintOptions> list = new List<PrintOptions>();
				foreach (PrintViewWM current in this.PrintViews)
				{
					// When the shared comment is enabled, every view's model gets the shared text,
					// including views that will not be printed, so reading this property changes
					// the models as a side effect.
					if (this.CommonCommentEnabled)
					{
						current.Model.Comment = current.CommonCommentValue;
					}
					// Only views with Print set are returned, in collection order; with three
					// views where the second is unmarked, the list holds the first and third
					// models.
					if (current.Print)
					{
						list.Add(current.Model);
					}
				}
				return list;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private string GetLocalizedText(string key, string fallback)
		{
			// Starts empty so that, without a localization manager, the check below falls through
			// to the fallback.
			string text = string.Empty;
			if (this.localization != null)
			{
				text = this.localization.LookupText(key);
			}
			// Only an exact empty string triggers the fallback; any other lookup result, null
			// included, is returned unchanged.
			if (text == string.Empty)
			{
				text = fallback;
			}
			return text;
		}

		public PrintCommentDialog()
		{
			this.commonComment = string.Empty;
			this.InitializeComponent();
			// The window is its own binding source, so XAML bindings resolve against these
			// properties.
			base.DataContext = this;
			// The collection must exist before CommonComment is assigned, because that setter
			// loops over it.
			this.PrintViews = new ObservableCollection<PrintViewWM>();
			// The shared comment is assigned through the property, not the field, so any views
			// present receive it too.
			this.CommonComment = StringPool.ReadString(48965);
			if (this.PropertyChanged != null)
			{
				// Notifications are raised one by one for the collection, the shared comment and
				// each label, so bound controls read their current values again.
				this.PropertyChanged(this, new PropertyChangedEventArgs(ObservableBase.GetPropertyName<ObservableCollection<PrintViewWM>>(Expression.Lambda<Func<ObservableCollection<PrintViewWM>>>(Expression.Property(Expression.Constant(this, typeof(PrintCommentDialog)), typeof(PrintCommentDialog).GetMethod("get_PrintViews")), new ParameterExpression[0]))));
				this.PropertyChanged(this, new PropertyChangedEventArgs(ObservableBase.GetPropertyName<string>(Expression.Lambda<Func<string>>(Expression.Property(Expression.Constant(this, typeof(PrintCommentDialog)), typeof(PrintCommentDialog).GetMethod("get_CommonComment")), new ParameterExpression[0]))));
				this.PropertyChanged(this, new PropertyChangedEventArgs(ObservableBase.GetPropertyName<string>(Expression.Lambda<Func<string>>(Expression.Property(Expression.Constant(this, typeof(PrintCommentDialog)), typeof(PrintCommentDialog).GetMethod("get_LabelCommonComment")), new ParameterExpression[0]))));
				this.PropertyChanged(this, new PropertyChangedEventArgs(ObservableBase.GetPropertyName<string>(Expression.Lambda<Func<string>>(Expression.Property(Expression.Constant(this, typeof(PrintCommentDialog)), typeof(PrintCommentDialog).GetMethod("get_LabelSelectItemsToPrint")), new ParameterExpression[0]))));
				this.PropertyChanged(this, new PropertyChangedEventArgs(ObservableBase.GetPropertyName<string>(Expression.Lambda<Func<string>>(Expression.Property(Expression.Constant(this, typeof(PrintCommentDialog)), typeof(PrintCommentDialog).GetMethod("get_LabelDrive")), new ParameterExpression[0]))));
				this.PropertyChanged(this, new PropertyChangedEventArgs(ObservableBase.GetPropertyName<string>(Expression.Lambda<Func<string>>(Expression.Property(Expression.Constant(this, typeof(PrintCommentDialog)), typeof(PrintCommentDialog).GetMethod("get_LabelView")), new ParameterExpression[0]))));
				this.PropertyChanged(this, new PropertyChangedEventArgs(ObservableBase.GetPropertyName<string>(Expression.Lambda<Func<string>>(Expression.Property(Expression.Constant(this, typeof(PrintCommentDialog)), typeof(PrintCommentDialog).GetMethod("get_LabelComment")), new ParameterExpression[0]))));
				this.PropertyChanged(this, new PropertyChangedEventArgs(ObservableBase.GetPropertyName<string>(Expression.Lambda<Func<string>>(Expression.Property(Expression.Constant(this, typeof(PrintCommentDialog)), typeof(PrintCommentDialog).GetMethod("get_LocalizedTitle")), new ParameterExpression[0]))));
			}
		}

		public PrintCommentDialog(IList<PrintOptions> printOptions, LocalizationManager localizationManager)
		{
			this.commonComment = string.Empty;
			// Stored before any text property is read, so the localized strings below can use it.
			this.localization = localizationManager;
			this.InitializeComponent();
			base.DataContext = this;
			this.PrintViews = new ObservableCollection<PrintViewWM>();
			// A null list leaves the dialog with no views, which makes OKenabled false.
			if (printOptions != null)
			{
				foreach (PrintOptions current in printOptions)
				{
					// Each option is wrapped in a view model that keeps it as Model; ViewsToPrint
					// later returns these same instances.
					this.PrintViews.Add(new PrintViewWM(current));
				}
			}
			// Assigned after the views are added so the setter copies the shared text into all of
			// them.
			this.CommonComment = this.GetLocalizedText(StringPool.ReadString(49020), StringPool.ReadString(49057));
			// Setting the flag through the property also sets UseCommonComment and PrintComment on
			// every view just added.
			this.CommonCommentEnabled = (ConstantPool.ReadInt32(12076) != 0);
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(ObservableBase.GetPropertyName<ObservableCollection<PrintViewWM>>(Expression.Lambda<Func<ObservableCollection<PrintViewWM>>>(Expression.Property(Expression.Constant(this, typeof(PrintCommentDialog)), typeof(PrintCommentDialog).GetMethod("get_PrintViews")), new ParameterExpression[0]))));
				this.PropertyChanged(this, new PropertyChangedEventArgs(ObservableBase.GetPropertyName<string>(Expression.Lambda<Func<string>>(Expression.Property(Expression.Constant(this, typeof(PrintCommentDialog)), typeof(PrintCommentDialog).GetMethod("get_CommonComment")), new ParameterExpression[0]))));
				this.PropertyChanged(this, new PropertyChangedEventArgs(ObservableBase.GetPropertyName<string>(Expression.Lambda<Func<string>>(Expression.Property(Expression.Constant(this, typeof(PrintCommentDialog)), typeof(PrintCommentDialog).GetMethod("get_LabelCommonComment")), new ParameterExpression[0]))));
				this.PropertyChanged(this, new PropertyChangedEventArgs(ObservableBase.GetPropertyName<string>(Expression.Lambda<Func<string>>(Expression.Property(Expression.Constant(this, typeof(PrintCommentDialog)), typeof(PrintCommentDialog).GetMethod("get_LabelSelectItemsToPrint")), new ParameterExpression[0]))));
				this.PropertyChanged(this, new PropertyChangedEventArgs(ObservableBase.GetPropertyName<string>(Expression.Lambda<Func<string>>(Expression.Property(Expression.Constant(this, typeof(PrintCommentDialog)), typeof(PrintCommentDialog).GetMethod("get_LabelDrive")), new ParameterExpression[0]))));
				this.PropertyChanged(this, new PropertyChangedEventArgs(ObservableBase.GetPropertyName<string>(Expression.Lambda<Func<string>>(Expression.Property(Expression.Constant(this, typeof(PrintCommentDialog)), typeof(PrintCommentDialog).GetMethod("get_LabelView")), new ParameterExpression[0]))));
				this.PropertyChanged(this, new PropertyChangedEventArgs(ObservableBase.GetPropertyName<string>(Expression.Lambda<Func<string>>(Expression.Property(Expression.Constant(this, typeof(PrintCommentDialog)), typeof(PrintCommentDialog).GetMethod("get_LabelComment")), new ParameterExpression[0]))));
				this.PropertyChanged(this, new PropertyChangedEventArgs(ObservableBase.GetPropertyName<string>(Expression.Lambda<Func<string>>(Expression.Property(Expression.Constant(this, typeof(PrintCommentDialog)), typeof(PrintCommentDialog).GetMethod("get_LocalizedTitle")), new ParameterExpression[0]))));
				// Unlike the parameterless constructor, this one also raises notifications for the
				// button texts.
				this.PropertyChanged(this, new PropertyChangedEventArgs(ObservableBase.GetPropertyName<string>(Expression.Lambda<Func<string>>(Expression.Property(Expression.Constant(this, typeof(PrintCommentDialog)), typeof(PrintCommentDialog).GetMethod("get_OKText")), new ParameterExpression[0]))));
				this.PropertyChanged(this, new PropertyChangedEventArgs(ObservableBase.GetPropertyName<string>(Expression.Lambda<Func<string>>(Expression.Property(Expression.Constant(this, typeof(PrintCommentDialog)), typeof(PrintCommentDialog).GetMethod("get_CancelText")), new ParameterExpression[0]))));
			}
		}

		private void btCancel_Click(object sender, RoutedEventArgs e)
		{
			// The value assigned here becomes what ShowDialog returns to the caller before the
			// window closes.
			base.DialogResult = new bool?(ConstantPool.ReadInt32(12004) != 0);
			base.Close();
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			// The caller tells OK from Cancel by this DialogResult value, then reads ViewsToPrint.
			base.DialogResult = new bool?(ConstantPool.ReadInt32(12008) != 0);
			base.Close();
		}

		/// <summary>
		/// A change of selection may change which views are marked, so OKenabled is announced again
		/// and the OK button binding recalculates it.
		/// </summary>
		private void lstPrint_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(ObservableBase.GetPropertyName<bool>(Expression.Lambda<Func<bool>>(Expression.Property(Expression.Constant(this, typeof(PrintCommentDialog)), typeof(PrintCommentDialog).GetMethod("get_OKenabled")), new ParameterExpression[0]))));
			}
		}

		private void txtComment_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// Handled is set from a pool value; the sender is cast with as, so a sender that is
			// not a TextBox is ignored.
			e.Handled = (ConstantPool.ReadInt32(12016) != 0);
			TextBox textBox = sender as TextBox;
			if (textBox != null)
			{
				// Selecting all text on focus lets typing replace the whole comment at once.
				textBox.SelectAll();
			}
		}

		private void txtComment_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = (ConstantPool.ReadInt32(12020) != 0);
			TextBox textBox = sender as TextBox;
			if (textBox != null)
			{
				// A click on an unfocused box first gives it focus, which runs the
				// GotKeyboardFocus handler and selects all text; a click in a box that already has
				// focus does not request focus again.
				if (!textBox.IsKeyboardFocusWithin)
				{
					textBox.Focus();
				}
			}
		}
	}
}
