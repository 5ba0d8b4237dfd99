/*
 * Maps fixed index table numbers to lists of FixedIDIndexPair. Tables starts empty, and GetPairs
 * only reads it.
 */
using System.Collections.Generic;
namespace GalbeVan
{
	public static class FixedIDIndexPairDictionary
	{
		public static Dictionary<int, List<FixedIDIndexPair>> Tables { get; private set; }

		static FixedIDIndexPairDictionary()
		{
			Tables = new Dictionary<int, List<FixedIDIndexPair>>();
		}

		/// <summary>
		/// Returns the table of the first supported device that matches both MCode and DeviceType
		/// and whose table number is in Tables; otherwise returns null.
		/// </summary>
		public static List<FixedIDIndexPair> GetPairs(TargetInfo device)
		{
			foreach (DeviceScan.DeviceIdentification deviceIdentification in DeviceScan.DeviceList.SupportedDevices)
			{
				if (deviceIdentification.MCode == device.MCode && deviceIdentification.DeviceType == device.DeviceType)
				{
					if (deviceIdentification.FixedIndexTableNumber != null)
					{
						if (Tables.ContainsKey((int)deviceIdentification.FixedIndexTableNumber.Value))
						{
							return Tables[(int)deviceIdentification.FixedIndexTableNumber.Value];
						}
					}
				}
			}

			return null;
		}
	}
}
