/*
 * Holds part of a WPF monitor view that turns application settings and the drive connection into
 * menus, step options and chart display state. ApplyOptions and ApplyDisplaySettings copy values
 * from AppSettings.AppConfig.MonitorOptions and Settings into the chart, panels and step button.
 * ApplyDisplaySettings then re-adds every signal line to the chart and may start pulseStepTimer.
 * BuildContextMenus creates the signal-list and chart menus and adds the command bindings its
 * routed commands depend on. Many enabled flags, visibilities and comparisons come from
 * ConstantPool reads, so changing those reads changes which items are active.
 */
#pragma warning disable 1591

namespace App.Drives
{
    using System;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using DCT.Monitoring;
    using Monitor;
    using VFC.CommUtils;


    public partial class MonitorView : LiveUserControlBase, IMonitorSignalHost, IDataBindings, IPrintableView
    {
        /// <summary>
        /// Gives a signal an entry name from NextEntryName when its symbol is exactly the empty
        /// string; a null symbol is not replaced. The symbol is then added to letterLabels at most
        /// once and copied to the line's PrintSymbol.
        /// </summary>
        private void RegisterSignalSymbol(DCT.Monitoring.MonitorSignal signal)
        {
            if (signal.Symbol == "")
                signal.Symbol = NextEntryName();

            if (!letterLabels.Contains(signal.Symbol))
                letterLabels.Add(signal.Symbol);

            // Printed output uses PrintSymbol, so it shows the same label as the symbol kept in
            // letterLabels.
            signal.Line.PrintSymbol = signal.Symbol;

            if (!letterLabels.Contains(signal.Symbol))
                letterLabels.Add(signal.Symbol);
        }

        /// <summary>
        /// Does nothing while isBusy or Initializing is set, so signals and the modified flag are
        /// refreshed only outside those phases.
        /// </summary>
        private void RefreshDriveProperties()
        {
            try
            {
                if (isBusy || Initializing)
                    return;
                UpdateMonitorSignals();

                // Any non-zero pool value marks the drive file as modified; zero clears the mark.
                drive.DriveProperties.FileModified =
                    ConstantPool.ReadInt32(20287) != 0;
            }

            catch (Exception ex)
            {
                // Only the caught exception's message is appended to the new exception's text. The
                // original is not passed as an inner exception, so its type and stack trace are
                // not kept.
                throw new Exception("f2124db5fdd25d0e308474fa71eb698c" + ex.Message);
            }
        }

        /// <summary>
        /// Appends step-type options to the given combo box without clearing it, so calling it
        /// twice duplicates entries.
        /// </summary>
        private void PopulateStepTypes
        (
            ComboBox stepTypeBox
        )
        {
            StepTypeOption cbi;
            // The first two options are added only when the connected device, cast to int, equals
            // the pool value. The last two options are added for any device.
            if
            (
                (int)drive.CommunicationSettings.ConnectedDevice ==
                    ConstantPool.ReadInt32(20291)
            )
            {
                cbi = new StepTypeOption((StepTypeOption.ItemKind)ConstantPool.ReadInt32(20295));

                cbi.Content = AppSettings.MessageCatalog.LookupText("7c6b6b25ec88034287f239f823545624");

                int i = stepTypeBox.Items.Add(cbi);

                cbi = new StepTypeOption((StepTypeOption.ItemKind)ConstantPool.ReadInt32(20299));

                cbi.Content = AppSettings.MessageCatalog.LookupText("6726887436c1d64bef9902cd75767d09");

                int j = stepTypeBox.Items.Add(cbi);
            }

            cbi = new StepTypeOption((StepTypeOption.ItemKind)ConstantPool.ReadInt32(20303));

            // Caption is built from three parts: a catalog text, a fixed joining string and a
            // localizer text. The next option reuses the same first two parts.
            cbi.Content =
                AppSettings.MessageCatalog.LookupText("eb50a9da737d0c0dc76868eabaa02c26") +
                "accb223771b0b3bb464c045e5089c979" +
                localizer.LookupText("ad43e4a89293d7eba85da5d949048d8f");

            int k = stepTypeBox.Items.Add(cbi);

            cbi = new StepTypeOption((StepTypeOption.ItemKind)ConstantPool.ReadInt32(20307));

            cbi.Content =
                AppSettings.MessageCatalog.LookupText("eb50a9da737d0c0dc76868eabaa02c26") +
                "accb223771b0b3bb464c045e5089c979" +
                localizer.LookupText("36d68ba27ca8b1c5c31cdf6b7aada814");

            int l = stepTypeBox.Items.Add(cbi);

            // Selects the option added last, so it becomes the default choice whichever branch
            // above ran.
            stepTypeBox.SelectedItem = cbi;
        }

