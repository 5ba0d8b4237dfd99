/*
 * Converts between text, raw bytes in byte lists and IECDataTypes values. TryParseBaseVar turns
 * user text into bytes for one type: it uses TryParseInt, TryParseUint, TryParseReal4 or the
 * private time and date parsers, then hands the number to clsMemoryAccessor.writeNBytesToArray.
 * FormatBaseTypeValue reads the bytes back through endian-specific read extensions on IList<byte>
 * and prints them. REAL, TIME and TIME_OF_DAY all store ten-thousandths as their unit, while DATE
 * and DATE_AND_TIME count days or seconds from DateTime(1970, 1, 1). Apart from the constructor
 * and the property, every member is static and shares no state: byte sizes, value ranges, type
 * categories, default formats, and %[M=n] format expansion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CommUtils;
using EMI;
using Welvovia.UserMessages;

namespace Welvovia.NorvatiaBaseUtils
{
    /// <summary>
    /// This is a handler class that gives tools for operate with base types. Could use a memory accessor instance to
    /// write / read from memory and registers.
    /// </summary>
    public class clsBaseTypeHandler
    {
        protected clsMemoryAccessor m_MemoryAccessor;

        /// <summary>
        /// Constructor for clsBaseTypeHandler.
        /// </summary>
        /// <param name="memoryAccessor"></param>
        public clsBaseTypeHandler(clsMemoryAccessor memoryAccessor)
        {
            m_MemoryAccessor = memoryAccessor;
        }

        /// <summary>
        /// Gets or sets the instance of memory accessor class.
        /// </summary>
        public clsMemoryAccessor MemoryAccessor
        {
            get
            {
                return m_MemoryAccessor;
            }
            set
            {
                m_MemoryAccessor = value;
            }
        }

        /// <summary>
        /// This method tries to parse a fixed point value with four decimals. Format of value string shall be
        /// "[integer].[fraction]", the fraction is padded with '0' characters to four digits.
        /// </summary>
        /// <param name="strVal"></param>
        /// <returns></returns>
        public static bool TryParseReal4(string strVal, out int result)
        {
            result = 0;
            if (strVal == null)
            {
                return false;
            }
            // The plain "0" is the only value accepted without a '.', so "5" fails while "5.0"
            // gives 50000; result stays 0 on every failure path.
            if (strVal == "0")
            {
                return true;
            }
            string[] strParts = strVal.Split(".".ToCharArray());
            // Exactly one '.', at most four fraction digits, and one to seven characters before
            // the point, where a sign counts as one of them; seven digits can still exceed the int
            // range after scaling, which the check further down catches.
            if (strParts.Length != 2
                || strParts[1].Length > 4
                || strParts[0].Length > 7
                || strParts[0].Length < 1)
            {
                return false;
            }
            // Right-padding turns the fraction into ten-thousandths: in "12.5" the fraction "5"
            // becomes "5000", so the result is 12*10000+5000 = 125000.
            while (strParts[1].Length < 4)
            {
                strParts[1] += "0";
            }
            long intPart;
            bool success = long.TryParse(strParts[0], out intPart);
            if (! success)
            {
                return false;
            }
            long fractPart;
            success = long.TryParse(strParts[1], out fractPart);
            if (! success)
            {
                return false;
            }
            // The sign is taken from the text, not from intPart, so "-0.5" still yields -5000 even
            // though "-0" parses as 0; for "-1.25" the fraction is negated to -2500 and the result
            // is -10000-2500 = -12500.
            if (strParts[0][0] == '-')
            {
                fractPart = -fractPart;
            }
            // Computed in long so that the range test can see values past Int32; the largest
            // accepted magnitude is therefore about 214748.3647.
            intPart = intPart * 10000 + fractPart;
            if (intPart > Int32.MaxValue || intPart < Int32.MinValue)
            {
                return false;
            }
            result = (int)intPart;
            return true;
        }

        /// <summary>
        /// This is an int.TryParse that supports parsing with 10# and 16# prepends.
        /// </summary>
        /// <param name="strVal"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool TryParseInt(string strVal, out int result)
        {
            result = 0;
            if (strVal == null)
            {
                return false;
            }
            // Text is split on '#' to find a base prefix: "16#FF" gives 255 and "10#42" gives 42,
            // while text without '#' goes straight to int.TryParse with its default decimal style.
            string[] strParts = strVal.Split("#".ToCharArray());
            if (strParts.Length < 2)
            {
                return int.TryParse(strVal, out result);
            }
            
            int basenum = 0;
            // The prefix is parsed by a recursive call, which for a prefix without '#' is plain
            // int.TryParse; only bases 10 and 16 lead anywhere, any other base returns false.
            bool success = TryParseInt(strParts[0], out basenum);
            if (! success)
            {
                return success;
            }
            switch (basenum)
            {
                case 10:
                    // Ten characters cover the ten digits of Int32 magnitudes; int.TryParse still
                    // rejects text beyond the int range, such as 10#9999999999.
                    if (strParts[1].Length > 10)
                    {
                        return false;
                    }
                    return int.TryParse(
                        strParts[1],
                        out result);
                case 16:
                    // Eight hex digits are 32 bits, and HexNumber parsing into int reads them as
                    // two's complement, so 16#FFFFFFFF yields -1 and 16#80000000 yields
                    // int.MinValue.
                    if (strParts[1].Length > 8)
                    {
                        return false;
                    }
                    return int.TryParse(
                        strParts[1],
                        NumberStyles.HexNumber, null, out result);
                default:
                    return false;
            }
        }

        /// <summary>
        /// This is an uint.TryParse that supports parsing with 10# and 16# prepends.
        /// </summary>
        /// <param name="strVal"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool TryParseUint(string strVal, out uint result)
        {
            result = 0;
            if (strVal == null)
            {
                return false;
            }
            // Same prefix scheme as TryParseInt but the digits go into a uint; the base prefix
            // itself is still read through TryParseInt.
            string[] strParts = strVal.Split("#".ToCharArray());
            if (strParts.Length < 2)
            {
                return uint.TryParse(strVal, out result);
            }
            
            int basenum = 0;
            bool success = TryParseInt(strParts[0], out basenum);
            if (! success)
            {
                return success;
            }
            switch (basenum)
            {
                case 10:
                    // Ten digits are enough for 4294967295; larger ten-digit text fails inside
                    // uint.TryParse.
                    if (strParts[1].Length > 10)
                    {
                        return false;
                    }
                    return uint.TryParse(
                        strParts[1],
                        out result);
                case 16:
                    // With HexNumber into uint, 16#FFFFFFFF gives 4294967295 rather than -1 as in
                    // TryParseInt.
                    if (strParts[1].Length > 8)
                    {
                        return false;
                    }
                    return uint.TryParse(
                        strParts[1],
                        NumberStyles.HexNumber, null, out result);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Tries to parse a value string and puts it to the valBuffer. 
        /// </summary>
        /// <param name="strVal">Value in string to try to parse.</param>
        /// <param name="valBuffer">Array where the value will be written if parsing suceeds.</param>
        /// <param name="valBufferOffset">An optional offset to the value array. If the
        /// resultant value will be longer than 1 byte, the size of byte's (the element's
        /// size in array) will be multiplied to the offset value, to enable direct read 
        /// indexing.</param>
        /// <param name="type">Value type indicator.</param>
        /// <returns>Boolean indicating if parsing succeeded.</returns>
        public static bool TryParseBaseVar(
            string strVal, 
            IECDataTypes type,
            IList<byte> valBuffer,
            int valBufferOffset,
            bool littleEndian)
        {
            int intVal;
            uint uintVal;
            // bytesize from GetBaseTypeBytesize sets how many bytes writeNBytesToArray writes in
            // the integer and REAL cases; the time and date parsers write a fixed 4 bytes
            // themselves.
            int bytesize = GetBaseTypeBytesize(type);

            switch (type)
            {
                case IECDataTypes.BOOL:
                    // BOOL accepts TRUE or FALSE in any letter case, or 1 or 0, and writes one
                    // byte at valBufferOffset directly, so endianness plays no part; strVal must
                    // not be null here because ToUpper is called on it.
                    strVal = strVal.ToUpper();
                    if (strVal == "TRUE" || strVal == "1")
                    {
                        valBuffer[valBufferOffset] = 1;
                        return true;
                    }
                    if (strVal == "FALSE" || strVal == "0")
                    {
                        valBuffer[valBufferOffset] = 0;
                        return true;
                    }
                    break;

                case IECDataTypes.SINT8:
                case IECDataTypes.SINT16:
                case IECDataTypes.SINT32:
                    // SINT8 and SINT16 text is parsed as a full int and then written in 1 or 2
                    // bytes, so the only range check on the text here is the Int32 one;
                    // IsValueInLimits holds the narrower ranges.
                    if (TryParseInt(strVal, out intVal))
                    {
                        return clsMemoryAccessor.writeNBytesToArray(
                            valBuffer, 
                            bytesize, 
                            valBufferOffset,
                            littleEndian,
                            intVal);
                    }
                    break;

                case IECDataTypes.UINT8:
                case IECDataTypes.UINT16:
                case IECDataTypes.UINT32:
                case IECDataTypes.BYTE:
                case IECDataTypes.WORD:
                case IECDataTypes.DWORD:
                    // BYTE, WORD and DWORD share the unsigned path with UINT8 to UINT32, so 16#
                    // hex input works for them as well.
                    if (TryParseUint(strVal, out uintVal))
                    {
                        return clsMemoryAccessor.writeNBytesToArray(
                            valBuffer, 
                            bytesize, 
                            valBufferOffset,
                            littleEndian,
                            uintVal);
                    }
                    break;

                case IECDataTypes.REAL:
                    // REAL is stored as a fixed-point Int32 in ten-thousandths, not as IEEE
                    // floating point: "1.5" is written as 15000, and FormatBaseTypeValue divides
                    // by 10000 to read it back.
                    if (clsBaseTypeHandler.TryParseReal4(strVal, out intVal))
                    {
                        return clsMemoryAccessor.writeNBytesToArray(
                            valBuffer,
                            bytesize,
                            valBufferOffset,
                            littleEndian,
                            intVal);
                    }
                    break;

                case IECDataTypes.TIME:
                    return tryParseTime(strVal, valBuffer, valBufferOffset, littleEndian);

                case IECDataTypes.DATE:
                    return tryParseDate(strVal, valBuffer, valBufferOffset, littleEndian);

                case IECDataTypes.TIME_OF_DAY:
                    return tryParseTimeOfDay(strVal, valBuffer, valBufferOffset, littleEndian);

                case IECDataTypes.DATE_AND_TIME:
                    return tryParseDateAndTime(strVal, valBuffer, valBufferOffset, littleEndian);
            }
            // Reached when a case's parse fails and breaks, and for types with no case here, such
            // as SINT64, UINT64, LREAL and LWORD, which can never be parsed by this method.
            return false; // if none of these types
        }

        /// <summary>
        /// Formats a base type value to string.
        /// </summary>
        /// <param name="value">Source byte array to read value from.</param>
        /// <param name="valueArOffset">Offset value before reading.</param>
        /// <param name="type">Base type enum value indicating the type.</param>
        /// <param name="format">Format in string.</param>
        /// <param name="strVal">A valid format string or empty if method fails.</param>
        /// <param name="littleEndian">Flag indicating if the memory block is presented by big or little endian.</param>
        /// <returns>Indicates if the process succeeded.</returns>
        public static bool FormatBaseTypeValue(
            IList<byte> value,
            int valueArOffset,
            IECDataTypes type,
            string format,
            out string strVal,
            bool littleEndian)
        {
            bool success = true;
            format = GetDefaultFormatForBaseType(type);
            List<object> vals = new List<object>();
            // Exceptions from any case land in the catch below, which logs them, puts the
            // exception message into strVal and returns false, so strVal holds either the value
            // text or an error text.
            try
            {
                ulong outBuff;
                long sint64;
                int sintBuff;
                uint uintBuff;
                double real;
                // Each numeric case picks the little- or big-endian read extension of the type's
                // width at valueArOffset; the read result is kept in success, which becomes the
                // return value.
                switch (type)
                {
                    case IECDataTypes.BOOL:
                        // BOOL is read as one unsigned byte and printed as its number, so the
                        // output is "0" or "1" rather than TRUE or FALSE; TryParseBaseVar accepts
                        // both forms back.
                        if (littleEndian)
                        {
                            success = value.readUint8FromLittleEndianArray(valueArOffset, out uintBuff);
                        }
                        else
                        {
                            success = value.readUint8FromBigEndianArray(valueArOffset, out uintBuff);
                        }

                        if (!success)
                        {
                            UserMessages.clsUserMessage.ThrowException(
                                new Exception(
                                    String.Format(
                                        "Cannot read value from array(type={0}).",
                                        type)));
                        }
                        strVal = uintBuff.ToString();
                        break;

                    case IECDataTypes.SINT8:
                        if (littleEndian)
                        {
                            success = value.readSint8FromLittleEndianArray(valueArOffset, out sintBuff);
                        }
                        else
                        {
                            success = value.readSint8FromBigEndianArray(valueArOffset, out sintBuff);
                        }

                        if (!success)
                        {
                            UserMessages.clsUserMessage.ThrowException(
                                new Exception(
                                    String.Format(
                                        "Cannot read value from array(type={0}).",
                                        type)));
                        }
                        strVal = sintBuff.ToString();
                        break;

                    case IECDataTypes.SINT16:
                        if (littleEndian)
                        {
                            success = value.readSint16FromLittleEndianArray(valueArOffset, out sintBuff);
                        }
                        else
                        {
                            success = value.readSint16FromBigEndianArray(valueArOffset, out sintBuff);
                        }

                        if (!success)
                        {
                            UserMessages.clsUserMessage.ThrowException(
                                new Exception(
                                    String.Format(
                                        "Cannot read value from array(type={0}).",
                                        type)));
                        }
                        strVal = sintBuff.ToString();
                        break;

                    case IECDataTypes.SINT32:
                        if (littleEndian)
                        {
                            success = value.readSint32FromLittleEndianArray(valueArOffset, out sintBuff);
                        }
                        else
                        {
                            success = value.readSint32FromBigEndianArray(valueArOffset, out sintBuff);
                        }

                        if (!success)
                        {
                            UserMessages.clsUserMessage.ThrowException(
                                new Exception(
                                    String.Format(
                                        "Cannot read value from array(type={0}).",
                                        type)));
                        }
                        strVal = sintBuff.ToString();
                        break;

                    // SINT64 and UINT64 can be formatted here even though TryParseBaseVar has no
                    // case to parse them.
                    case IECDataTypes.SINT64:
                        if (littleEndian)
                        {
                            success = value.readSint64FromLittleEndianArray(valueArOffset, out sint64);
                        }
                        else
                        {
                            success = value.readSint64FromBigEndianArray(valueArOffset, out sint64);
                        }

                        if (!success)
                        {
                            UserMessages.clsUserMessage.ThrowException(
                                new Exception(
                                    String.Format(
                                        "Cannot read value from array(type={0}).",
                                        type)));
                        }
                        strVal = sint64.ToString();
                        break;

                    case IECDataTypes.UINT8:
                        if (littleEndian)
                        {
                            success = value.readUint8FromLittleEndianArray(valueArOffset, out uintBuff);
                        }
                        else
                        {
                            success = value.readUint8FromBigEndianArray(valueArOffset, out uintBuff);
                        }

                        if (!success)
                        {
                            UserMessages.clsUserMessage.ThrowException(
                                new Exception(
                                    String.Format(
                                        "Cannot read value from array(type={0}).",
                                        type)));
                        }
                        strVal = uintBuff.ToString();
                        break;

                    case IECDataTypes.UINT16:
                        if (littleEndian)
                        {
                            success = value.readUint16FromLittleEndianArray(valueArOffset, out uintBuff);
                        }
                        else
                        {
                            success = value.readUint16FromBigEndianArray(valueArOffset, out uintBuff);
                        }

                        if (!success)
                        {
                            UserMessages.clsUserMessage.ThrowException(
                                new Exception(
                                    String.Format(
                                        "Cannot read value from array(type={0}).",
                                        type)));
                        }
                        strVal = uintBuff.ToString();
                        break;

                    case IECDataTypes.UINT32:
                        if (littleEndian)
                        {
                            success = value.readUint32FromLittleEndianArray(valueArOffset, out uintBuff);
                        }
                        else
                        {
                            success = value.readUint32FromBigEndianArray(valueArOffset, out uintBuff);
                        }

                        if (!success)
                        {
                            UserMessages.clsUserMessage.ThrowException(
                                new Exception(
                                    String.Format(
                                        "Cannot read value from array(type={0}).",
                                        type)));
                        }
                        strVal = uintBuff.ToString();
                        break;

                    case IECDataTypes.UINT64:
                        if (littleEndian)
                        {
                            success = value.readUint64FromLittleEndianArray(valueArOffset, out outBuff);
                        }
                        else
                        {
                            success = value.readUint64FromBigEndianArray(valueArOffset, out outBuff);
                        }

                        if (!success)
                        {
                            UserMessages.clsUserMessage.ThrowException(
                                new Exception(
                                    String.Format(
                                        "Cannot read value from array(type={0}).",
                                        type)));
                        }
                        strVal = outBuff.ToString();
                        break;

                    case IECDataTypes.REAL:
                        if (littleEndian)
                        {
                            success = value.readSint32FromLittleEndianArray(valueArOffset, out sintBuff);
                        }
                        else
                        {
                            success = value.readSint32FromBigEndianArray(valueArOffset, out sintBuff);
                        }

                        // The stored Int32 is divided by 10000, so 125000 prints as 12.5;
                        // double.ToString uses the current culture's decimal separator.
                        real = sintBuff / 10000d;
                        if (!success)
                        {
                            UserMessages.clsUserMessage.ThrowException(
                                new Exception(
                                    String.Format(
                                        "Cannot read value from array(type={0}).",
                                        type)));
                        }
                        strVal = real.ToString();
                        break;

                    // BYTE, WORD and DWORD print in decimal, exactly like UINT8, UINT16 and UINT32
                    // of the same width.
                    case IECDataTypes.BYTE:
                        if (littleEndian)
                        {
                            success = value.readUint8FromLittleEndianArray(valueArOffset, out uintBuff);
                        }
                        else
                        {
                            success = value.readUint8FromBigEndianArray(valueArOffset, out uintBuff);
                        }

                        if (!success)
                        {
                            UserMessages.clsUserMessage.ThrowException(
                                new Exception(
                                    String.Format(
                                        "Cannot read value from array(type={0}).",
                                        type)));
                        }
                        strVal = uintBuff.ToString();
                        break;

                    case IECDataTypes.WORD:
                        if (littleEndian)
                        {
                            success = value.readUint16FromLittleEndianArray(valueArOffset, out uintBuff);
                        }
                        else
                        {
                            success = value.readUint16FromBigEndianArray(valueArOffset, out uintBuff);
                        }

                        if (!success)
                        {
                            UserMessages.clsUserMessage.ThrowException(
                                new Exception(
                                    String.Format(
                                        "Cannot read value from array(type={0}).",
                                        type)));
                        }
                        strVal = uintBuff.ToString();
                        break;

                    case IECDataTypes.DWORD:
                        if (littleEndian)
                        {
                            success = value.readUint32FromLittleEndianArray(valueArOffset, out uintBuff);
                        }
                        else
                        {
                            success = value.readUint32FromBigEndianArray(valueArOffset, out uintBuff);
                        }

                        if (!success)
                        {
                            UserMessages.clsUserMessage.ThrowException(
                                new Exception(
                                    String.Format(
                                        "Cannot read value from array(type={0}).",
                                        type)));
                        }
                        strVal = uintBuff.ToString();
                        break;

                    default:
                        // Type numbers STRING to STRING+99 describe a fixed string buffer whose
                        // length is the offset from STRING: STRING+20 reads at most 20 bytes and
                        // stops at the first zero byte, so "AB" followed by a zero gives "AB".
                        if (type >= IECDataTypes.STRING && type <= (IECDataTypes.STRING + 99))
                        {
                            int length = (int)type - (int)IECDataTypes.STRING;
                            for (int i = 0; i < length; i++)
                            {
                                if (value[valueArOffset+i] == '\0')
                                {
                                    length = i;
                                    break;
                                }
                            }
                            // The bytes are decoded as UTF-8 from a copy of the whole list,
                            // starting at valueArOffset; plain STRING has length 0 and gives an
                            // empty string.
                            strVal = Encoding.UTF8.GetString(value.ToArray(), valueArOffset, length);
                        }
                        else
                        {
                            // Any type with no case above and outside the string range throws here
                            // and so fails through the catch with this message in strVal.
                            throw new Exception(String.Format("Type {0} is not base type.", type));
                        }
                        break;
                }

            }
            catch (Exception ex)
            {
                // The exception text replaces the value in strVal, so callers must check the
                // return value before showing strVal as data.
                UserMessages.clsUserMessage.DebugMessage(ex);
                strVal = ex.Message;
                return false;
            }
            
            // For the string branch success stays true; for the numeric branches it is the result
            // of the read call.
            return success;
        }

        /// <summary>
        /// Return the bytesize of one element of type specified by the parameter. 
        /// </summary>
        /// <param name="typeNo"></param>
        /// <returns>Bytesize of one element.</returns>
        public static int GetBaseTypeBytesize(IECDataTypes typeNo)
        {
            switch (typeNo)
            {
                case IECDataTypes.BOOL:
                case IECDataTypes.SINT8:
                case IECDataTypes.UINT8:
                case IECDataTypes.BYTE:
                    return 1;
                case IECDataTypes.SINT16:
                case IECDataTypes.UINT16:
                case IECDataTypes.WORD:
                    return 2;
                case IECDataTypes.SINT32:
                case IECDataTypes.UINT32:
                case IECDataTypes.REAL:
                // The four time and date types take 4 bytes, the same fixed width their private
                // parsers write.
                case IECDataTypes.TIME:
                case IECDataTypes.DATE:
                case IECDataTypes.TIME_OF_DAY:
                case IECDataTypes.DATE_AND_TIME:
                case IECDataTypes.DWORD:
                    return 4;
                case IECDataTypes.SINT64:
                case IECDataTypes.UINT64:
                case IECDataTypes.LREAL:
                case IECDataTypes.LWORD:
                    return 8;
                default:
                    // A string type's size is its maximum byte length, the offset from STRING, so
                    // STRING+32 gives 32; any other type gives -1, which callers must treat as an
                    // unknown size.
                    if (typeNo >= IECDataTypes.STRING && typeNo < IECDataTypes.STRING + 100)
                    {
                        return (int)typeNo - (int)IECDataTypes.STRING;
                    }
                    else
                    {
                        return -1;
                    }
            }
        }

        /// <summary>
        /// Returns a defualt format string for a base type.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetDefaultFormatForBaseType(IECDataTypes type)
        {
            // The numeric defaults are plain digit strings, which formatValue detects with
            // Int32.TryParse and answers by printing the first value with no formatters.
            if (type == IECDataTypes.REAL)
            {
                return "94"; // 4 decimal places used
            }
            if (IsAnyInt(type))
            {
                return "90"; // no digits after point used
            }
            if (IsAnyBit(type))
            {
                return "90";
            }
            if (IsAnyString(type))
            {
                return "%[1]";
            }
            // Date formats pick values by index with %[M=n] and add [L=2,2] groups;
            // formatValue(object, ...) only acts on a B key, so those L entries do not change its
            // output.
            if (type == IECDataTypes.DATE_AND_TIME)
            {
                return "%[M=4].%[M=5].%[M=6][L=2,2] %[M=3][L=2,2]:%[M=2][L=2,2]:%[M=1][L=2,2]";
            }
            if (type == IECDataTypes.DATE)
            {
                return "%[M=4].%[M=5].%[M=6][L=2,2]";
            }
            if (type == IECDataTypes.TIME_OF_DAY)
            {
                return "%[M=3][L=2,2]:%[M=2][L=2,2]:%[M=1][L=2,2]";
            }
            // A type that matches none of the checks gets this message back as its format string;
            // it contains no '%', so formatValue would copy it verbatim.
            string errorString = String.Format("No default format for type {0}.", (int)type);
            UserMessages.clsUserMessage.DebugMessage(errorString);
            return errorString;
        }

        /// <summary>
        /// Returns if a value is in limits for a type.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsValueInLimits(IECDataTypes type, Int64 value)
        {
            // Checks a value already widened to Int64 against the type's stored width; each range
            // is inclusive at both ends, for example SINT8 allows -128 to 127.
            switch (type)
            {
                case IECDataTypes.BOOL:
                    return !(value < 0 || value > 1);
                case IECDataTypes.SINT8:
                    return !(value < -128 || value > 127);
                case IECDataTypes.SINT16:
                    return !(value < -32768 || value > 32767);
                case IECDataTypes.SINT32:
                // TIME shares the Int32 range because it is a signed count of ten-thousandths of a
                // second, about plus or minus 214748 seconds.
                case IECDataTypes.TIME:
                    return !(value < -2147483648 || value > 2147483647);

                case IECDataTypes.UINT8:
                case IECDataTypes.BYTE:
                    return !(value < 0 || value > 255);
                case IECDataTypes.UINT16:
                case IECDataTypes.WORD:
                    return !(value < 0 || value > 65535);
                case IECDataTypes.UINT32:
                case IECDataTypes.DATE:
                case IECDataTypes.DATE_AND_TIME:
                case IECDataTypes.DWORD:
                    return !(value < 0 || value > 4294967295);
                
                case IECDataTypes.TIME_OF_DAY:
                    // TIME_OF_DAY must stay below one day in ten-thousandths, 24*60*60*10000 =
                    // 864000000, so 863999999 (23:59:59.9999) is the largest value, the same
                    // ceiling tryParseTimeOfDay can produce.
                    return !(value < 0 || value >= (24 * 60 * 60 * 10000));

                default:
                    // REAL, SINT64, UINT64, LREAL and LWORD have no case and always return false
                    // here.
                    return false;
            }
        }
        /// <summary>
        /// The category checks nest: elementary covers magnitude, bit, date and string types;
        /// magnitude is any number plus TIME; a number is any integer or real type.
        /// </summary>
        public static bool IsAnyElementary(IECDataTypes type)
        {
            bool result = IsAnyMagnitude(type) || IsAnyBit(type) || IsAnyDate(type) || IsAnyString(type);
            return result;
        }
        public static bool IsAnyMagnitude(IECDataTypes type)
        {
            bool result = IsAnyNum(type);
            if (!result)
            {
                result = (type == IECDataTypes.TIME);
            }
            return result;
        }
        public static bool IsAnyNum(IECDataTypes type)
        {
            bool result = IsAnyInt(type) || IsAnyReal(type);
            return result;
        }
        public static bool IsAnyReal(IECDataTypes type)
        {
            bool result = type == IECDataTypes.REAL || type == IECDataTypes.LREAL;
            return result;
        }
        public static bool IsAnyInt(IECDataTypes type)
        {
            bool result = IsAnyUnSignedInt(type) || IsAnySignedInt(type);
            return result;
        }
        public static bool IsAnyUnSignedInt(IECDataTypes type)
        {
            bool result = type == IECDataTypes.UINT8
                || type == IECDataTypes.UINT16
                || type == IECDataTypes.UINT32
                || type == IECDataTypes.UINT64;
            return result;
        }
        public static bool IsAnySignedInt(IECDataTypes type)
        {
            bool result = type == IECDataTypes.SINT8
                || type == IECDataTypes.SINT16
                || type == IECDataTypes.SINT32
                || type == IECDataTypes.SINT64;
            return result;
        }
        /// <summary>
        /// BOOL and BYTE to LWORD count as bit types, not integers, so IsAnyInt is false for them
        /// and they receive the "90" default through this check instead.
        /// </summary>
        public static bool IsAnyBit(IECDataTypes type)
        {
            bool result = type == IECDataTypes.BOOL
                || type == IECDataTypes.BYTE
                || type == IECDataTypes.WORD
                || type == IECDataTypes.DWORD
                || type == IECDataTypes.LWORD;
            return result;
        }
        /// <summary>
        /// String types are the block STRING to STRING+99, whose offset encodes the buffer length,
        /// plus WSTRING.
        /// </summary>
        public static bool IsAnyString(IECDataTypes type)
        {
            bool result = (
                (type >= IECDataTypes.STRING 
                && type <= (IECDataTypes.STRING + 99)) 
                || type == IECDataTypes.WSTRING);
            return result;
        }
        /// <summary>
        /// TIME is not in this group; it is counted as a magnitude instead.
        /// </summary>
        public static bool IsAnyDate(IECDataTypes type)
        {
            bool result = type == IECDataTypes.DATE_AND_TIME
                || type == IECDataTypes.DATE
                || type == IECDataTypes.TIME_OF_DAY;
            return result;
        }

        /// <summary>
        /// Formats a value to format. Format can contain magic strings in the form of: %[M=n] where n is
        /// the index to values parameter.
        /// </summary>
        /// <param name="values"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        protected static string formatValue(IList<object> values, string format)
        {
            // A format that is a whole integer, such as the defaults "90" and "94", is not
            // scanned: values[0] is printed in decimal and any further values are ignored.
            int vali;
            if (Int32.TryParse(format, out vali))
            {
                return formatValue(values[0], new Dictionary<string, string>());
            }
            string retstr = "";
            Dictionary<string, string> formatters = new Dictionary<string, string>();
            // Walks the format once and copies plain characters; a '%' as the last character is
            // copied as is, "%%" gives one '%', and any other '%' must start a "%[" placeholder.
            for (int i = 0; i < format.Length; i++)
            {
                if (format[i] == '%' && format.Length > i+1)
                {
                    if (format[i+1] == '%')
                    {
                        i++;
                        retstr += '%';
                        continue;
                    }
                    // formatters is cleared for each placeholder, so a key such as B applies only
                    // to the placeholder it follows.
                    formatters.Clear();
                    string eleSelector, eleIndex;
                    // getFormatElement's count leaves i on the element's ']' and
                    // getFormatFormatters adds the length of any following [key=value] groups, so
                    // i ends on the last ']' and the loop increment steps past it; for
                    // "%[M=6][L=2,2]" at i=0, i moves to 5 and then to 12.
                    i += getFormatElement(format, i, out eleSelector, out eleIndex);
                    i += getFormatFormatters(format, i + 1, formatters);
                    switch(eleSelector)
                    {
                        // M=n prints values[n]; n is read with int.Parse, so it must be a number
                        // and a valid index into values.
                        case "M": // Memory location
                            int valIndex = int.Parse(eleIndex);
                            retstr += formatValue(values[valIndex], formatters);
                            break;
                        default:
                            // Any selector other than M is reported through
                            // clsUserMessage.ThrowException.
                            UserMessages.clsUserMessage.ThrowException(
                                new Exception(
                                    String.Format(
                                        "Unknown element selector in format \"{0}\" at index {1}.",
                                        format,
                                        i + 2)));
                            break;
                    }
                }
                else
                {
                    retstr += format[i];
                }
            }

            return retstr;
        }
        protected static string formatValue(object obj, Dictionary<string, string> formatters)
        {
            // Without a B formatter the value prints with "{0}"; B=16 switches to "{0:X}", so 255
            // prints as "FF", and the X specifier only accepts integral values, throwing
            // FormatException for a double.
            int baseNum = 10;
            string formatStr = "{0}";
            if (formatters.ContainsKey("B"))
            {
                // B values other than 10 and 16 are reported through ThrowException.
                baseNum = Int32.Parse(formatters["B"]);
                if (baseNum != 10 && baseNum != 16)
                {
                    UserMessages.clsUserMessage.ThrowException(
                        new Exception("Only base numbers 10 and 16 supported."));
                }
            }
            if (baseNum == 16)
            {
                formatStr = "{0:X}";
            }
            return String.Format(formatStr, obj);
        }

        /// <summary>
        /// Finds formatter pairs from format and extracts them to formatters.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="formatters"></param>
        /// <returns></returns>
        protected static int getFormatFormatters(string format, int formatIndex, Dictionary<string, string> formatters)
        {
            int i = 0;
            // Reads consecutive "[key=value]" groups starting at formatIndex into formatters, a
            // later duplicate key overwriting an earlier one, and returns the characters consumed,
            // 0 when formatIndex is not on '['; "[L=2,2]" stores L as "2,2" and returns 7.
            while (formatIndex + i < format.Length && format[formatIndex + i] == '[')
            {
                int st = formatIndex + i;
                // Each '[' needs a matching ']' later in the string and each group needs an '=';
                // otherwise the scan or the index into formatter runs out of range and throws.
                for (; format[formatIndex + i] != ']'; i++) { }
                int end = formatIndex + i;
                string str = format.Substring(st+1, end-st-1);
                string[] formatter = str.Split("=".ToCharArray());
                formatters[formatter[0]] = formatter[1];
                // Step past the ']' so the count covers the whole pair and a next '[' is seen.
                i++;
            }
            return i;
            
        }

        /// <summary>
        /// Procedure that attempts to parse the possible element selector and argument from format string.
        /// </summary>
        /// <param name="format">The whole format string.</param>
        /// <param name="formatIndex">Index of the first character.</param>
        /// <param name="key">Key parameter that contains the element selector (e.g. %[<b>M</b>=3]).</param>
        /// <param name="value">Value parameter that contains the element argument (e.g. %[M=<b>3</b>]).</param>
        /// <returns>The number of characters used, starting from formatIndex.</returns>
        protected static int getFormatElement(string format, int formatIndex, out string key, out string value)
        {
            // Works on the tail of format starting at formatIndex, where the '%' sits, so the next
            // character must be '['.
            format = format.Substring(formatIndex);
            if (format[1] != '[')
            {
                Welvovia.UserMessages.clsUserMessage.ThrowException(
                    new Exception(
                        String.Format(
                            "Error in format \"{0}\" at index {1}.",
                            format,
                            formatIndex + 1)));
            }
            
            // The text between "%[" and the first ']' is split at its first '='; for "%[M=4]" that
            // text is "M=4", giving key "M" and value "4", and the returned 3+2 = 5 is the offset
            // of the ']' from the '%'; a missing ']' or '=' makes Substring throw.
            format = format.Substring(2, format.IndexOf(']') - 2);
            int i = format.IndexOf('=');
            key = format.Substring(0, i);
            value = format.Substring(i + 1);
            return format.Length + 2;
        }

        private static bool tryParseTimeOfDay(string strVal, IList<byte> valBuffer, int valBufferOffset, bool littleEndian)
        {
            bool success;
            // Expects hours, minutes and seconds separated by exactly two ':', with an optional
            // fraction on the seconds, for example "12:30:15.5".
            string[] strBuff = strVal.Split(":".ToCharArray());
            if (strBuff.Length != 3)
            {
                return false;
            }
            uint tmpVarHour, tmpVarMin;
            int tmpVarMsec;
            // All three parses run before one check, so success is the AND of them; hours and
            // minutes are unsigned, so a '-' in them fails.
            success = uint.TryParse(strBuff[0], out tmpVarHour);
            success = uint.TryParse(strBuff[1], out tmpVarMin) && success;
            // Seconds go through TryParseReal4 and become ten-thousandths, so "15.5" gives 155000;
            // text without '.' gets ".0" appended because TryParseReal4 needs the point, so "15"
            // gives 150000.
            success = TryParseReal4(strBuff[2].Contains(".") ? strBuff[2] : strBuff[2] + ".0", out tmpVarMsec) && success;
            if (!success) 
            {
                return false;
            }
            // 599999 is 59.9999 seconds; negative seconds such as "-1.0" are rejected here.
            if (tmpVarHour > 23 || tmpVarMin > 59 || tmpVarMsec < 0 || tmpVarMsec > 599999)
            {
                return false;
            }
            
            // Converts to ten-thousandths of a second since midnight: 12:30:15.5 gives 12*36000000
            // + 30*600000 + 155000 = 450155000, and the maximum, 23:59:59.9999, is 863999999,
            // inside the TIME_OF_DAY limit.
            int varVal = (int)(tmpVarHour * 60 * 60 * 10000
                             + tmpVarMin * 60 * 10000
                             + tmpVarMsec);

            return clsMemoryAccessor.writeNBytesToArray(valBuffer, 
                                                        4, 
                                                        valBufferOffset,
                                                        littleEndian, 
                                                        varVal);
        }

        private static bool tryParseTime(string strVal, IList<byte> valBuffer, int valBufferOffset, bool littleEndian)
        {
            int msecTotal = 0;
            int days = 0; int hours = 0; int minutes = 0; int seconds = 0; int mss = 0;
            bool negative = false;
            bool anyValue = false;
            // Empty text is rejected before matching; any other text is upper-cased so that unit
            // letters are case-insensitive.
            if (strVal == "")
            {
                return false;
            }
            strVal = strVal.ToUpper();
            // MS is renamed to B before matching so the minutes group, which ends in M, cannot
            // take the digits of a millisecond part: "1m500ms" becomes "1M500B".
            strVal = strVal.Replace("MS", "B");

            string strBuff;
            // Units must appear in the order D, H, M, S, B, each optional and separated only by
            // optional underscores, as in "1d_2h_30m". The pattern is not anchored and can match
            // empty text, so the first match starts at the first character. Text that does not
            // begin with a unit value, like a "T#" prefix, yields an empty match, and text after
            // the last matched unit is ignored.
            Regex exp = new Regex("(?<days>[-]?[0-9]+D)?[_]*"
                                + "(?<hours>[-]?[0-9]+H)?[_]*"
                                + "(?<minutes>[-]?[0-9]+M)?[_]*"
                                + "(?<seconds>[-]?[0-9]+S)?[_]*"
                                + "(?<mss>[-]?[0-9]+B)?");

            Match match = exp.Match(strVal);
            try
            {
                strBuff = match.Groups["days"].Value;
                if (strBuff != "")
                {
                    // Days can always carry the sign. For each later unit, a '-' after any earlier
                    // value returns false, so only the first unit present may be negative. The
                    // sign then applies to the whole total, so "-1h30m" means minus 1.5 hours.
                    if (strBuff[0] == '-')
                    {
                        negative = true;
                        strBuff = strBuff.Substring(1);
                    }
                    // Each group value ends in its unit letter, which Substring drops before
                    // int.Parse; a parse overflow throws and the catch turns it into false.
                    days = int.Parse(strBuff.Substring(0, strBuff.Length - 1));
                    anyValue = true;
                }

                strBuff = match.Groups["hours"].Value;
                if (strBuff != "")
                {
                    if (strBuff[0] == '-')
                    {
                        strBuff = strBuff.Substring(1);
                        if (anyValue)
                        {
                            return false;
                        }
                        negative = true;
                    }
                    hours = int.Parse(strBuff.Substring(0, strBuff.Length - 1));
                    anyValue = true;
                }

                strBuff = match.Groups["minutes"].Value;
                if (strBuff != "")
                {
                    if (strBuff[0] == '-')
                    {
                        strBuff = strBuff.Substring(1);
                        if (anyValue)
                        {
                            return false;
                        }
                        negative = true;
                    }
                    minutes = int.Parse(strBuff.Substring(0, strBuff.Length - 1));
                    anyValue = true;
                }

                strBuff = match.Groups["seconds"].Value;
                if (strBuff != "")
                {
                    if (strBuff[0] == '-')
                    {
                        strBuff = strBuff.Substring(1);
                        if (anyValue)
                        {
                            return false;
                        }
                        negative = true;
                    }
                    seconds = int.Parse(strBuff.Substring(0, strBuff.Length - 1));
                    anyValue = true;
                }

                strBuff = match.Groups["mss"].Value;
                if (strBuff != "")
                {
                    if (strBuff[0] == '-')
                    {
                        strBuff = strBuff.Substring(1);
                        if (anyValue)
                        {
                            return false;
                        }
                        negative = true;
                    }
                    mss = int.Parse(strBuff.Substring(0, strBuff.Length - 1));
                    anyValue = true;
                }
                // Text where no unit matched, including text that starts with a prefix, is
                // rejected here.
                if (!anyValue)
                {
                    return false;
                }

                // Accumulates days into hours, minutes and seconds, then scales to ten-thousandths
                // of a second, with milliseconds multiplied by 10 to reach that unit. "1s500ms"
                // gives 1*10000 + 500*10 = 15000, and "-1h30m" gives (60+30)*60*10000 = 54000000,
                // which is then negated. Int32 holds about 214748 seconds either way, roughly 59.6
                // hours.
                msecTotal = days * 24;
                msecTotal = (msecTotal + hours) * 60;
                msecTotal = (msecTotal + minutes) * 60;
                msecTotal = (msecTotal + seconds) * 10000;
                msecTotal = msecTotal + mss * 10;
                if (negative)
                {
                    msecTotal = -msecTotal;
                }
                // Always writes 4 bytes, matching GetBaseTypeBytesize for TIME.
                return clsMemoryAccessor.writeNBytesToArray(
                    valBuffer,
                    4,
                    valBufferOffset,
                    littleEndian,
                    msecTotal);
            }
            catch
            {
                return false;
            }
        }

        private static bool tryParseDateAndTime(string strVal, IList<byte> valBuffer, int valBufferOffset, bool littleEndian)
        {
            bool success;
            // Expects year-month-day-time, for example "1970-01-02-00:00:10"; '-' is the
            // separator, so exactly four parts are required and no field can be written as
            // negative.
            string[] strBuff = strVal.Split("-".ToCharArray());
            if (strBuff.Length != 4)
            {
                return false;
            }
            try
            {
                int year = int.Parse(strBuff[0]);
                int month = int.Parse(strBuff[1]);
                int day = int.Parse(strBuff[2]);
                // Day 1 to 31 is checked the same for every month; an impossible date such as
                // month 2 day 30 passes here and then makes the DateTime constructor throw, which
                // the catch turns into false.
                if (year < 1970 || month <1 || month > 12 || day < 1 || day > 31)
                {
                    return false;
                }

                // The fourth part must be hours, minutes and seconds with exactly two ':', whole
                // seconds only.
                strBuff = strBuff[3].Split(":".ToCharArray());
                if (strBuff.Length != 3)
                {
                    return false;
                }
                uint hour, minute, second;
                success = uint.TryParse(strBuff[0], out hour);
                success = uint.TryParse(strBuff[1], out minute) && success;
                success = uint.TryParse(strBuff[2], out second) && success;
                if (!success)
                {
                    return false;
                }
                if (hour > 23 || minute > 59 || second > 59)
                {
                    return false;
                }

                // The result is whole seconds from DateTime(1970, 1, 1) with no time zone
                // conversion; the example above gives 86400 + 10 = 86410.
                DateTime baseTime = new DateTime(1970, 1, 1);
                DateTime thisTime = new DateTime(year, month, day,
                    (int)hour, (int)minute, (int)second);
                TimeSpan timeSpan = thisTime - baseTime;
                // Written as 4 bytes; years before 1970 are rejected above, so the count is not
                // negative.
                return clsMemoryAccessor.writeNBytesToArray(
                    valBuffer,
                    4,
                    valBufferOffset,
                    littleEndian,
                    (long)timeSpan.TotalSeconds);
            }
            catch
            {
                return false;
            }
        }

        private static bool tryParseDate(string strVal, IList<byte> valBuffer, int valBufferOffset, bool littleEndian)
        {
            // Expects year, month and day as exactly three '-' separated parts, with the same
            // field checks as tryParseDateAndTime.
            string[] strBuff = strVal.Split("-".ToCharArray());
            if (strBuff.Length != 3)
            {
                return false;
            }
            try
            {
                int year = int.Parse(strBuff[0]);
                int month = int.Parse(strBuff[1]);
                int day = int.Parse(strBuff[2]);
                if (year < 1970 || month < 1 || month > 12 || day < 1 || day > 31)
                {
                    return false;
                }

                DateTime baseTime = new DateTime(1970, 1, 1);
                // Stores whole days since DateTime(1970, 1, 1), so "1970-02-01" gives 31; an
                // impossible day for the month throws in the constructor and returns false.
                DateTime thisTime = new DateTime(year, month, day);
                TimeSpan timeSpan = thisTime - baseTime;

                return clsMemoryAccessor.writeNBytesToArray(
                    valBuffer,
                    4,
                    valBufferOffset,
                    littleEndian,
                    (long)timeSpan.Days);
            }
            catch
            {
                return false;
            }
        }
    }
}
