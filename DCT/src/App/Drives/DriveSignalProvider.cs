using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommUtils;
using GalbeVan;
using MultiMonitor.VM;
using MultiMonitor.VM.Core;
using MultiMonitor.Utils;
using Utils.Core.IO.Monitoring;
using Utils.Adapter.GUI.Trending.Base.Renderer;
using Utils.Core.IO.Monitoring.Enums;
using Signal = Callbacks.SignalContext;
using DriveCollection = GalbeVan.DriveManager;
using VariableDescriptor = GalbeVan.VariableDescription;
using BitVariable = GalbeVan.AppVariableDescription;
using WordVariable = GalbeVan.FWVariableDescription;
using Utils.Core.GUI.Trending.Data;
using Utils.GUI.Common.Controls.ViewModels;

namespace App.Drives
{
    /// <summary>
    /// Offers online drives, signal types per drive and the signals of each type, and creates one
    /// trend data source per drive on demand. Dispose must be called to unhook the collection
    /// events and stop the data sources.
    /// </summary>
    public class DriveSignalProvider : SignalProviderBase<Drive, object>, IDisposable
    {
        #region Members

        /// <summary>
        /// Created lazily on the first data source request and cleared again when the last data
        /// source is removed, so all per-drive data sources created in between share one store.
        /// </summary>
        private IDataSourceStore _store;

        private readonly DriveCollection _deviceConfiguration;

        private readonly PointDataSourceCollection _pointDataSourceCollection;

        private readonly ILogger _signalStrategyLogger;

        private readonly IList<IBaseValueConverter<double, Signal>> _converters;

        /// <summary>
        /// Stores the different signal types offered for a drive
        /// </summary>
        private readonly IList<ValueSelectorVM<SignalType>> _itemTypes;

        /// <summary>
        /// Signal types offered for drives of other model types
        /// </summary>
        private readonly IList<ValueSelectorVM<SignalType>> _simpleItemTypes;

        /// <summary>
        /// Palette used to color the created datasources.
        /// </summary>
        public readonly ColorPalette PrimaryPalette = new ColorPalette();

        /// <summary>
        /// Palette passed to the created datasources.
        /// </summary>
        public readonly ColorPalette SecondaryPalette = new ColorPalette();

        /// <summary>
        /// IECTypeConverter to get the value ranges of the datatypes
        /// </summary>
        private readonly IECTypeConverter _iecTypeConverter = new IECTypeConverter();

        /// <summary>
        /// These selectors are owned by this instance and are disposed in Dispose; the lists built
        /// from them in the constructor share the same instances.
        /// </summary>
        private readonly List<MenuValueSelector> _itemTypeSelectors = new List<MenuValueSelector>
                                                                 {
                                                                     new MenuValueSelector(SignalType.Field, StringPool.ReadString(28481), AppHost.Localizer.Current),
                                                                     new MenuValueSelector(SignalType.VirtualPort0, StringPool.ReadString(2418), AppHost.Localizer.Current),
                                                                     new MenuValueSelector(SignalType.Item, StringPool.ReadString(28500), AppHost.Localizer.Current),
                                                                     new MenuValueSelector(SignalType.ObsItem, StringPool.ReadString(28523), AppHost.Localizer.Current)
                                                                 };

        /// <summary>
        /// Only Field and VirtualPort0 are offered here, because item based signals are listed only
        /// for TRIVIS drives (see GetTypes).
        /// </summary>
        private readonly List<MenuValueSelector> _simpleItemTypeSelectors = new List<MenuValueSelector>
                                                                                        {
                                                                                            new MenuValueSelector(SignalType.Field, StringPool.ReadString(28481), AppHost.Localizer.Current),
                                                                                            new MenuValueSelector(SignalType.VirtualPort0, StringPool.ReadString(2418), AppHost.Localizer.Current)
                                                                                        };

        /// <summary>
        /// stores all available drives
        /// </summary>
        private readonly Dictionary<Drive, ValueSelectorVM<Drive>> _drives = new Dictionary<Drive, ValueSelectorVM<Drive>>();