        /// <summary>
        /// Builds two context menus. One goes on signalList and holds nested submenus; the other
        /// goes on the chart and holds flat items that share a click handler.
        /// </summary>
        private void BuildContextMenus()
        {

            ContextMenu ctxm = new ContextMenu();
            MenuItem mi = new MenuItem();
            MenuItem mix = new MenuItem();

            mi.Header = localizer.LookupText("4d5b3432ce55d7707ed2ef343ec9698d");
            mi.IsEnabled = ConstantPool.ReadInt32(20311) != 0;

            mix.Header = localizer.LookupText("ec88665be6af0687765ee6d689fdef09");
            mix.IsEnabled = ConstantPool.ReadInt32(20315) != 0;

            // A RoutedCommand reaches ctxViewValueAsExecute only through a CommandBinding on this
            // view. All three submenu commands are bound to that same handler.
            RoutedCommand resetCommand = new RoutedCommand("764539f4929a6491b7d5b9c3cdede5ea", typeof(MonitorView));
            mix.Command = resetCommand;
            CommandBindings.Add(new CommandBinding(resetCommand, ctxViewValueAsExecute));

            MenuItem mil = new MenuItem();

            mil.Header = localizer.LookupText("303f81cb396e715ab17db691dcefe149");
            mil.IsEnabled = ConstantPool.ReadInt32(20319) != 0;

            RoutedCommand locationCommand = new RoutedCommand("f685273ecb7a024a8c553aa2b17d73ed", typeof(MonitorView));
            mil.Command = locationCommand;
            CommandBindings.Add(new CommandBinding(locationCommand, ctxViewValueAsExecute));

            MenuItem mifo = new MenuItem();
            mifo.Header = localizer.LookupText("987e0cb9a0eaf8542f9f3bd05e1b393a");
            mifo.IsEnabled = ConstantPool.ReadInt32(20323) != 0;

            RoutedCommand copyCommand = new RoutedCommand("d898578ec1b2d75bf4eb86ccbfc71d1c", typeof(MonitorView));
            mifo.Command = copyCommand;
            CommandBindings.Add(new CommandBinding(copyCommand, ctxViewValueAsExecute));

            // These three items become children of mi, so they appear as a submenu under its
            // header.
            mi.Items.Add(mix);
            mi.Items.Add(mil);
            mi.Items.Add(mifo);

            MenuItem mia = new MenuItem();
            mia.Header = localizer.LookupText("2439745b252c3e30c99a9b42af31a914");
            mia.IsEnabled = ConstantPool.ReadInt32(20327) != 0;

            // ResetLimitsCommand, RemoveLineCommand and the move commands are assigned here, but
            // their bindings are not created in this method.
            mia.Command = ResetLimitsCommand;

            MenuItem midel = new MenuItem();
            midel.Header = localizer.LookupText("4c8eb67677ab28cc84cb9c52a7415780");
            midel.IsEnabled = ConstantPool.ReadInt32(20331) != 0;

            midel.Command = RemoveLineCommand;

            MenuItem moveitem = new MenuItem();
            moveitem.Header = localizer.LookupText("d782ff7cec3b8bab9f29bd205fbbb35c");
            moveitem.IsEnabled = ConstantPool.ReadInt32(20335) != 0;

            MenuItem miup = new MenuItem();
            miup.Header = localizer.LookupText("22d33256be6827e6446f3a4bce714eeb");
            miup.IsEnabled = ConstantPool.ReadInt32(20339) != 0;
            miup.Command = MoveItemUpCommand;

            MenuItem midn = new MenuItem();
            midn.Header = localizer.LookupText("418a154e02725ba90e30e4d9eea3d2bb");
            midn.IsEnabled = ConstantPool.ReadInt32(20343) != 0;
            midn.Command = MoveItemDownCommand;

            // The up and down items sit under moveitem, so reordering is reached through a
            // submenu.
            moveitem.Items.Add(miup);
            moveitem.Items.Add(midn);

            ctxm.Items.Add(mi);
            ctxm.Items.Add(mia);
            ctxm.Items.Add(midel);
            ctxm.Items.Add(moveitem);


            signalList.ContextMenu = ctxm;

            ContextMenu mcm = new ContextMenu();

            // The chart menu is attached before any items are added to it.
            chart.AttachContextMenu(mcm);

            // mim is reassigned for each chart item, and every item uses the static
            // MonitorControl.contextMenuClick. The items differ only in Header, Name and enabled
            // flag.
            MenuItem mim = new MenuItem();
            mim = new MenuItem();
            mim.IsEnabled = ConstantPool.ReadInt32(20347) != 0;

            mim.Click += MonitorControl.contextMenuClick;
            mim.Header = localizer.LookupText("c2d310e08275d414db9ba385f05a0f26");
            mim.Name = "4fbec2dd21f417f42fba7f9fe3d2c2e7";
            mcm.Items.Add(mim);

            mim = new MenuItem();
            mim.IsEnabled = ConstantPool.ReadInt32(20351) != 0;

            mim.Click += MonitorControl.contextMenuClick;
            mim.Header = localizer.LookupText("7e6457e638336b29c7355eab9b4d4d14");
            mim.Name = "5f217631ef30fae3de89cc195585480a";
            mcm.Items.Add(mim);

            mim = new MenuItem();
            mim.IsEnabled = ConstantPool.ReadInt32(20355) != 0;

            mim.Click += MonitorControl.contextMenuClick;
            mim.Header = localizer.LookupText("e804001aa56f5fa611c1c62aabaeaee4");
            mim.Name = "6d9b35a15a8fc66adfe862c9fe5171a9";
            mcm.Items.Add(mim);

            mim = new MenuItem();
            mim.IsEnabled = ConstantPool.ReadInt32(20359) != 0;

            mim.Click += MonitorControl.contextMenuClick;
            mim.Header = localizer.LookupText("c17132c770ccd6cff23cc058f060bec6");

            mim.Name = "c34fc23b79415f733a2a9295c4ba6f34";
            mcm.Items.Add(mim);

            // The separator splits the chart menu into a group of four items and a group of two.
            mcm.Items.Add(new Separator());

            mim = new MenuItem();
            mim.IsEnabled = ConstantPool.ReadInt32(20363) != 0;

            mim.Click += MonitorControl.contextMenuClick;
            mim.Header = localizer.LookupText("4a6e732f30ae096e7074b3a28bcd34ba");
            mim.Name = "672c60d38d2eb1765c1cfa200bd32a22";
            mcm.Items.Add(mim);

            mim = new MenuItem();
            mim.IsEnabled = ConstantPool.ReadInt32(20367) != 0;

            mim.Click += MonitorControl.contextMenuClick;
            mim.Header = localizer.LookupText("70d490edcab36e0e609e5a1609920c87");
            mim.Name = "4c1684efca05d65ad71140cb1c4ab9fb";
            mcm.Items.Add(mim);
        }

