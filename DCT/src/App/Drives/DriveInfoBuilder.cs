/*
 * Builds the tree of information groups shown for a connected drive, and moves drive-information
 * values between the device model and a stored snapshot. UpdateDriveInfo connects MCB, then
 * SetMCAVersion picks by drive kind which groups to build. AddSingleDriveInfo fills status,
 * version, communication, board, keypad and power groups according to the controller type and
 * attaches them to MCB.RootNode in a fixed display order. RefreshDrive asks MCB for the settings
 * and, in detail mode, copies the values of MCB.InfosOrderedForStandard into
 * device.DriveInformation. UpdateDriverInfoValues later writes those stored values back onto the
 * entries by matching Type. All codes, keys and labels come from ConstantPool and StringPool
 * lookups, and labels are passed through the message catalog.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace App.Drives
{
    using System.Diagnostics;

    using GalbeVan;
    using FileHandler;
    using FileHandler.DCTArchiveFile.DTO;

    /// <summary>
    /// Has no fields and every member is static, so all state lives in the Drive that is passed in.
    /// The order of calls on one Drive is what counts: a detail RefreshDrive fills
    /// device.DriveInformation, and a later UpdateDriveInfo reads that snapshot when it rebuilds
    /// the tree.
    /// </summary>
    public class DriveInfoBuilder
    {
        /// <summary>
        /// Public entry that rebuilds the information tree. MCB.Connect runs before any node is
        /// built, with two translated catalog texts as arguments. SetMCAVersion then only adds
        /// groups to MCB.RootNode; nothing in this class removes nodes from the root.
        /// </summary>
        public static void UpdateDriveInfo(Drive device)
        {
            device.CommunicationSettings.MCB.Connect(AppSettings.MessageCatalog.Translate(StringPool.ReadString(43930)), AppSettings.MessageCatalog.Translate(StringPool.ReadString(43967)));

            // Despite its name, SetMCAVersion builds every group for the drive kind, not only
            // version entries. An exception from Connect skips this step, because UpdateDriveInfo
            // has no catch of its own.
            SetMCAVersion(device);

        }

        /// <summary>
        /// Returns true when the settings read, and in detail mode the snapshot, both completed.
        /// Returns false when any exception was raised; the exception is logged rather than
        /// rethrown. Timing is traced on both outcomes.
        /// </summary>
        public static bool RefreshDrive(Drive device, bool isDetail)
        {
            // Started before the try block so that the finally block can always stop it, even when
            // GetSettings throws at once.
            Stopwatch stopWatch = ElapsedTimer.StartStopWatch();
            try
            {
                // GetSettings receives the drive itself and the detail flag. If it throws, the
                // snapshot below is skipped and the previous DriveInformation stays in place
                // unchanged.
                device.CommunicationSettings.MCB.GetSettings(device, isDetail);
                // Each detail refresh replaces DriveInformation with a new object, so values from
                // an older snapshot are not merged in. A non-detail refresh leaves the old
                // snapshot untouched, and it stays valid for the next UpdateDriveInfo.
                if (isDetail)
                {
                    //It's very important to add the driveinfo only in detail because it's used for the identification of the device, needed to select the right driver version.
                    device.DriveInformation = new DriveInfo { Infos = GetDriveInformation(device) };
                }
                // Reached only when neither call threw. A non-detail refresh reports success
                // without touching DriveInformation.
                return true;
            }
            catch (Exception ex)
            {
                // Thread aborts are kept out of the error log. Every other exception message gets
                // a pooled prefix and is formatted into an Error-severity entry.
                if (!(ex is ThreadAbortException)) ErrorLog.Write(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(44004)) + TextHelper.FormatMessage(ex.Message), LogEntry.LogSeverity.Error));
                // The caller learns only success or failure. The exception details are available
                // only through the log entry written above.
                return false;
            }
            finally
            {
                // The trace label is a pooled prefix followed by the flag's text, True or False.
                // This lets detail and non-detail refresh timings be told apart in the trace.
                ElapsedTimer.StopStopWatchToTrace(stopWatch, StringPool.ReadString(44017) + isDetail);
            }
        }

        /// <summary>
        /// Converts the device's ordered info entries into plain DriveInfoObject pairs of Value and
        /// Type, keeping their order. Each entry is cast to DriveNode to read Value, so an entry of
        /// another class throws InvalidCastException; RefreshDrive catches it and returns false. An
        /// empty source list yields an empty snapshot, which SetMCAVersion then treats like a
        /// missing one.
        /// </summary>
        static List<DriveInfoObject> GetDriveInformation(Drive device)
        {

            List<DriveInfoEntry> listDriveInfoObjectFromDevice = device.CommunicationSettings.MCB.InfosOrderedForStandard;
            // ConvertAll builds a new list of the same length and order. Later changes to the MCB
            // list therefore do not change the snapshot's list.
            return listDriveInfoObjectFromDevice.ConvertAll(delegate (DriveInfoEntry Info) { return new DriveInfoObject { Value = ((DriveNode)Info).Value, Type = Info.Type }; });
        }

        /// <summary>
        /// The reverse of GetDriveInformation. For each device entry it finds the first stored
        /// object with the same Type and copies that object's Value onto the entry. A device entry
        /// with no stored match, or whose match has a null Value, keeps its current value. If
        /// several stored objects share a Type, only the first one found by List.Find is used.
        /// Requires device.DriveInformation and its Infos to be non-null, which SetMCAVersion
        /// checks before calling.
        /// </summary>
        static void UpdateDriverInfoValues(Drive device)
        {
            List<DriveInfoObject> driveInfoObjectListFromDriver = device.DriveInformation.Infos;
            List<DriveInfoEntry> driveInfoObjectListFromDevice = device.CommunicationSettings.MCB.InfosOrderedForStandard;

            // Holds the monitor of the device list for the whole loop, so other code that locks
            // the same list object waits until all values are copied. The stored snapshot list is
            // not locked.
            lock (driveInfoObjectListFromDevice)
            {
                //Loop thru all the info read from the device
                foreach (DriveInfoEntry Info in driveInfoObjectListFromDevice)
                {
                    //Search for the corresponding info in local list
                    DriveInfoObject driverInfoObjectMatchedInLocalList = driveInfoObjectListFromDriver.Find(driveInfoObjectInLocalList => driveInfoObjectInLocalList.Type == Info.Type);
                    //If its not null the update it with value
                    if (driverInfoObjectMatchedInLocalList != null)
                    {
                        // Example: a stored object of the matching Type with Value null is
                        // skipped, so a value already on the device entry is not overwritten with
                        // null.
                        if (driverInfoObjectMatchedInLocalList.Value != null)
                        {
                            ((DriveNode)Info).Value = driverInfoObjectMatchedInLocalList.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses how to build the tree from device.DriveProperties.Type. The ELSE kind gets only
        /// the controller-dependent groups, and a pooled flag decides whether power-component info
        /// is included. The two kinds listed together in the second case also use the stored
        /// snapshot and the driver-file entries. Any other kind builds nothing, because the switch
        /// has no default.
        /// </summary>
        static void SetMCAVersion(Drive device)
        {
            switch (device.DriveProperties.Type)
            {
                case DriveProperties.DriveKind.ELSE:
                    // The ELSE kind never calls AddMultiDriveInfo, so no driver-file entries
                    // appear for it. Its device node reaches the root only from inside
                    // AddSingleDriveInfo, and not at all when the controller matches none of that
                    // method's branches.
                    AddSingleDriveInfo(device, GenerateDeviceInfoNode(device), ConstantPool.ReadInt32(10552) != 0);
                    break;
                // Both kinds share one body. What they get depends only on whether a non-empty
                // snapshot exists.
                case DriveProperties.DriveKind.MONDEO_DCT6:
                case DriveProperties.DriveKind.MONDEO_DCT6_FRONT:
                    // One device node is built and shared. AddSingleDriveInfo may attach it to the
                    // root and add entries to it, and AddMultiDriveInfo later appends driver-file
                    // entries to the same object, which is already in the tree by then.
                    GroupNode2 deviceInfoNode = GenerateDeviceInfoNode(device);
                    // A null DriveInformation, null Infos or empty Infos all fall through to the
                    // fallback below. For example, this happens when RefreshDrive has never run in
                    // detail mode. Power-component info is requested on the snapshot path only
                    // when device.PowerComponentInfo is set.
                    if (device.DriveInformation != null)
                    {
                        if (device.DriveInformation.Infos != null)
                        {
                            if (device.DriveInformation.Infos.Count > 0)
                            {
                                //If there are some info in drive object
                                AddSingleDriveInfo(device, deviceInfoNode, device.PowerComponentInfo != null);
                                // Runs after AddSingleDriveInfo has filled the tree. It copies
                                // stored values onto whatever entries MCB.InfosOrderedForStandard
                                // returns at that time.
                                UpdateDriverInfoValues(device);
                                //Add the driver file info to the node
                                AddMultiDriveInfo(device, deviceInfoNode);
                                // Leaving the switch here skips the fallback lines. On this path
                                // the device node reaches the root only through
                                // AddSingleDriveInfo, which keeps it from being added a second
                                // time.
                                break;
                            }
                        }
                    }
                    //The drive info is missing
                    AddMultiDriveInfo(device, deviceInfoNode);
                    // Fallback when no stored info exists: only the identification and driver-file
                    // entries are shown. The device node is attached here because
                    // AddSingleDriveInfo was not called.
                    device.CommunicationSettings.MCB.RootNode.Add(deviceInfoNode);
                    break;
            }
        }

        /// <summary>
        /// Creates a fresh group with three identification entries: drive name, brand and drive
        /// type from device.CommunicationSettings.Identification. Each entry has a single signal
        /// reference and a pooled flag. A new instance is returned on every call, so device nodes
        /// are never shared between rebuilds.
        /// </summary>
        static GroupNode2 GenerateDeviceInfoNode(Drive device)
        {
            GroupNode2 deviceInfoNode = new GroupNode2(StringPool.ReadString(44074), AppSettings.MessageCatalog.Translate(StringPool.ReadString(15022)));
            deviceInfoNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10564), StringPool.ReadString(2409), AppSettings.MessageCatalog.Translate(StringPool.ReadString(5713)), device.CommunicationSettings.Identification.DriveName, new SimpleSignalReference(ConstantPool.ReadInt32(10568)), ConstantPool.ReadInt32(10572) != 0));
            deviceInfoNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10576), StringPool.ReadString(44089), AppSettings.MessageCatalog.Translate(StringPool.ReadString(44100)), device.CommunicationSettings.Identification.Brand, new SimpleSignalReference(ConstantPool.ReadInt32(10580)), ConstantPool.ReadInt32(10584) != 0));
            deviceInfoNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10588), StringPool.ReadString(2558), AppSettings.MessageCatalog.Translate(StringPool.ReadString(44137)), device.CommunicationSettings.Identification.DriveType, new SimpleSignalReference(ConstantPool.ReadInt32(10592)), ConstantPool.ReadInt32(10596) != 0));
            return deviceInfoNode;
        }

        /// <summary>
        /// Builds the controller-specific groups and attaches them to MCB.RootNode; the order of
        /// the Add calls is the display order. There are three branches: two pooled controller
        /// codes; one named controller value or a third pooled code; and ControllerType.Mca. A
        /// controller that matches none of them leaves the root unchanged. addPowerInfo is read
        /// only in the second branch.
        /// </summary>
        static void AddSingleDriveInfo(Drive device, GroupNode2 deviceInfoNode, bool addPowerInfo = false)
        {
            // All three groups are created up front for every controller. Each branch then decides
            // which of them it fills and attaches.
            GroupNode2 statusNode = new GroupNode2(StringPool.ReadString(28500), AppSettings.MessageCatalog.Translate(StringPool.ReadString(14726)));
            GroupNode2 versionNode = new GroupNode2(StringPool.ReadString(44174), AppSettings.MessageCatalog.Translate(StringPool.ReadString(44207)));
            GroupNode2 communicationNode = new GroupNode2(StringPool.ReadString(44244), AppSettings.MessageCatalog.Translate(StringPool.ReadString(44287)));
            // Out targets for GetCommunicationInfo. Each branch fills them right before it builds
            // its mode-dependent connection entry.
            string commKey, commLabel, commValue;
            ControllerType controller = device.CommunicationSettings.Controller;

            // First branch: the controller's integer value is compared with two pooled codes. Any
            // enum value that casts to either code takes this path.
            if ((int)controller == ConstantPool.ReadInt32(10604) || (int)controller == ConstantPool.ReadInt32(10608))
            {
                // Most version entries in this branch start with an empty value and carry only
                // their signal reference. Firmware, bootloader, parameter, part number, hardware
                // revision and serial number are filled from MicroVersionInfos.
                versionNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10616), StringPool.ReadString(44324), AppSettings.MessageCatalog.Translate(StringPool.ReadString(5406)), string.Empty, new SimpleSignalReference(ConstantPool.ReadInt32(10620)), ConstantPool.ReadInt32(10624) != 0));
                versionNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10628), StringPool.ReadString(44353), AppSettings.MessageCatalog.Translate(StringPool.ReadString(5443)), string.Empty, new SimpleSignalReference(ConstantPool.ReadInt32(10632)), ConstantPool.ReadInt32(10636) != 0));
                versionNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10640), StringPool.ReadString(44394), AppSettings.MessageCatalog.Translate(StringPool.ReadString(44439)), device.CommunicationSettings.Identification.MicroVersionInfos.FirmwareVersion, new SimpleSignalReference(ConstantPool.ReadInt32(10644)), ConstantPool.ReadInt32(10648) != 0));
                versionNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10652), StringPool.ReadString(44476), AppSettings.MessageCatalog.Translate(StringPool.ReadString(5480)), string.Empty, new SimpleSignalReference(ConstantPool.ReadInt32(10656)), ConstantPool.ReadInt32(10660) != 0));
                versionNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10664), StringPool.ReadString(44495), AppSettings.MessageCatalog.Translate(StringPool.ReadString(5517)), string.Empty, new SimpleSignalReference(ConstantPool.ReadInt32(10668)), ConstantPool.ReadInt32(10672) != 0));
                versionNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10676), StringPool.ReadString(44524), AppSettings.MessageCatalog.Translate(StringPool.ReadString(44547)), string.Empty, new SimpleSignalReference(ConstantPool.ReadInt32(10680)), ConstantPool.ReadInt32(10684) != 0));
                versionNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10688), StringPool.ReadString(44584), AppSettings.MessageCatalog.Translate(StringPool.ReadString(44617)), string.Empty, new SimpleSignalReference(ConstantPool.ReadInt32(10692)), ConstantPool.ReadInt32(10696) != 0));
                versionNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10700), StringPool.ReadString(44654), AppSettings.MessageCatalog.Translate(StringPool.ReadString(44673)), device.CommunicationSettings.Identification.MicroVersionInfos.BootloaderVersion, new SimpleSignalReference(ConstantPool.ReadInt32(10704)), ConstantPool.ReadInt32(10708) != 0));
                versionNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10712), StringPool.ReadString(44710), AppSettings.MessageCatalog.Translate(StringPool.ReadString(44739)), device.CommunicationSettings.Identification.MicroVersionInfos.ParameterVersion, new SimpleSignalReference(ConstantPool.ReadInt32(10716)), ConstantPool.ReadInt32(10720) != 0));
                // Part number and hardware revision are built as locals so that FailedToRead can
                // be set from a pooled flag before each is added.
                DriveInfoEntry partNumberEntry = new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10724), StringPool.ReadString(44776), AppSettings.MessageCatalog.Translate(StringPool.ReadString(44785)), device.CommunicationSettings.Identification.MicroVersionInfos.PartNumber, new SimpleSignalReference(ConstantPool.ReadInt32(10728)), ConstantPool.ReadInt32(10732) != 0);
                partNumberEntry.FailedToRead = ConstantPool.ReadInt32(10736) != 0;
                versionNode.Add(partNumberEntry);
                DriveInfoEntry hardwareEntry = new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10740), StringPool.ReadString(44822), AppSettings.MessageCatalog.Translate(StringPool.ReadString(44831)), device.CommunicationSettings.Identification.MicroVersionInfos.HardwareRevision, new SimpleSignalReference(ConstantPool.ReadInt32(10744)), ConstantPool.ReadInt32(10748) != 0);
                hardwareEntry.FailedToRead = ConstantPool.ReadInt32(10752) != 0;
                versionNode.Add(hardwareEntry);
                // The serial-number entry is added only when SerialNumber is neither null nor
                // empty. Otherwise the version group has one entry fewer.
                if (!String.IsNullOrEmpty(device.CommunicationSettings.Identification.SerialNumber))
                {
                    versionNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10756), StringPool.ReadString(44868), AppSettings.MessageCatalog.Translate(StringPool.ReadString(44895)), device.CommunicationSettings.Identification.SerialNumber, new SimpleSignalReference(ConstantPool.ReadInt32(10760)), ConstantPool.ReadInt32(10764) != 0));
                }
                // Four connection entries with empty values come first. They are followed by the
                // one whose key, label and value depend on the communication mode.
                communicationNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10768), StringPool.ReadString(44932), AppSettings.MessageCatalog.Translate(StringPool.ReadString(44955)), string.Empty, new SimpleSignalReference(ConstantPool.ReadInt32(10772)), ConstantPool.ReadInt32(10776) != 0));
                communicationNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10780), StringPool.ReadString(44992), AppSettings.MessageCatalog.Translate(StringPool.ReadString(45015)), string.Empty, new SimpleSignalReference(ConstantPool.ReadInt32(10784)), ConstantPool.ReadInt32(10788) != 0));
                communicationNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10792), StringPool.ReadString(45052), AppSettings.MessageCatalog.Translate(StringPool.ReadString(45079)), string.Empty, new SimpleSignalReference(ConstantPool.ReadInt32(10796)), ConstantPool.ReadInt32(10800) != 0));
                communicationNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10804), StringPool.ReadString(45116), AppSettings.MessageCatalog.Translate(StringPool.ReadString(45145)), string.Empty, new SimpleSignalReference(ConstantPool.ReadInt32(10808)), ConstantPool.ReadInt32(10812) != 0));
                GetCommunicationInfo(device, out commKey, out commLabel, out commValue);
                communicationNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10816), commKey, commLabel, commValue, new SimpleSignalReference(ConstantPool.ReadInt32(10820)), ConstantPool.ReadInt32(10824) != 0));
                // In this branch the board group holds two entries, both with empty values.
                GroupNode2 boardNode = new GroupNode2(StringPool.ReadString(45182), AppSettings.MessageCatalog.Translate(StringPool.ReadString(45195)));
                boardNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10828), StringPool.ReadString(45232), AppSettings.MessageCatalog.Translate(StringPool.ReadString(5258)), string.Empty, new SimpleSignalReference(ConstantPool.ReadInt32(10832)), ConstantPool.ReadInt32(10836) != 0));
                boardNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10840), StringPool.ReadString(45253), AppSettings.MessageCatalog.Translate(StringPool.ReadString(5295)), string.Empty, new SimpleSignalReference(ConstantPool.ReadInt32(10844)), ConstantPool.ReadInt32(10848) != 0));
                // Attach order in this branch: device, version, board, then communication. The
                // status group is not attached here.
                device.CommunicationSettings.MCB.RootNode.Add(deviceInfoNode);
                device.CommunicationSettings.MCB.RootNode.Add(versionNode);
                device.CommunicationSettings.MCB.RootNode.Add(boardNode);
                device.CommunicationSettings.MCB.RootNode.Add(communicationNode);
            }
            else if (controller == ControllerType.Mondeo || (int)controller == ConstantPool.ReadInt32(10612))
            {
                // Second branch: the version entries and three device-node entries read the
                // version-info object that the identification keeps for this controller. The part
                // number and the two entries after it go into the shared device node, not the
                // version group.
                versionNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10852), StringPool.ReadString(45284), AppSettings.MessageCatalog.Translate(StringPool.ReadString(5332)), device.CommunicationSettings.Identification.MondeoVersionInfos.AlgoVersion, new SimpleSignalReference(ConstantPool.ReadInt32(10856)), ConstantPool.ReadInt32(10860) != 0));
                versionNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10864), StringPool.ReadString(45311), AppSettings.MessageCatalog.Translate(StringPool.ReadString(5369)), device.CommunicationSettings.Identification.MondeoVersionInfos.Bootversion, new SimpleSignalReference(ConstantPool.ReadInt32(10868)), ConstantPool.ReadInt32(10872) != 0));
                versionNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10876), StringPool.ReadString(45348), AppSettings.MessageCatalog.Translate(StringPool.ReadString(45375)), device.CommunicationSettings.Identification.MondeoVersionInfos.Internal_Version, new SimpleSignalReference(ConstantPool.ReadInt32(10880)), ConstantPool.ReadInt32(10884) != 0));
                versionNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10888), StringPool.ReadString(45412), AppSettings.MessageCatalog.Translate(StringPool.ReadString(45443)), device.CommunicationSettings.Identification.MondeoVersionInfos.ECUVariant, new SimpleSignalReference(ConstantPool.ReadInt32(10892)), ConstantPool.ReadInt32(10896) != 0));
                deviceInfoNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10900), StringPool.ReadString(44776), AppSettings.MessageCatalog.Translate(StringPool.ReadString(44785)), device.CommunicationSettings.Identification.MondeoVersionInfos.PartNumber, new SimpleSignalReference(ConstantPool.ReadInt32(10904)), ConstantPool.ReadInt32(10908) != 0));
                deviceInfoNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10912), StringPool.ReadString(45480), AppSettings.MessageCatalog.Translate(StringPool.ReadString(45489)), device.CommunicationSettings.Identification.MondeoVersionInfos.Identification, new SimpleSignalReference(ConstantPool.ReadInt32(10916)), ConstantPool.ReadInt32(10920) != 0));
                deviceInfoNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10924), StringPool.ReadString(44868), AppSettings.MessageCatalog.Translate(StringPool.ReadString(44895)), device.CommunicationSettings.Identification.MondeoVersionInfos.ProductionDate, new SimpleSignalReference(ConstantPool.ReadInt32(10928)), ConstantPool.ReadInt32(10932) != 0));
                // This entry and several below use the constructor overload without a signal
                // reference.
                deviceInfoNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10936), StringPool.ReadString(45526), AppSettings.MessageCatalog.Translate(StringPool.ReadString(45577)), string.Empty, ConstantPool.ReadInt32(10940) != 0));
                // Starts from a pooled default; TryParse of the MCARandom text then assigns its
                // result. The number is used as an offset added to the first argument of six
                // status signal references below.
                int mondeoMCARand = ConstantPool.ReadInt32(10944);
                Int32.TryParse(device.CommunicationSettings.Identification.MondeoVersionInfos.MCARandom, out mondeoMCARand);
                statusNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10948), StringPool.ReadString(2409), AppSettings.MessageCatalog.Translate(StringPool.ReadString(5713)), string.Empty, new SignalReference(ConstantPool.ReadInt32(10952), ConstantPool.ReadInt32(10956), ConstantPool.ReadInt32(10960)), ConstantPool.ReadInt32(10964) != 0));
                // Example: if MCARandom parses to 5, this reference's first argument is its pooled
                // base plus 5. The first status entry above is the only status entry built without
                // the offset.
                statusNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10968), StringPool.ReadString(44174), AppSettings.MessageCatalog.Translate(StringPool.ReadString(44207)), string.Empty, new SignalReference(ConstantPool.ReadInt32(10972) + mondeoMCARand, ConstantPool.ReadInt32(10976), ConstantPool.ReadInt32(10980)), ConstantPool.ReadInt32(10984) != 0));
                statusNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(10988), StringPool.ReadString(45232), AppSettings.MessageCatalog.Translate(StringPool.ReadString(5258)), string.Empty, new SignalReference(ConstantPool.ReadInt32(10992) + mondeoMCARand, ConstantPool.ReadInt32(10996), ConstantPool.ReadInt32(11000)), ConstantPool.ReadInt32(11004) != 0));
                statusNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11008), StringPool.ReadString(45253), AppSettings.MessageCatalog.Translate(StringPool.ReadString(5295)), string.Empty, new SignalReference(ConstantPool.ReadInt32(11012) + mondeoMCARand, ConstantPool.ReadInt32(11016), ConstantPool.ReadInt32(11020)), ConstantPool.ReadInt32(11024) != 0));
                statusNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11028), StringPool.ReadString(45614), AppSettings.MessageCatalog.Translate(StringPool.ReadString(45653)), string.Empty, new SignalReference(ConstantPool.ReadInt32(11032) + mondeoMCARand, ConstantPool.ReadInt32(11036), ConstantPool.ReadInt32(11040)), ConstantPool.ReadInt32(11044) != 0));
                statusNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11048), StringPool.ReadString(45690), AppSettings.MessageCatalog.Translate(StringPool.ReadString(45713)), string.Empty, new SignalReference(ConstantPool.ReadInt32(11052) + mondeoMCARand, ConstantPool.ReadInt32(11056), ConstantPool.ReadInt32(11060)), ConstantPool.ReadInt32(11064) != 0));
                statusNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11068), StringPool.ReadString(45750), AppSettings.MessageCatalog.Translate(StringPool.ReadString(45771)), string.Empty, new SignalReference(ConstantPool.ReadInt32(11072) + mondeoMCARand, ConstantPool.ReadInt32(11076), ConstantPool.ReadInt32(11080)), ConstantPool.ReadInt32(11084) != 0));
                communicationNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11088), StringPool.ReadString(44932), AppSettings.MessageCatalog.Translate(StringPool.ReadString(44955)), string.Empty, new SimpleSignalReference(ConstantPool.ReadInt32(11092)), ConstantPool.ReadInt32(11096) != 0));
                // The connection entries here mix three forms: a single reference, no reference,
                // and a three-part reference.
                communicationNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11100), StringPool.ReadString(45808), AppSettings.MessageCatalog.Translate(StringPool.ReadString(45837)), string.Empty, ConstantPool.ReadInt32(11104) != 0));
                communicationNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11108), StringPool.ReadString(45874), AppSettings.MessageCatalog.Translate(StringPool.ReadString(45903)), string.Empty, new SignalReference(ConstantPool.ReadInt32(11112), ConstantPool.ReadInt32(11116), ConstantPool.ReadInt32(11120)), ConstantPool.ReadInt32(11124) != 0));
                GetCommunicationInfo(device, out commKey, out commLabel, out commValue);
                communicationNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11128), commKey, commLabel, commValue, new SimpleSignalReference(ConstantPool.ReadInt32(11132)), ConstantPool.ReadInt32(11136) != 0));

                // The main board gets one entry. The option, extension and general board groups
                // each get three entries, the last with a three-part signal reference.
                GroupNode2 mainBoardNode = new GroupNode2(StringPool.ReadString(45940), AppSettings.MessageCatalog.Translate(StringPool.ReadString(45959)));
                mainBoardNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11140), StringPool.ReadString(45996), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46019)), string.Empty, ConstantPool.ReadInt32(11144) != 0));

                // Stays null when the condition below fails. The attach step checks for null
                // before adding it.
                GroupNode2 optionBoardNode = null;
                // The option board is built when the drive kind's integer differs from a pooled
                // code. It is also built when the kind matches that code but the identification's
                // DescriptionNumber equals another pooled code.
                if ((int)device.DriveProperties.Type != ConstantPool.ReadInt32(11148) || device.CommunicationSettings.Identification.DescriptionNumber == ConstantPool.ReadInt32(11152))
                {
                    optionBoardNode = new GroupNode2(StringPool.ReadString(46056), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46069)));
                    optionBoardNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11156), StringPool.ReadString(2409), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46106)), string.Empty, ConstantPool.ReadInt32(11160) != 0));
                    optionBoardNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11164), StringPool.ReadString(44868), AppSettings.MessageCatalog.Translate(StringPool.ReadString(44895)), string.Empty, ConstantPool.ReadInt32(11168) != 0));
                    optionBoardNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11172), StringPool.ReadString(45232), AppSettings.MessageCatalog.Translate(StringPool.ReadString(5258)), string.Empty, new SignalReference(ConstantPool.ReadInt32(11176), ConstantPool.ReadInt32(11180), ConstantPool.ReadInt32(11184)), ConstantPool.ReadInt32(11188) != 0));
                }

                GroupNode2 extensionBoardNode = new GroupNode2(StringPool.ReadString(46143), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46156)));
                extensionBoardNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11192), StringPool.ReadString(2409), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46106)), string.Empty, ConstantPool.ReadInt32(11196) != 0));
                extensionBoardNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11200), StringPool.ReadString(44868), AppSettings.MessageCatalog.Translate(StringPool.ReadString(44895)), string.Empty, ConstantPool.ReadInt32(11204) != 0));
                extensionBoardNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11208), StringPool.ReadString(45232), AppSettings.MessageCatalog.Translate(StringPool.ReadString(5258)), string.Empty, new SignalReference(ConstantPool.ReadInt32(11212), ConstantPool.ReadInt32(11216), ConstantPool.ReadInt32(11220)), ConstantPool.ReadInt32(11224) != 0));

                GroupNode2 boardNode = new GroupNode2(StringPool.ReadString(45182), AppSettings.MessageCatalog.Translate(StringPool.ReadString(45195)));
                boardNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11228), StringPool.ReadString(2409), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46106)), string.Empty, ConstantPool.ReadInt32(11232) != 0));
                boardNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11236), StringPool.ReadString(44868), AppSettings.MessageCatalog.Translate(StringPool.ReadString(44895)), string.Empty, ConstantPool.ReadInt32(11240) != 0));
                boardNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11244), StringPool.ReadString(45232), AppSettings.MessageCatalog.Translate(StringPool.ReadString(5258)), string.Empty, new SignalReference(ConstantPool.ReadInt32(11248), ConstantPool.ReadInt32(11252), ConstantPool.ReadInt32(11256)), ConstantPool.ReadInt32(11260) != 0));

                // The power board holds five entries. Only the last two have three-part signal
                // references.
                GroupNode2 powerBoardNode = new GroupNode2(StringPool.ReadString(46193), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46218)));
                powerBoardNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11264), StringPool.ReadString(46255), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46282)), string.Empty, ConstantPool.ReadInt32(11268) != 0));
                powerBoardNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11272), StringPool.ReadString(46319), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46344)), string.Empty, ConstantPool.ReadInt32(11276) != 0));
                powerBoardNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11280), StringPool.ReadString(45996), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46019)), string.Empty, ConstantPool.ReadInt32(11284) != 0));
                powerBoardNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11288), StringPool.ReadString(46381), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46406)), string.Empty, new SignalReference(ConstantPool.ReadInt32(11292), ConstantPool.ReadInt32(11296), ConstantPool.ReadInt32(11300)), ConstantPool.ReadInt32(11304) != 0));
                powerBoardNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11308), StringPool.ReadString(46443), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46458)), string.Empty, new SignalReference(ConstantPool.ReadInt32(11312), ConstantPool.ReadInt32(11316), ConstantPool.ReadInt32(11320)), ConstantPool.ReadInt32(11324) != 0));

                // Parent for six slot groups. Each slot's label is the translated slot text plus a
                // per-slot pooled suffix, and each slot holds the same four entry keys with empty
                // values.
                GroupNode2 powerComponentsNode = new GroupNode2(StringPool.ReadString(46495), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46522)));

                GroupNode2 powerSlot1Node = new GroupNode2(StringPool.ReadString(46559), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46584)) + StringPool.ReadString(38449), ConstantPool.ReadInt32(11328) != 0);
                powerSlot1Node.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11332), StringPool.ReadString(46255), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46282)), string.Empty, ConstantPool.ReadInt32(11336) != 0));
                powerSlot1Node.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11340), StringPool.ReadString(46621), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46654)), string.Empty, ConstantPool.ReadInt32(11344) != 0));
                powerSlot1Node.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11348), StringPool.ReadString(46319), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46344)), string.Empty, ConstantPool.ReadInt32(11352) != 0));
                powerSlot1Node.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11356), StringPool.ReadString(45996), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46019)), string.Empty, ConstantPool.ReadInt32(11360) != 0));
                powerComponentsNode.Add(powerSlot1Node);

                GroupNode2 powerSlot2Node = new GroupNode2(StringPool.ReadString(46691), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46584)) + StringPool.ReadString(38478), ConstantPool.ReadInt32(11364) != 0);
                powerSlot2Node.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11368), StringPool.ReadString(46255), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46282)), string.Empty, ConstantPool.ReadInt32(11372) != 0));
                powerSlot2Node.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11376), StringPool.ReadString(46621), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46654)), string.Empty, ConstantPool.ReadInt32(11380) != 0));
                powerSlot2Node.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11384), StringPool.ReadString(46319), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46344)), string.Empty, ConstantPool.ReadInt32(11388) != 0));
                powerSlot2Node.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11392), StringPool.ReadString(45996), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46019)), string.Empty, ConstantPool.ReadInt32(11396) != 0));
                powerComponentsNode.Add(powerSlot2Node);

                GroupNode2 powerSlot3Node = new GroupNode2(StringPool.ReadString(46716), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46584)) + StringPool.ReadString(38507), ConstantPool.ReadInt32(11400) != 0);
                powerSlot3Node.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11404), StringPool.ReadString(46255), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46282)), string.Empty, ConstantPool.ReadInt32(11408) != 0));
                powerSlot3Node.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11412), StringPool.ReadString(46621), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46654)), string.Empty, ConstantPool.ReadInt32(11416) != 0));
                powerSlot3Node.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11420), StringPool.ReadString(46319), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46344)), string.Empty, ConstantPool.ReadInt32(11424) != 0));
                powerSlot3Node.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11428), StringPool.ReadString(45996), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46019)), string.Empty, ConstantPool.ReadInt32(11432) != 0));
                powerComponentsNode.Add(powerSlot3Node);

                GroupNode2 powerSlot4Node = new GroupNode2(StringPool.ReadString(46741), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46584)) + StringPool.ReadString(46766), ConstantPool.ReadInt32(11436) != 0);
                powerSlot4Node.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11440), StringPool.ReadString(46255), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46282)), string.Empty, ConstantPool.ReadInt32(11444) != 0));
                powerSlot4Node.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11448), StringPool.ReadString(46621), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46654)), string.Empty, ConstantPool.ReadInt32(11452) != 0));
                powerSlot4Node.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11456), StringPool.ReadString(46319), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46344)), string.Empty, ConstantPool.ReadInt32(11460) != 0));
                powerSlot4Node.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11464), StringPool.ReadString(45996), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46019)), string.Empty, ConstantPool.ReadInt32(11468) != 0));
                powerComponentsNode.Add(powerSlot4Node);

                GroupNode2 powerSlot5Node = new GroupNode2(StringPool.ReadString(46771), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46584)) + StringPool.ReadString(46796), ConstantPool.ReadInt32(11472) != 0);
                powerSlot5Node.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11476), StringPool.ReadString(46255), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46282)), string.Empty, ConstantPool.ReadInt32(11480) != 0));
                powerSlot5Node.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11484), StringPool.ReadString(46621), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46654)), string.Empty, ConstantPool.ReadInt32(11488) != 0));
                powerSlot5Node.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11492), StringPool.ReadString(46319), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46344)), string.Empty, ConstantPool.ReadInt32(11496) != 0));
                powerSlot5Node.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11500), StringPool.ReadString(45996), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46019)), string.Empty, ConstantPool.ReadInt32(11504) != 0));
                powerComponentsNode.Add(powerSlot5Node);

                GroupNode2 powerSlot6Node = new GroupNode2(StringPool.ReadString(46801), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46584)) + StringPool.ReadString(46826), ConstantPool.ReadInt32(11508) != 0);
                powerSlot6Node.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11512), StringPool.ReadString(46255), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46282)), string.Empty, ConstantPool.ReadInt32(11516) != 0));
                powerSlot6Node.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11520), StringPool.ReadString(46621), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46654)), string.Empty, ConstantPool.ReadInt32(11524) != 0));
                powerSlot6Node.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11528), StringPool.ReadString(46319), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46344)), string.Empty, ConstantPool.ReadInt32(11532) != 0));
                powerSlot6Node.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11536), StringPool.ReadString(45996), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46019)), string.Empty, ConstantPool.ReadInt32(11540) != 0));
                powerComponentsNode.Add(powerSlot6Node);

                // GetCounter fills keypadNode and returns the keypad kind. When that kind equals a
                // pooled code, the filled group is dropped and an empty group with another key and
                // label goes into the tree instead.
                GroupNode2 keypadNode = new GroupNode2(StringPool.ReadString(46831), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46858)));
                if ((int)GetCounter(device, keypadNode) == ConstantPool.ReadInt32(11544))
                {
                    keypadNode = new GroupNode2(StringPool.ReadString(46895), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46956)));
                }

                // Display order in this branch: device, keypad, version, power board, main board,
                // option board if built, extension, board, power components, optional
                // power-component info, status, communication.
                device.CommunicationSettings.MCB.RootNode.Add(deviceInfoNode);
                device.CommunicationSettings.MCB.RootNode.Add(keypadNode);
                device.CommunicationSettings.MCB.RootNode.Add(versionNode);
                device.CommunicationSettings.MCB.RootNode.Add(powerBoardNode);
                device.CommunicationSettings.MCB.RootNode.Add(mainBoardNode);
                if (optionBoardNode != null)
                {
                    device.CommunicationSettings.MCB.RootNode.Add(optionBoardNode);
                }
                device.CommunicationSettings.MCB.RootNode.Add(extensionBoardNode);
                device.CommunicationSettings.MCB.RootNode.Add(boardNode);
                device.CommunicationSettings.MCB.RootNode.Add(powerComponentsNode);
                // AddPowerComponentInfo appends its group directly to the root. Its position
                // between the power components and the status group depends on it being called
                // exactly here.
                if (addPowerInfo)
                {
                    AddPowerComponentInfo(device, device.CommunicationSettings.MCB.RootNode);
                }
                device.CommunicationSettings.MCB.RootNode.Add(statusNode);
                device.CommunicationSettings.MCB.RootNode.Add(communicationNode);
            }
            else if (controller == ControllerType.Mca)
            {
                // Third branch: only communication, version and device groups are filled. The
                // version values come from MCAVersionInfos, and ApplicationVersion is read through
                // a cast to MicroVersionInfos. The attach order here puts version before device.
                GetCommunicationInfo(device, out commKey, out commLabel, out commValue);
                communicationNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11548), commKey, commLabel, commValue, new SimpleSignalReference(ConstantPool.ReadInt32(11552)), ConstantPool.ReadInt32(11556) != 0));
                versionNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11560), StringPool.ReadString(44324), AppSettings.MessageCatalog.Translate(StringPool.ReadString(5406)), ((MicroVersionInfos)device.CommunicationSettings.Identification.MCAVersionInfos).ApplicationVersion, new SimpleSignalReference(ConstantPool.ReadInt32(11564)), ConstantPool.ReadInt32(11568) != 0));
                versionNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11572), StringPool.ReadString(44353), AppSettings.MessageCatalog.Translate(StringPool.ReadString(5443)), device.CommunicationSettings.Identification.MCAVersionInfos.ApplicationDate, new SimpleSignalReference(ConstantPool.ReadInt32(11576)), ConstantPool.ReadInt32(11580) != 0));
                versionNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11584), StringPool.ReadString(44476), AppSettings.MessageCatalog.Translate(StringPool.ReadString(5480)), device.CommunicationSettings.Identification.MCAVersionInfos.LibraryVersion, new SimpleSignalReference(ConstantPool.ReadInt32(11588)), ConstantPool.ReadInt32(11592) != 0));
                versionNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11596), StringPool.ReadString(44495), AppSettings.MessageCatalog.Translate(StringPool.ReadString(5517)), device.CommunicationSettings.Identification.MCAVersionInfos.LibraryDate, new SimpleSignalReference(ConstantPool.ReadInt32(11600)), ConstantPool.ReadInt32(11604) != 0));
                versionNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11608), StringPool.ReadString(44654), AppSettings.MessageCatalog.Translate(StringPool.ReadString(44673)), device.CommunicationSettings.Identification.MCAVersionInfos.BootloaderVersion, new SimpleSignalReference(ConstantPool.ReadInt32(11612)), ConstantPool.ReadInt32(11616) != 0));
                versionNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11620), StringPool.ReadString(44710), AppSettings.MessageCatalog.Translate(StringPool.ReadString(44739)), device.CommunicationSettings.Identification.MCAVersionInfos.ParameterVersion, new SimpleSignalReference(ConstantPool.ReadInt32(11624)), ConstantPool.ReadInt32(11628) != 0));
                versionNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11632), StringPool.ReadString(46993), AppSettings.MessageCatalog.Translate(StringPool.ReadString(47014)), device.CommunicationSettings.Identification.MCAVersionInfos.Checksum, new SimpleSignalReference(ConstantPool.ReadInt32(11636)), ConstantPool.ReadInt32(11640) != 0));
                device.CommunicationSettings.MCB.RootNode.Add(versionNode);
                device.CommunicationSettings.MCB.RootNode.Add(deviceInfoNode);
                device.CommunicationSettings.MCB.RootNode.Add(communicationNode);
            }
        }

        /// <summary>
        /// Picks the connection entry from the mode's integer offset against a pooled base B.
        /// Example: a mode equal to B+1 yields the first key and label with value
        /// CommunicationSettings.Address. A mode equal to B yields the second key and label with
        /// PortName. Any other mode yields an empty key and value, with a label that joins both
        /// translated labels around a pooled separator.
        /// </summary>
        static void GetCommunicationInfo(Drive device, out string key, out string label, out string value)
        {
            CommunicationModes.CommunicationMode mode = device.CommunicationSettings.CommunicationMode;
            switch ((int)mode - ConstantPool.ReadInt32(11644))
            {
                case 1:
                    key = StringPool.ReadString(47067);
                    label = AppSettings.MessageCatalog.Translate(StringPool.ReadString(47084));
                    value = device.CommunicationSettings.Address;
                    break;
                case 0:
                    key = StringPool.ReadString(47121);
                    label = AppSettings.MessageCatalog.Translate(StringPool.ReadString(47134));
                    value = device.CommunicationSettings.PortName;
                    break;
                default:
                    key = string.Empty;
                    label = AppSettings.MessageCatalog.Translate(StringPool.ReadString(47084)) + StringPool.ReadString(1522) + AppSettings.MessageCatalog.Translate(StringPool.ReadString(47134));
                    value = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Does nothing when device or its PowerComponentInfo is null. Otherwise it attaches the
        /// header group to parentNode before filling it, so the header is in the tree even when
        /// PowerComponents has one element or none. Each visited row becomes a group holding the
        /// board, module, product and spare-part labels.
        /// </summary>
        static void AddPowerComponentInfo(Drive device, GroupNode2 parentNode)
        {
            if (device != null)
            {
                if (device.PowerComponentInfo != null)
                {
                    GroupNode2 powerInfoNode = new GroupNode2(StringPool.ReadString(47171), AppSettings.MessageCatalog.Translate(StringPool.ReadString(47202)));
                    parentNode.Add(powerInfoNode);
                    int rowNo = 1;
                    while (rowNo < device.PowerComponentInfo.PowerComponents.Count)
                    {
                        PowerComponentInfo tmp = device.PowerComponentInfo.PowerComponents[rowNo];
                        // String.Format puts PowerComponentNumber into each pooled pattern. This
                        // gives every component group and every entry its own key, and gives the
                        // group a label such as the translated text plus the number.
                        GroupNode2 componentNode = new GroupNode2(String.Format(StringPool.ReadString(47239), tmp.PowerComponentNumber), String.Format(StringPool.ReadString(47276), AppSettings.MessageCatalog.Translate(StringPool.ReadString(47291)), tmp.PowerComponentNumber), ConstantPool.ReadInt32(11652) != 0);
                        componentNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11656), String.Format(StringPool.ReadString(47328), tmp.PowerComponentNumber), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46019)), tmp.PowerComponentBoardLabel, ConstantPool.ReadInt32(11660) != 0));
                        componentNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11664), String.Format(StringPool.ReadString(47389), tmp.PowerComponentNumber), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46344)), tmp.PowerComponentModuleLabel, ConstantPool.ReadInt32(11668) != 0));
                        componentNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11672), String.Format(StringPool.ReadString(47452), tmp.PowerComponentNumber), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46282)), tmp.PowerComponentProductLabel, ConstantPool.ReadInt32(11676) != 0));
                        componentNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11680), String.Format(StringPool.ReadString(47517), tmp.PowerComponentNumber), AppSettings.MessageCatalog.Translate(StringPool.ReadString(46654)), tmp.PowerComponentSparePartLabel, ConstantPool.ReadInt32(11684) != 0));
                        powerInfoNode.Add(componentNode);
                        rowNo = rowNo + 3;
                    }
                }
            }
        }

        static void AddMultiDriveInfo(Drive device, GroupNode2 f)
        {
            String driverBinaryName = device.DriveProperties.FilePath;
            if (driverBinaryName != String.Empty)
            {
                f.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11692), StringPool.ReadString(47588), AppSettings.MessageCatalog.Translate(StringPool.ReadString(47607)), System.IO.Path.GetFileName(driverBinaryName), new SimpleSignalReference(ConstantPool.ReadInt32(11696)), ConstantPool.ReadInt32(11700) != 0));
                f.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11704), StringPool.ReadString(47644), AppSettings.MessageCatalog.Translate(StringPool.ReadString(47663)), System.IO.Path.GetDirectoryName(driverBinaryName), new SimpleSignalReference(ConstantPool.ReadInt32(11708)), ConstantPool.ReadInt32(11712) != 0));
                f.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11716), StringPool.ReadString(47700), AppSettings.MessageCatalog.Translate(StringPool.ReadString(47719)), device.DriveProperties.Date, new SimpleSignalReference(ConstantPool.ReadInt32(11720)), ConstantPool.ReadInt32(11724) != 0));
            }
        }

        /// <summary>
        /// Online, it fetches a file with a pooled name from the drive, parses it as VDBFile, and
        /// takes the keypad kind from row 1 of table 2. It reads two more texts from tables 5 and 6
        /// and adds three entries to keypadNode. Offline, it adds the same three entries with empty
        /// values and returns OLD_KEYPAD.
        /// </summary>
        static KeypadType GetCounter(Drive device, GroupNode2 keypadNode)
        {
            byte[] vdbRawFile = null;
            VDBFile vdbFile = null;
            String value = "";
            String resultString = "";
            String keypadLabel = "";
            // Kept when the file has too few tables, columns or rows: the result then stays
            // OLD_KEYPAD with empty texts. A missing or empty file gives NOT_INITIALIZED instead.
            KeypadType keypad = KeypadType.OLD_KEYPAD;

            if (device.IsOnline)
            {
                vdbRawFile = device.DriveCommunication.getFile(StringPool.ReadString(47756));
                //File received -> update the counter
                if ((vdbRawFile != null) && (vdbRawFile.Length > 0))
                {
                    vdbFile = new VDBFile(vdbRawFile);
                    // Each guard asks for more than the index it protects: more than two tables
                    // for Tables[2], more than one row for Rows[1], and at least four columns.
                    if (vdbFile.FileContent.Tables.Count > 2)
                    {
                        if (vdbFile.FileContent.Tables[2].Columns.Count > 3)
                        {
                            if (vdbFile.FileContent.Tables[2].Rows.Count > 1)
                            {
                                // Tables 5 and 6 are not count-checked. Any exception inside,
                                // whether from a missing table, a missing column or non-numeric
                                // text in Int32.Parse, sets NOT_INITIALIZED. A text read before
                                // the failure keeps its value.
                                try
                                {
                                    // The parsed integer is cast straight to KeypadType. A number
                                    // with no named member still becomes a KeypadType value and is
                                    // not rejected here.
                                    keypad = (KeypadType)Int32.Parse(vdbFile.FileContent.Tables[2].Rows[1][StringPool.ReadString(47827)].ToString());
                                    if (keypad != KeypadType.NOT_INITIALIZED)
                                    {
                                        resultString = vdbFile.FileContent.Tables[5].Rows[0][StringPool.ReadString(47848)].ToString();
                                        value = vdbFile.FileContent.Tables[6].Rows[0][StringPool.ReadString(47873)].ToString();
                                    }
                                }
                                catch (Exception)
                                {
                                    keypad = KeypadType.NOT_INITIALIZED;
                                }
                            }
                        }
                    }
                }
                else
                {
                    keypad = KeypadType.NOT_INITIALIZED;
                }

                // The label is chosen by offset from a pooled base. Offsets 1 and 0 give two
                // different translated labels, and any other offset gives an empty label.
                switch ((int)keypad - ConstantPool.ReadInt32(11788))
                {
                    case 1:
                        keypadLabel = AppSettings.MessageCatalog.Translate(StringPool.ReadString(47892));
                        break;
                    case 0:
                        keypadLabel = AppSettings.MessageCatalog.Translate(StringPool.ReadString(47929));
                        break;
                    default:
                        keypadLabel = "";
                        break;
                }

                // Entries are added unless the kind equals either of two pooled codes. In that
                // case keypadNode stays empty.
                if ((int)keypad != ConstantPool.ReadInt32(11792) && (int)keypad != ConstantPool.ReadInt32(11796))
                {
                    keypadNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11800), StringPool.ReadString(2558), AppSettings.MessageCatalog.Translate(StringPool.ReadString(47966)), keypadLabel, new SimpleSignalReference(ConstantPool.ReadInt32(11804)), ConstantPool.ReadInt32(11808) != 0));
                    keypadNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11812), StringPool.ReadString(44868), AppSettings.MessageCatalog.Translate(StringPool.ReadString(44895)), resultString, new SimpleSignalReference(ConstantPool.ReadInt32(11816)), ConstantPool.ReadInt32(11820) != 0));
                    keypadNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11824), StringPool.ReadString(45311), AppSettings.MessageCatalog.Translate(StringPool.ReadString(5369)), value, new SimpleSignalReference(ConstantPool.ReadInt32(11828)), ConstantPool.ReadInt32(11832) != 0));
                }
            }
            else
            {
                // Offline: no file is requested, the three entries carry empty values, and the
                // returned kind stays OLD_KEYPAD.
                keypadNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11836), StringPool.ReadString(2558), AppSettings.MessageCatalog.Translate(StringPool.ReadString(47966)), string.Empty, new SimpleSignalReference(ConstantPool.ReadInt32(11840)), ConstantPool.ReadInt32(11844) != 0));
                keypadNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11848), StringPool.ReadString(44868), AppSettings.MessageCatalog.Translate(StringPool.ReadString(44895)), string.Empty, new SimpleSignalReference(ConstantPool.ReadInt32(11852)), ConstantPool.ReadInt32(11856) != 0));
                keypadNode.Add(new DriveInfoEntry((DriveInfoType)ConstantPool.ReadInt32(11860), StringPool.ReadString(45311), AppSettings.MessageCatalog.Translate(StringPool.ReadString(5369)), string.Empty, new SimpleSignalReference(ConstantPool.ReadInt32(11864)), ConstantPool.ReadInt32(11868) != 0));
            }

            // AddSingleDriveInfo compares this value with a pooled code to decide whether the
            // filled keypadNode is kept or replaced.
            return keypad;
        }
    }
}
