/*
 * Converts byte sequences to and from the hyphen-separated hex text that BitConverter.ToString
 * produces, such as "0A-FF-10", so ConvertToString output can be fed back to ConvertToBytes. Both
 * methods are static and keep no state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Welvovia.UserMessages;
using System.Collections;

namespace Welvovia.NorvatiaBaseUtils
{
    public abstract class clsByteArrayUtils
    {
        public static byte[] ConvertToBytes(string msgString)
        {
            string[] str_parts = msgString.Split("-".ToCharArray());
            // Empty text gives an empty array; a part that is not one hex byte is logged and left
            // as 0, so the array length always equals the part count.
            if (str_parts.Length == 0 || (str_parts.Length == 1 && str_parts[0].Length == 0))
            {
                return new byte[0];
            }
            else
            {
                byte[] buf = new byte[str_parts.Count()];
                for (int i = 0; i < str_parts.Count(); i++)
                {
                    try
                    {
                        buf[i] = byte.Parse(str_parts[i], NumberStyles.HexNumber);
                    }
                    catch (Exception e)
                    {
                        clsUserMessage.DebugMessage(e);
                        clsUserMessage.DebugMessage(
                            String.Format(
                                "Error value \"{0}\" in index {1} in string \"{2}\".",
                                str_parts[i],
                                i,
                                msgString));
                    }
                }
                return buf;
            }

        }

        public static string ConvertToString(IList<byte> srcArray, int srcOffset, int length)
        {

            // Copies length bytes starting at srcOffset, a range that must lie inside srcArray;
            // length 0 gives an empty string.
            byte[] msgBytes = new byte[length];
            for (int i = 0; i < length; i++)
            {
                msgBytes[i] = srcArray[srcOffset + i];
            }

            string msgStr = System.BitConverter.ToString(msgBytes);
            return msgStr;
        }
        public static string ConvertToString(IList<byte> srcArray)
        {
            return ConvertToString(srcArray, 0, srcArray.Count);
        }

    }
}