        /// <summary>
        /// Returns a catalog text, a joining string and monitoringOffset, concatenated in that
        /// order.
        /// </summary>
        public string GetWindowCaption()

        {
            try
            {
                Window parWin = System.Windows.Application.Current.MainWindow;

                return AppSettings.MessageCatalog.LookupText("9a0610f4efeb4736aa4e51aab0ca7940") + "accb223771b0b3bb464c045e5089c979" + monitoringOffset;
            }

            catch (Exception ex)
            {
                // As in the other wrappers, only the message of the caught exception is kept.
                throw new Exception("b51645401f3274fd7fcc0ed7b5693fb3" + ex.Message);
            }
        }

        /// <summary>
        /// Pushes the monitor options into the view and finishes by re-localizing and rebinding the
        /// columns.
        /// </summary>
        public void ApplyOptions()
        {
            // Each setting of ShowActualSampleRate picks one of two pool-supplied Visibility
            // values for the sample-rate panel.
            if (AppSettings.AppConfig.MonitorOptions.ShowActualSampleRate)
                sampleRatePanel.Visibility = (System.Windows.Visibility)ConstantPool.ReadInt32(20371);
            else
                sampleRatePanel.Visibility = (System.Windows.Visibility)ConstantPool.ReadInt32(20375);

            // FileMaxSizeMb is assigned to MaxDataBuffer unchanged, with no unit conversion.
            chart.MaxDataBuffer = AppSettings.AppConfig.MonitorOptions.FileMaxSizeMb;

            VerticalRulersPositioningAbsolute = AppSettings.AppConfig.MonitorOptions.VerticalRulerPositionTypeIsAbsolute;

            LocalizeAndBindColumns();
        }

