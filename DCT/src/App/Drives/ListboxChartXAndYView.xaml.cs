/*
 * Sets up the localized texts and context menus of the datalogger control, and handles its
 * signal-list commands and the keyboard moves between the axis minimum/maximum text boxes.
 * BuildContextMenus fills tool tips, labels and column headers, then builds the chart menu handed
 * to Monitor and the signal-list menu. That menu's three RoutedCommands are served by
 * ctxViewValueAsExecute and ctxViewValueAsCanExecute. The min/max boxes register with logger2 as
 * they initialize, and editMinMax_PreviewKeyDown later asks logger2 which box to focus next.
 * Numbers, flags and text keys are read from ConstantPool and StringPool by key.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using DCT.Monitoring;
using DCT.Monitoring.Enums;
using DCT.Settings;
using App.Drives;

namespace DCT
{
	public partial class DataloggerView : LiveUserControlBase
	{
		#region IDataBindings Members

		/// <summary>
		/// The group of monitor signals shown in this window.
		/// </summary>
		public DCT.Monitoring.MonitorSignalGroup MonitorSignalGroup
		{
			get
			{
				// Reads the backing field monitorSignalGroup; only this class can replace the
				// group, through the private setter.
				return monitorSignalGroup;
			}
			private set
			{
				monitorSignalGroup = value;
			}
		}

		public Monitor.Monitor MonitorControl
		{
			get
			{
				// Exposes the chart control itself, so callers reach the same Monitor instance the
				// context menu is attached to.
				return Monitor;
			}
		}

        /// <summary>
        /// project-specific settings
        /// </summary>
        public MonitorUISettings Settings
        {
            get
            {
                // Always returns null, so callers get no settings object from this control and
                // must handle that.
                return null;
            }
        }

		public MonitoringOptions.DrawingStyle LineDrawStyle
		{
			get
			{
                // Read from App.Options on every get, so the value follows the current option
                // without being cached here.
                return App.Options.MonitorOptions.DrawStyle;
			}
		}
        #endregion

        private void BuildContextMenus()
        {
            try
            {
                // These tool tips are XPath bindings into the main window's XmlDataProvider, so
                // they follow the provider's data rather than being copied once.
                BindTooltipToXPath(PlayButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(55845));
                BindTooltipToXPath(ZoomInButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(13119));
                BindTooltipToXPath(GridCheckBox, FrameworkElement.ToolTipProperty, StringPool.ReadString(13196));
                BindTooltipToXPath(ZoomOutButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(13273));
                BindTooltipToXPath(ExportButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(13350));
                BindTooltipToXPath(AutoscrollCheckBox, FrameworkElement.ToolTipProperty, StringPool.ReadString(55926));
                BindTooltipToXPath(PrintButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(13504));
                BindTooltipToXPath(AutoScaleCheckBox, FrameworkElement.ToolTipProperty, StringPool.ReadString(13581));
                BindTooltipToXPath(SaveButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(13658));
                BindTooltipToXPath(LoadButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(13735));
                BindTooltipToXPath(RulerCheckBox, FrameworkElement.ToolTipProperty, StringPool.ReadString(13812));
                BindTooltipToXPath(HorizontalRulerCheckBox, FrameworkElement.ToolTipProperty, StringPool.ReadString(13889));
                BindTooltipToXPath(StopButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(4259));
                BindTooltipToXPath(StartButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(13966));
                BindTooltipToXPath(CopyButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(14027));
                BindTooltipToXPath(ClearButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(14104));
                BindTooltipToXPath(ResetViewButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(56003));
                BindTooltipToXPath(ApplyButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(4198));
                BindTooltipToXPath(PauseButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(14242));
                BindTooltipToXPath(RecordButton, FrameworkElement.ToolTipProperty, StringPool.ReadString(56080));

                // Unlike the bound tool tips above, these texts and the column headers below are
                // looked up once through App.Language and assigned, so they change only if this
                // method runs again.
                HideToggleButton.Content = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(55677));
                HelpButton.ToolTip = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(51800));
                ContextMenuButton.ToolTip = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(56141));
                ConfigButton.ToolTip = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(50129));
                CloseButton.ToolTip = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(56200));
                LockToggleButton.ToolTip = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(56259));
                statusText.Text = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(56318));

                nameColumn.Header = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(9518));
                valueColumn.Header = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(56377));
                unitColumn.Header = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(9673));
                minColumn.Header = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(10138));
                maxColumn.Header = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(10350));
                averageColumn.Header = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(10403));
                timestampColumn.Header = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(9726));
                colorColumn.Header = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(9885));
                visibleColumn.Header = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(9938));
                stateColumn.Header = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(10244));
                commentColumn.Header = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(9832));
                idColumn.Header = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(9779));
                sourceColumn.Header = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(10297));

                ContextMenu contextMenu = new ContextMenu();

                // The menu is handed to the chart before it has items; the items added below go
                // into this same ContextMenu instance.
                Monitor.SetContextMenu(contextMenu); // context menu of the chart

                MenuItem menuItem = new MenuItem();

                menuItem = new MenuItem();
                // Each chart item gets its enabled flag from ConstantPool, and all four share
                // Monitor.contextMenuClick, differing only in Header, IsEnabled and Name.
                menuItem.IsEnabled = ConstantPool.ReadInt32(14900) != 0;
                menuItem.Click += new RoutedEventHandler(Monitor.contextMenuClick);
                menuItem.Header = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(56430));
                menuItem.Name = StringPool.ReadString(7631);
                int nM1_PosItem = contextMenu.Items.Add(menuItem);

                menuItem = new MenuItem();
                menuItem.IsEnabled = ConstantPool.ReadInt32(14904) != 0;
                menuItem.Click += new RoutedEventHandler(Monitor.contextMenuClick);
                menuItem.Header = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(56483));
                menuItem.Name = StringPool.ReadString(7640);
                int nM1_NegItem = contextMenu.Items.Add(menuItem);

                menuItem = new MenuItem();
                menuItem.IsEnabled = ConstantPool.ReadInt32(14908) != 0;
                menuItem.Click += new RoutedEventHandler(Monitor.contextMenuClick);
                menuItem.Header = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(56536));
                menuItem.Name = StringPool.ReadString(7651);
                int nM2 = contextMenu.Items.Add(menuItem);

                menuItem = new MenuItem();
                menuItem.IsEnabled = ConstantPool.ReadInt32(14912) != 0;
                menuItem.Click += new RoutedEventHandler(Monitor.contextMenuClick);
                menuItem.Header = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(56589));
                menuItem.Name = StringPool.ReadString(7662);
                int nM2_ExtremaSearch = contextMenu.Items.Add(menuItem);

                // A new ContextMenu replaces whatever menu the signal list had, and all value-form
                // items hang under the single parent item miCtxGraphSignals.
                signalListView.ContextMenu = new ContextMenu();
                MenuItem miCtxGraphSignals = new MenuItem();
                miCtxGraphSignals.Header = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(56642));
                miCtxGraphSignals.IsEnabled = ConstantPool.ReadInt32(14916) != 0;
                MenuItem miCtxMinMax = new MenuItem();
                miCtxMinMax.Header = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(56695));
                miCtxMinMax.IsEnabled = ConstantPool.ReadInt32(14920) != 0;

                // The name created here from StringPool key 56748 is the one ctxViewValueAsExecute
                // compares against; the commands use MonitorView as owner type.
                RoutedCommand contextMenuViewValueSignalAs = new RoutedCommand(StringPool.ReadString(56748), typeof(MonitorView));
                miCtxMinMax.Command = contextMenuViewValueSignalAs;
                // All three commands share one Execute and one CanExecute handler; because each
                // item has a Command, WPF also folds the CanExecute result into the item's enabled
                // state.
                CommandBindings.Add(new CommandBinding(contextMenuViewValueSignalAs, ctxViewValueAsExecute, ctxViewValueAsCanExecute));
                MenuItem miCtxMinimum = new MenuItem();
                miCtxMinimum.Header = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(56771));
                miCtxMinimum.IsEnabled = ConstantPool.ReadInt32(14924) != 0;

                RoutedCommand contextMenuMinimum = new RoutedCommand(StringPool.ReadString(56824), typeof(MonitorView));
                miCtxMinimum.Command = contextMenuMinimum;
                CommandBindings.Add(new CommandBinding(contextMenuMinimum, ctxViewValueAsExecute, ctxViewValueAsCanExecute));
                MenuItem miCtxMaximum = new MenuItem();
                miCtxMaximum.Header = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(56855));
                miCtxMaximum.IsEnabled = ConstantPool.ReadInt32(14928) != 0;

                RoutedCommand contextMenuMaximum = new RoutedCommand(StringPool.ReadString(56908), typeof(MonitorView));
                miCtxMaximum.Command = contextMenuMaximum;
                CommandBindings.Add(new CommandBinding(contextMenuMaximum, ctxViewValueAsExecute, ctxViewValueAsCanExecute));

                // The three value-form items become children of miCtxGraphSignals, so they show as
                // a submenu rather than top-level entries.
                int i1 = miCtxGraphSignals.Items.Add(miCtxMinMax);
                int i2 = miCtxGraphSignals.Items.Add(miCtxMinimum);
                int i3 = miCtxGraphSignals.Items.Add(miCtxMaximum);
                int nM1 = signalListView.ContextMenu.Items.Add(miCtxGraphSignals);
            }
            catch (Exception ex)
            {
                // Any failure while building the menus is rethrown as a new Exception whose
                // message is a StringPool prefix followed by the original message.
                throw new Exception(StringPool.ReadString(4871) + ex.Message);
            }
        }

		/// <summary>
		/// Sets the shown value form of the selected signals according to the executed command.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ctxViewValueAsExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// The Handled flag comes from ConstantPool, which decides whether the routed command
			// travels on past this control.
			e.Handled = ConstantPool.ReadInt32(14932) != 0;

			// check the clicked command's name
			RoutedCommand rcExecuted = e.Command as RoutedCommand;

			// A command that is not a RoutedCommand has no name to match, so nothing is changed.
			if (rcExecuted != null)
			{
				// for each selected item
				for (int i = ConstantPool.ReadInt32(14936); i < signalListView.SelectedItems.Count; i += ConstantPool.ReadInt32(14952))
				{
					// Selected items that are not MonitorSignal are skipped.
					MonitorSignal ms = signalListView.SelectedItems[i] as MonitorSignal; 

					// check if monitor signal
					if (ms != null) 
					{
						// perform the executed command
						if (rcExecuted.Name == StringPool.ReadString(56748))
						{
							ms.ShowValue = (MonitorSignal.ShowValueType)ConstantPool.ReadInt32(14940);
						}
						else if (rcExecuted.Name == StringPool.ReadString(56824))
						{
							ms.ShowValue = (MonitorSignal.ShowValueType)ConstantPool.ReadInt32(14944);
						}
						else if (rcExecuted.Name == StringPool.ReadString(56908))
						{
							ms.ShowValue = (MonitorSignal.ShowValueType)ConstantPool.ReadInt32(14948);
						}
					}
				}
			}
		}

		/// <summary>
		/// Tells whether the value form commands can execute.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ctxViewValueAsCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// The answer is fixed by ConstantPool values and does not depend on the selection.
			e.CanExecute = ConstantPool.ReadInt32(14956) != 0;
			e.Handled = ConstantPool.ReadInt32(14960) != 0;
		}
		
		private void BindTooltipToXPath(FrameworkElement fe, DependencyProperty dprop, string XPathExpr)
		{
			MainWindow tw = Application.Current.MainWindow as MainWindow;

			Binding binding = new Binding();
			// The tool tip source is an XmlDataProvider resource found from the main window; this
			// needs Application.Current.MainWindow to be a MainWindow that holds that resource,
			// or the lookup throws.
			binding.Source = (XmlDataProvider)tw.FindResource(StringPool.ReadString(1278));
			// The XPath expression is evaluated against the XML document the provider holds.
			binding.XPath = XPathExpr;

			// SetBinding replaces any binding already set on that property of the element.
			BindingExpressionBase _bindingnExpression = fe.SetBinding(dprop, binding);
		}

		#region EditMinMax
		/// <summary>
		/// Initializes of the minimum AxisTextbox
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MinTextBox_Initialized(object sender, EventArgs e)
		{
			// Pass reference to MinAxisTextbox to the helper
			logger2.AddMinBox(sender as TextBox);
		}

		/// <summary>
		/// Initializes of the maximum AxisTextbox
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MaxTextBox_Initialized(object sender, EventArgs e)
		{
			// Pass reference to MaxAxisTextbox to the helper
			logger2.AddMaxBox(sender as TextBox);
		}

		private void TextBox_GotFocus(object sender, RoutedEventArgs e)
		{
			// Handled is set from ConstantPool before the box is checked, so it is applied even
			// when sender is not a TextBox.
			e.Handled = ConstantPool.ReadInt32(14964) != 0;

			TextBox tb = sender as TextBox;

			if (tb != null)
			{
				// Selecting all text means the next typed value replaces the old one instead of
				// being inserted into it.
				tb.SelectAll();
			}
		}

		private void TextBox_Selected(object sender, KeyboardFocusChangedEventArgs e)
		{
			// Same select-all behaviour as TextBox_GotFocus, but raised on a keyboard focus
			// change.
			e.Handled = ConstantPool.ReadInt32(14968) != 0;

			TextBox tb = sender as TextBox;

			if (tb != null)
			{
				tb.SelectAll();
			}
		}

		/// <summary>
		/// In AxisTextboxes, moves the focus between the AxisTextboxes by keyboard.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void editMinMax_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			TextBox tb = sender as TextBox;

			if (tb != null)
			{
				// Either of these two key values keeps focus on the same box and selects all its
				// text.
				if ((int)e.Key == ConstantPool.ReadInt32(14972) || (int)e.Key == ConstantPool.ReadInt32(14976))
				{
					// Focus goes to the signal list first so the box loses keyboard focus before
					// it, or another box, is focused again; work triggered on LostFocus, such as a
					// Text binding's default source update, runs at that point.
					signalListView.Focus();
					tb.Focus();
					tb.SelectAll();

					e.Handled = ConstantPool.ReadInt32(14980) != 0;
				}
				else if ((int)e.Key == ConstantPool.ReadInt32(14984))
				{
					signalListView.Focus();

					// GetBoxVertical is given a flag from ConstantPool; this branch and the next
					// differ only in the key read for that flag.
					TextBox tbView = logger2.GetBoxVertical(sender as TextBox, ConstantPool.ReadInt32(14988) != 0);

					if (tbView != null) // always should be the case
					{
						tbView.Focus();
						tbView.SelectAll();
					}
					else
					{
						// If logger2 returns no neighbour, focus comes back to the box that was
						// being edited.
						tb.Focus();
						tb.SelectAll();
					}

					e.Handled = ConstantPool.ReadInt32(14992) != 0;
				}
				else if ((int)e.Key == ConstantPool.ReadInt32(14996))
				{
					signalListView.Focus();

					TextBox tbView = logger2.GetBoxVertical(sender as TextBox, ConstantPool.ReadInt32(15000) != 0);

					if (tbView != null) // always should be the case
					{
						tbView.Focus();
						tbView.SelectAll();
					}
					else
					{
						tb.Focus();
						tb.SelectAll();
					}

					e.Handled = ConstantPool.ReadInt32(15004) != 0;
				}
				else if ((int)e.Key == ConstantPool.ReadInt32(15008))
				{
					signalListView.Focus();

					// The horizontal move has no fallback and does not select the text, unlike the
					// vertical branches; with no neighbour, focus stays on the signal list.
					TextBox tbView = logger2.GetBoxHorizontal(tb);

					if (tbView != null)
					{
						tbView.Focus();
					}

					e.Handled = ConstantPool.ReadInt32(15012) != 0;
				}
			}
		}
		#endregion
    }
}