        /// <summary>
        /// stores all available signals per drive and type
        /// </summary>
        private readonly Dictionary<Drive, Dictionary<SignalType, ObservableCollection<ValueSelectorVM<object>>>> _signals = new Dictionary<Drive, Dictionary<SignalType, ObservableCollection<ValueSelectorVM<object>>>>();

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="deviceConfigurations">The device configuration that stores all available drives.</param>
        /// <param name="dataSourceCollection">The datasource collection used to register the drive.</param>
        /// <param name="converters">The list of value converters passed to the created datasource visualization objects.</param>
        /// <param name="signalStrategyLogger">The logger passed to the created datasources.</param>
        public DriveSignalProvider(DriveCollection deviceConfigurations, PointDataSourceCollection dataSourceCollection, IList<IBaseValueConverter<double, Signal>> converters, ILogger signalStrategyLogger)
        {
            _converters = converters;
            _deviceConfiguration = deviceConfigurations;
            _pointDataSourceCollection = dataSourceCollection;
            _signalStrategyLogger = signalStrategyLogger;

            // Both handlers are removed again in Dispose; without that the collection would keep
            // this provider alive.
            _pointDataSourceCollection.DataSourceVmRemoved += DataSourceVmRemoved;
            _pointDataSourceCollection.DataSourceSignalsRemoved += DataSourceSignalsRemoved;

            _itemTypes = new List<ValueSelectorVM<SignalType>>(_itemTypeSelectors.ToArray());
            _simpleItemTypes = new List<ValueSelectorVM<SignalType>>(_simpleItemTypeSelectors.ToArray());
        }

        /// <summary>
        /// Gets the data source store that is created by this instance.
        /// </summary>
        public IDataSourceStore Store
        {
            get { return _store; }
        }

        #endregion


        #region Events

        /// <summary>
        /// Called when a datasource visualization object gets removed from the collection.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataSourceVmRemoved(PointDataSourceCollection sender, PointDataSourceVM e)
        {
            // Only drive data sources are stopped here; other data source kinds in the collection
            // are left alone.
            DriveTrendDataSource ds = e.DataSource as DriveTrendDataSource;
            if (ds != null)
            {
                ds.Stop();
            }

            // When the last data source is gone the store is dropped, so the next
            // GetDriveDataSource call starts with a new empty store.
            if (_pointDataSourceCollection.DataSources.Count == 0)
            {
                _store = null;
            }
        }