        public void ApplyDisplaySettings() // copies the advanced options into to monitor instance
        {
            chart.BackgroundColor = AppSettings.AppConfig.MonitorOptions.ColorBackGround;
            chart.GridLineColor = AppSettings.AppConfig.MonitorOptions.ColorGridLines;
            chart.SeparatorColor = AppSettings.AppConfig.MonitorOptions.ColorSeparators;
            chart.EnableMeasurePoints = AppSettings.AppConfig.MonitorOptions.ShowMeasurementPoints;
            MonitorSignalGroup.SamplingInterval = Settings.SampleInterval;
            // The flag becomes 1 or 0 and is compared with the pool value. For example, with
            // DisplayTimeInMilliseconds true, the comparison is 1 against the pool value.
            chart.XAxis.ShowMilliseconds =
                (Settings.DisplayTimeInMilliseconds ? 1 : 0) == ConstantPool.ReadInt32(20379);
            // Each signal's colour is copied to its PrintColor before its line is added to the
            // chart. A signal with AuxiliaryLine set also registers its first and second auxiliary
            // lines against that main line.
            foreach (DCT.Monitoring.MonitorSignal msg in MonitorSignalGroup.MonitorSignals)
            {
                msg.Line.PrintColor=msg.Color;
                chart.AddLine(msg.Line);

                if (msg.AuxiliaryLine)
                {
                    chart.AddAuxiliaryLine(msg.Line,msg.Auxiliary1st);
                    chart.AddAuxiliaryLine(msg.Line,msg.Auxiliary2nd);
                }
            }

            // With the Signals step type or no step item, the tooltip is cleared and the bookmark
            // panel gets one pool visibility. The step button's visibility and binding are left
            // unchanged here.
            if ( Settings.StepType==enStepType.Signals ||Settings.StepItem == null)
            {
                stepButton.ToolTip = "";
                bookmarkPanel.Visibility = (System.Windows.Visibility)ConstantPool.ReadInt32(20383);
            }
            else
            {
                bookmarkPanel.Visibility = (System.Windows.Visibility)ConstantPool.ReadInt32(20387);
                stepButton.Visibility = (System.Windows.Visibility)ConstantPool.ReadInt32(20391);
                // The tooltip is built from the lastSavePath text: one token is replaced by the
                // step item's name and another by the step value or "off".
                String S = lastSavePath;
                S=S.Replace("f89f9065e98561cbe1a03f68a8324d4d", Settings.StepItem.ItemName);
                // The step value is shown only while paused with the step type equal to the pool
                // value. In every other case "off" is substituted, and the status label uses a
                // different catalog text.
                if (isPaused && (int)Settings.StepType == ConstantPool.ReadInt32(20395))
                {
                    S=S.Replace("c518a93f54ae7a6f2f28b0393fbc2589", Settings.StepValue.ToString());
                    statusLabel.Content = AppSettings.MessageCatalog.LookupText("6401bc6d822848e5b5ee26c8af54b241") +
                                          "accb223771b0b3bb464c045e5089c979" +
                                          Settings.StepItem.ItemName +
                                          "25fcbdb43cd6bebb164ae712d12e6df8";
                }
                else
                {
                    S=S.Replace("c518a93f54ae7a6f2f28b0393fbc2589", "off");
                    statusLabel.Content = AppSettings.MessageCatalog.LookupText("6739a16cd445199c8e1f511a90035667") +
                                          "accb223771b0b3bb464c045e5089c979" +
                                          Settings.StepItem.ItemName +
                                          "25fcbdb43cd6bebb164ae712d12e6df8";
                }
                stepButton.ToolTip = S;

                // Binds the button's Content to the step item's Content, so the button text
                // follows the item instead of being a one-time copy.
                Binding b=new Binding("Content");
                b.Source=Settings.StepItem;
                stepButton.SetBinding(Button.ContentProperty, b);
            }
            // Stops any earlier timer before a new one may be created, so repeated calls do not
            // leave older timers ticking. The stopped instance stays in the field when no new
            // timer is made.
            if(pulseStepTimer != null)
                pulseStepTimer.Stop();

            // A new timer is created only when both the step type and the monitor state match
            // their pool values.
            if ((int)Settings.StepType == ConstantPool.ReadInt32(20399))
            {
                if ((int)MonitorState == ConstantPool.ReadInt32(20403))
                {
                    pulseStepTimer = new System.Windows.Threading.DispatcherTimer();
                    // The five-argument TimeSpan constructor takes days, hours, minutes, seconds
                    // and milliseconds. The int value of StepInterval is therefore the millisecond
                    // part; for example, 250 adds 250 ms.
                    pulseStepTimer.Interval = new System.TimeSpan(
                        ConstantPool.ReadInt32(20407),
                        ConstantPool.ReadInt32(20411),
                        ConstantPool.ReadInt32(20415),
                        ConstantPool.ReadInt32(20419),
                        (int)Settings.StepInterval);

                    pulseStepTimer.Tick += new System.EventHandler(PulseStepTimer_Tick);
                    pulseStepTimer.Start();
                }
            }
            // Column layout is saved from the view after all display changes have been applied.
            SaveColumnsFromView();
        }

    }
}
