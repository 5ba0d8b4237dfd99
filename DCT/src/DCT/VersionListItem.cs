/*
 * A row pairing a name with two values for comparison, with flags for a difference between them
 * and for a missing second value.
 */
namespace DCT
{
	using System;

	[Serializable]
	public class VersionListItem
	{
		public VersionListItem()
		{
		}

		public VersionListItem(string name, string value, string secondValue)
		{
			this.Name = name;
			this.Value = value;
			this.SecondValue = secondValue;
		}

		public string Name { get; set; }

		public string Value { get; set; }

		public string SecondValue { get; set; }

		public bool Differences
		{
			get
			{
				// string.Equals compares ordinally and treats two nulls as equal. Its 1 or 0
				// result is matched against a pool number.
				return (string.Equals(this.Value, this.SecondValue) ? 1 : 0) == global::App.Drives.ConstantPool.ReadInt32(1448);
			}
		}

		public bool OtherMissing
		{
			get
			{
				// When Value is present, the result is true if SecondValue is null or empty.
				// Otherwise the answer comes from a pool value.
				if (!string.IsNullOrEmpty(this.Value))
				{
					return string.IsNullOrEmpty(this.SecondValue);
				}
				return global::App.Drives.ConstantPool.ReadInt32(1452) != 0;
			}
		}
	}
}
