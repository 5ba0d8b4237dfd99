/*
 * Holds fixed index tables keyed by table number and finds the one for a scanned target.
 * FindFixedTable walks DeviceList.SupportedDevices in order and returns the table of the first
 * device that matches the target's MCode and DeviceType and whose FixedIndexTableNumber is
 * registered; otherwise it returns null.
 */
using GalbeVan;
using DeviceScan;
using System.Collections.Generic;

namespace App
{
    public static class FixedTableRegistry
    {
        private static Dictionary<int, List<FixedIDIndexPair>> sTables;

        static FixedTableRegistry()
        {
            // Only the reference is set here; any caller can add entries through Tables.
            Tables = new Dictionary<int, List<FixedIDIndexPair>>();
        }

        public static Dictionary<int, List<FixedIDIndexPair>> Tables
        {
            get { return FixedTableRegistry.sTables; }
            private set { FixedTableRegistry.sTables = value; }
        }

        public static List<FixedIDIndexPair> FindFixedTable(TargetInfo targetInfo)
        {
            foreach (DeviceIdentification Device in DeviceList.SupportedDevices)
            {
                if (Device.MCode == targetInfo.MCode)
                {
                    if (Device.DeviceType == targetInfo.DeviceType && Device.FixedIndexTableNumber.HasValue)
                    {
                        if (Tables.ContainsKey(Device.FixedIndexTableNumber.Value))
                        {
                            return Tables[Device.FixedIndexTableNumber.Value];
                        }
                    }
                }
            }
            return null;
        }
    }
}
