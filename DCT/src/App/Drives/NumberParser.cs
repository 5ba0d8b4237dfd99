/*
 * Turns text into a double. Text that starts with a pool string takes a separate unsigned-integer
 * route. The prefix, comparison, styles, type windows and every return value are read from
 * ConstantPool and StringPool.
 */
using System;
using System.Globalization;

namespace App.Drives
{
	public static class NumberParser
	{
		public static bool TryParseNumber(int dataType, string text, out double result)
		{
			if (text.StartsWith(StringPool.ReadString(7170), (StringComparison)ConstantPool.ReadInt32(1456)))
			{
				string s = text.Substring(ConstantPool.ReadInt32(1460));
				// The data type qualifies when it lies in either of two windows of three values,
				// each starting at a pool number read here; a start of b accepts b, b+1 and b+2.
				int firstKindOffset = dataType - ConstantPool.ReadInt32(1464);
				int secondKindOffset = dataType - ConstantPool.ReadInt32(1468);
				if ((firstKindOffset >= 0 && firstKindOffset <= 2) || (secondKindOffset >= 0 && secondKindOffset <= 2))
				{
					uint value;
					if (!uint.TryParse(s, (NumberStyles)ConstantPool.ReadInt32(1472), CultureInfo.CurrentCulture, out value))
					{
						result = ConstantPool.ReadDouble(1476);
						return ConstantPool.ReadInt32(1484) != 0;
					}
					result = value;
					return ConstantPool.ReadInt32(1504) != 0;
				}
				result = ConstantPool.ReadDouble(1488);
				return ConstantPool.ReadInt32(1496) != 0;
			}
			// Other text is parsed with the current culture's default number style.
			if (!double.TryParse(text, out result))
			{
				return ConstantPool.ReadInt32(1500) != 0;
			}
			return ConstantPool.ReadInt32(1504) != 0;
		}
	}
}