        /// <summary>
        /// Called when signals are removed from the datasource collection.
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="removedSignals"></param>
        private void DataSourceSignalsRemoved(IPointDataSource collection, IList<Signal> removedSignals)
        {
            // Each removed signal is also dropped from the base class cache so it can be selected
            // and created again.
            for (int i = 0; i < removedSignals.Count; i++)
            {
                Signal removedSignal = removedSignals[i];

                // we need to delete it from the cache
                RemoveSignalFromCache(removedSignal);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the communication types for the given drive.
        /// </summary>
        /// <param name="device">The drive to get the communication types for.</param>
        /// <returns>Returns a list of communication types.</returns>
        public override IList<ValueSelectorVM<SignalType>> GetTypes(Drive device)
        {
            // A drive without an item tree gets the reduced list without Item and ObsItem, so
            // GetSignals is only asked for those types for drives with items.
            if (device.RootGroup == null)
            {
                return _simpleItemTypes;
            }
            else
            {
                return _itemTypes;
            }
        }

        /// <summary>
        /// Returns a list of all online drives available in the configuration.
        /// </summary>
        /// <returns></returns>
        public override IList<ValueSelectorVM<Drive>> GetDevices()
        {
            // Drives going offline are removed and newly online drives added; drives that stay
            // online keep their existing selector instance, so a UI selection bound to it stays
            // valid.
            for (int i = 0; i < _deviceConfiguration.Drives.Count; i++)
            {
                Drive drive = _deviceConfiguration.Drives[i];
                if (_drives.ContainsKey(drive) && !drive.IsOnline)
                {
                    // Removing only the selector; signal lists cached in _signals for that drive
                    // are kept and reused when it comes online again.
                    _drives.Remove(drive);
                }
                else if (!_drives.ContainsKey(drive) && drive.IsOnline)
                {
                    _drives.Add(drive, new ValueSelectorVM<Drive>(drive, drive.DriveName));
                }
            }

            foreach (Drive removedDrive in _drives.Keys.Where(d => !_deviceConfiguration.Drives.Contains(d)).ToList())
            {
                _drives.Remove(removedDrive);
            }

            // map the drives to valueselectors
            return _drives.Values.ToList();
        }

        /// <summary>
        /// Get the list of signals that matches the given drive and communication type.
        /// </summary>
        /// <param name="drive"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public override IList<ValueSelectorVM<object>> GetSignals(Drive drive, SignalType type)
        {
            // The per-drive and per-type collections are created once and then updated in place,
            // so a view bound to the returned collection sees later changes.
            if (!_signals.ContainsKey(drive))
            {
                _signals.Add(drive, new Dictionary<SignalType, ObservableCollection<ValueSelectorVM<object>>>());
            }

            Dictionary<SignalType, ObservableCollection<ValueSelectorVM<object>>> driveSignals = _signals[drive];
            if (!driveSignals.ContainsKey(type))
            {
                driveSignals.Add(type, new ObservableCollection<ValueSelectorVM<object>>());
            }

            ObservableCollection<ValueSelectorVM<object>> typeSignals = driveSignals[type];

            switch (type)
            {
                case SignalType.Field:
                    {
                        SortedList<string, VariableDescriptor> items = drive.DriveCommunication.GetApplicationVariableDescriptions();
                        if (items != null)
                        {
                            // The merge runs only when the counts differ. A change that swaps one
                            // field for another while keeping the count is not picked up here.
                            if (items.Count != typeSignals.Count)
                            {
                                // remove the signals that are no longer available
                                for (int i = 0; i < typeSignals.Count; )
                                {
                                    ValueSelectorVM<object> signal = typeSignals[i];
                                    if (items.ContainsKey(signal.Name))
                                    {
                                        ++i;
                                    }
                                    else
                                    {
                                        typeSignals.Remove(signal);
                                    }
                                }

                                // add the missing signals
                                for (int i = 0; i < items.Keys.Count; i++)
                                {
                                    string key = items.Keys[i];
                                    // Matching is by name, so an entry that survived the removal
                                    // loop is not added twice.
                                    List<ValueSelectorVM<object>> existingVsm = typeSignals.Where(p => p.Name == key).ToList();
                                    if (existingVsm.Count == 0)
                                    {
                                        typeSignals.Add(new ItemSelectorViewModel(items[key], items[key].Name, new NamedItemDescriptor(items[key])));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // add an error object to the list
                            typeSignals.Clear();
                            typeSignals.Add(new ValueSelectorVM<object>(null, AppHost.Localizer.GetLocalizedString("NoVirtualPortSignalFields")));
                        }
                        break;
                    }

                case SignalType.VirtualPort0:
                    {
                        SortedList<string, VariableDescriptor> items = drive.DriveCommunication.GetFirmwareVariableDescriptions();
                        if (items != null)
                        {
                            // Unlike the field case the whole list is rebuilt, so existing
                            // selector instances are replaced whenever the count changes.
                            if (items.Count != typeSignals.Count)
                            {
                                typeSignals.Clear();

                                for (int i = 0; i < items.Keys.Count; i++)
                                {
                                    string key = items.Keys[i];
                                    typeSignals.Add(new ItemSelectorViewModel(items[key], items[key].Name, new NamedItemDescriptor(items[key])));
                                }
                            }

                        }
                        else
                        {
                            // add an error object to the list
                            typeSignals.Clear();
                            typeSignals.Add(new ValueSelectorVM<object>(null, AppHost.Localizer.GetLocalizedString("NoVirtualPortSignalFields")));
                        }
                        break;
                    }

                case SignalType.Item:
                    // the drive's visible parameters (the items of its tree), special types left out
                    List<Item> itemsAll = drive.GetItems().Where(i => i.Type == Item.ItemType.Parameter && !i.IsSpecialType() && i.Visible).ToList();
                    MergeItemsSignals(typeSignals, itemsAll);
                    break;
                case SignalType.ObsItem:
                    // the drive's visible monitor signals, without the unaccounted value (ID 0)
                    List<Item> itemsObs = drive.GetItems().Where(i => i.Type == Item.ItemType.MonitorSignal && !i.IsSpecialType() && i.Visible && i.ItemID != 0).ToList();
                    MergeItemsSignals(typeSignals, itemsObs);
                    break;
            }

            return typeSignals;
        }

        /// <summary>
        /// Brings the selector list in line with the item list, keeping existing selectors for
        /// items still present. Like the field case it does nothing while the counts are equal.
        /// </summary>
        private void MergeItemsSignals(IList<ValueSelectorVM<object>> signals, IList<Item> items)
        {
            // build an item collection
            if (items.Count != signals.Count)
            {
                // Remove strange values
                for (int i = 0; i < signals.Count; )
                {
                    ValueSelectorVM<object> signal = signals[i];
                    // if its an item
                    Item signalItem = signal.Value as Item;
                    if (signalItem != null)
                    {
                        // and it already exists in the selection box ... 
                        if (items.Contains(signalItem))
                        {
                            ++i;
                            continue;
                        }
                        // ... otherwise remove it
                        signals.Remove(signal);
                    }
                    else
                    {
                        // the item cannot be an item, maybe a "drive not online" item that has to be removed.
                        signals.Remove(signal);
                    }
                }
                // Add device signals

                for (int i = 0; (i < items.Count); ++i)
                {
                    Item currentItem = items[i];
                    // try to find the same item in the data source
                    List<ValueSelectorVM<object>> existingVsm = signals.Where(p => p.Value == currentItem).ToList();
                    // we found no existing item, so we add a new one
                    if (existingVsm.Count == 0)
                    {
                        // Items without a name are never listed, so with at least one unnamed item
                        // the counts stay unequal and the merge runs on every call.
                        if (!string.IsNullOrEmpty(currentItem.ItemName))
                        {
                            signals.Add(new ItemSelectorViewModel(currentItem, string.Format(StringPool.ReadString(28413), currentItem.ItemIndex, currentItem.ItemID, currentItem.ItemName), new DomainItemDescriptor(currentItem)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the datasource of the given drive and creates it if needed.
        /// </summary>
        /// <param name="drive">The drive to get the internal datasource for.</param>
        /// <returns>Returns the datasource of the given drive.</returns>
        private DriveTrendDataSource GetDriveDataSource(Drive drive)
        {
            // At most one data source per drive is expected; SingleOrDefault throws if two are
            // registered for the same drive.
            ControllablePointDataSourceVM<Drive> ds = _pointDataSourceCollection.DataSourcesVm.OfType<ControllablePointDataSourceVM<Drive>>().SingleOrDefault(a => a.Device == drive);

            // Created before the lookup result is used so a newly built data source always gets a
            // store, also after the store was cleared on removal of the last data source.
            if (_store == null)
            {
                _store = new DataSourceStore();
            }

            if (ds == null)
            {
                DriveTrendDataSource mds = new DriveTrendDataSource(drive, SecondaryPalette, _store, _signalStrategyLogger);
                ControllablePointDataSourceVM<Drive> dataSourceVm = new ControllablePointDataSourceVM<Drive>(mds, _converters, _signalStrategyLogger);
                // Each new drive data source takes the next primary colour; the secondary palette
                // is handed on to the data source itself.
                dataSourceVm.Color = ArgbColorConverter.ToColor(PrimaryPalette.NextColor());
                ds = dataSourceVm;
                _pointDataSourceCollection.AddDataSource(ds);
            }

            // Yields null if a data source for this drive exists but is not a
            // DriveTrendDataSource; callers then fail on ds.Devices.
            return ds.ControllableDataSource as DriveTrendDataSource;
        }

        /// <summary>
        /// Creates a signal for the given drive and signal.
        /// </summary>
        /// <param name="valueSelectordevice">The drive to create the signal for.</param>
        /// <param name="type">The communication type to create the signal for.</param>
        /// <param name="valueSelectorsignal">The required signal.</param>
        public override void CreateSignal(ValueSelectorVM<Drive> valueSelectordevice, ValueSelectorVM<SignalType> type, ValueSelectorVM<object> valueSelectorsignal)
        {
            Drive device = valueSelectordevice.Value;
            object content = valueSelectorsignal.Value;

            DriveTrendDataSource ds = GetDriveDataSource(device);
            // Items carry their own limits and decimals; variable descriptors get their limits
            // from the IEC data type instead.
            if (content is Item)
            {
                Item item = content as Item;
                ChannelSettings intsig = new ChannelSettings(ds.Devices[0], item.ItemName);
                intsig.Decimals = (uint)item.EditableDecimals;
                intsig.DataType = (uint)item.ItemIECType;
                intsig.VariableModule = (uint)item.MTR.m_Module;
                intsig.VariableRow = (uint)item.MTR.m_Row;
                intsig.VariableTable = (uint)item.MTR.m_Table;
                intsig.VariableID = (uint)item.ItemID;
                intsig.MonitorMax = double.TryParse(item.ItemMax, out double itemMax) ? itemMax : 0;
                intsig.MonitorMin = double.TryParse(item.ItemMin, out double itemMin) ? itemMin : 0;
                intsig.Unit = item.ItemUnit;

                // Both checks run, and Type is left unchanged for items that are neither bool nor
                // float.
                if (item.ItemIECType == (int)IECDataTypes.BOOL)
                {
                    intsig.Type = SignalType.Item;
                }

                if (item.ItemIECType == (int)IECDataTypes.REAL || item.ItemIECType == (int)IECDataTypes.LREAL)
                {
                    intsig.Type = SignalType.ObsItem;
                }

                ds.AddSignal(intsig);
                AddSignalToCache(intsig, valueSelectordevice, type, valueSelectorsignal);
                return;
            }

            if (content is VariableDescriptor)
            {
                VariableDescriptor channel = content as VariableDescriptor;
                uint channelDecimals = 0;

                // Only these two data types get four decimals; all others show none.
                if (channel.IECType == ConstantPool.ReadInt32(5476) || channel.IECType == ConstantPool.ReadInt32(5480))
                {
                    channelDecimals = 4;
                }

                ChannelSettings intsig = new ChannelSettings(ds.Devices[0], channel.Name);
                intsig.Decimals = channelDecimals;
                intsig.DataType = (uint)channel.IECType;
                intsig.VariableModule = (uint)channel.Module;
                intsig.VariableRow = (uint)channel.Row;
                intsig.VariableTable = (uint)channel.Table;
                intsig.MonitorMin = _iecTypeConverter.GetMinValue(channel.IECType);
                intsig.MonitorMax = _iecTypeConverter.GetMaxValue(channel.IECType);

                // A variable that is neither bit nor word keeps the default Type.
                if (content is BitVariable)
                {
                    intsig.Type = SignalType.Field;
                }

                if (content is WordVariable)
                {
                    intsig.Type = SignalType.VirtualPort0;
                }

                ds.AddSignal(intsig);
                AddSignalToCache(intsig, valueSelectordevice, type, valueSelectorsignal);
                return;
            }

            // Reached for null content and any value type other than Item or VariableDescriptor,
            // including the null error entries in the lists.
            throw new NotImplementedException(StringPool.ReadString(28436));
        }

        /// <summary>
        /// Recreates the previously saved signals.
        /// </summary>
        /// <param name="signal"></param>
        public void RestorePreviousSignal(DCT.MultiMonitoring.Models.PreviousSignal signal)
        {
            // Matching is by drive name among online drives only, so a saved signal for an offline
            // or renamed drive is skipped silently.
            ValueSelectorVM<Drive> driveSelection = GetDevices().FirstOrDefault(device => device.Name == signal.DeviceName);
            if (driveSelection == null)
            {
                return;
            }

            // Rejects a saved type that this drive's model no longer offers, e.g. an Item signal
            // saved for a drive that is now not TRIVIS.
            ValueSelectorVM<SignalType> typeSelection = GetTypes(driveSelection.Value).FirstOrDefault(signalType => signalType.Value == signal.Type);
            if (typeSelection == null)
            {
                return;
            }

            // Only checks that the signal still exists by name; the settings below come from the
            // saved signal, not from the current item.
            ValueSelectorVM<object> signalSelection = GetSignals(driveSelection.Value, signal.Type).FirstOrDefault(selection => (selection.Value is Item && ((Item)selection.Value).ItemName == signal.Name) ||
                                                                                                                            (selection.Value is VariableDescriptor && ((VariableDescriptor)selection.Value).Name == signal.Name));
            if (signalSelection == null)
            {
                return;
            }

            DriveTrendDataSource ds = GetDriveDataSource(driveSelection.Value);

            ChannelSettings intsig = new ChannelSettings(ds.Devices[0], signal.Name);
            intsig.Decimals = signal.Decimals;
            intsig.DataType = signal.DataType;
            intsig.VariableModule = signal.VariableModule;
            intsig.VariableRow = signal.VariableRow;
            intsig.VariableTable = signal.VariableTable;
            intsig.VariableID = signal.VariableId;
            intsig.MonitorMax = signal.MonitorMax;
            intsig.MonitorMin = signal.MonitorMin;
            intsig.Unit = signal.Unit;
            intsig.Type = signal.Type;

            ds.AddSignal(intsig);
            AddSignalToCache(intsig, driveSelection, typeSelection, signalSelection);
        }

        /// <summary>
        /// Stops the used datasources.
        /// </summary>
        public void Dispose()
        {
            // Disposes every data source view model in the collection, not only those this
            // provider created.
            foreach (PointDataSourceVM dataSourceVm in _pointDataSourceCollection.DataSourcesVm)
            {
                dataSourceVm.Dispose();
            }
            _pointDataSourceCollection.DataSourceVmRemoved -= DataSourceVmRemoved;
            _pointDataSourceCollection.DataSourceSignalsRemoved -= DataSourceSignalsRemoved;

            foreach (MenuValueSelector selector in _itemTypeSelectors)
            {
                selector.Dispose();
            }

            foreach (MenuValueSelector selector in _simpleItemTypeSelectors)
            {
                selector.Dispose();
            }
        }

        #endregion
    }
}
