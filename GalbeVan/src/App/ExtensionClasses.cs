/*
 * Parses short text values into integers or a single character, checking each one when the object
 * is built and throwing an Exception whose message names the bad input. The dotted-address classes
 * split on '.', check the part count, then parse each part with int.TryParse in order, so the
 * first bad part is the one reported. Parsed values are held in private fields and exposed only
 * through getters, so each object stays unchanged after construction. Callers need to catch the
 * Exception to handle malformed text.
 */
using System;

namespace App
{
    internal class SingleIntParser
    {
        private int _rawAddress;

        public SingleIntParser(string rawAddr)
        {
            // TryParse writes straight into the field, so success needs no extra assignment: "7"
            // gives 7, while "7.0" or "x" throws.
            if (!int.TryParse(rawAddr, out _rawAddress))
            {
                throw new Exception("Invalid device address " + rawAddr + " for probe drive");
            }
        }
        public int Value { get { return _rawAddress; } }
    }

    internal class IntTriplet
    {
        private int _first;
        private int _second;
        private int _third;

        public IntTriplet(string rawAddr)
        {
            string[] parts = rawAddr.Split('.');
            if (parts.Length != 3) { throw new Exception("Address has incorrect number of parts " + parts.Length.ToString() + " there should be three"); }
            if (!int.TryParse(parts[0], out _first)) { throw new Exception("Address part: " + parts[0] + " that could not be parsed as an integer"); }
            if (!int.TryParse(parts[1], out _second)) { throw new Exception("Address part: " + parts[1] + " that could not be parsed as an integer"); }
            if (!int.TryParse(parts[2], out _third)) { throw new Exception("Address part: " + parts[2] + " that could not be parsed as an integer"); }
        }
        public int First { get { return _first; } }
        public int Second { get { return _second; } }
        public int Third { get { return _third; } }
    }

    internal class SingleIntReader
    {
        private int _rawAddress;

        public SingleIntReader(string rawAddr)
        {
            // Same parse-or-throw rule as SingleIntParser, so " 7 " with surrounding spaces gives
            // 7 under the default integer style.
            if (!int.TryParse(rawAddr, out _rawAddress))
            {
                throw new Exception("Invalid device address " + rawAddr + " for probe drive");
            }
        }
        public int Value { get { return _rawAddress; } }
    }

    /// <summary>
    /// Has no members and serves only as a common base type for the classes below.
    /// </summary>
    internal class RecordBase
    {
    }

    internal class IntPair : RecordBase
    {
        private int _rawStack;
        private int _rawIndex;

        public IntPair(string rawAddr)
        {
            // "3.12" gives First 3 and Second 12, and "3.12." splits into three parts and fails
            // the count check.
            string[] parts = rawAddr.Split('.');
            if (parts.Length != 2) { throw new Exception("EMI input address has incorrect number of parts " + parts.Length.ToString() + " there should be two"); }
            if (!int.TryParse(parts[0], out _rawStack)) { throw new Exception("EMI input address has stack part: " + parts[0] + " that could not be parsed as an integer"); }
            if (!int.TryParse(parts[1], out _rawIndex)) { throw new Exception("EMI input address has index part: " + parts[1] + " that could not be parsed as an integer"); }
        }
        public int First { get { return _rawStack; } }
        public int Second { get { return _rawIndex; } }
    }

    internal class PairParser : RecordBase
    {
        private int _first;
        private int _second;

        public PairParser(string rawAddr)
        {
            // Same two-part rule as IntPair but with general messages, so "5.-1" parses to First 5
            // and Second -1 because a leading sign is allowed.
            string[] parts = rawAddr.Split('.');
            if (parts.Length != 2) { throw new Exception("Address has incorrect number of parts " + parts.Length.ToString() + " there should be two"); }
            if (!int.TryParse(parts[0], out _first)) { throw new Exception("Address has first part: " + parts[0] + " that could not be parsed as an integer"); }
            if (!int.TryParse(parts[1], out _second)) { throw new Exception("Address has second part: " + parts[1] + " that could not be parsed as an integer"); }
        }
        public int First { get { return _first; } }
        public int Second { get { return _second; } }
    }

    internal class TripleParser : RecordBase
    {
        private int _first;
        private int _second;
        private int _third;

        public TripleParser(string rawAddr)
        {
            // Parts are parsed in order and parsing stops at the first failure, so for "a.b.c"
            // only "a" appears in the message.
            string[] aParts = rawAddr.Split('.');
            if (aParts.Length != 3) { throw new Exception("Address has incorrect number of parts " + aParts.Length.ToString() + " there should be three"); }
            if (!int.TryParse(aParts[0], out _first)) { throw new Exception("Address has first part: " + aParts[0] + " that could not be parsed as an integer"); }
            if (!int.TryParse(aParts[1], out _second)) { throw new Exception("Address has second part: " + aParts[1] + " that could not be parsed as an integer"); }
            if (!int.TryParse(aParts[2], out _third)) { throw new Exception("Address has third part: " + aParts[2] + " that could not be parsed as an integer"); }
        }
        public int First { get { return _first; } }
        public int Second { get { return _second; } }
        public int Third { get { return _third; } }
    }

    internal class CharValue : RecordBase
    {
        /// <summary>
        /// The '0' initializer is replaced on every construction that returns.
        /// </summary>
        private char _value = '0';

        public CharValue(string rawValue)
        {
            // Only lengths above one are rejected, so an empty string passes this check and then
            // rawValue[0] throws an IndexOutOfRangeException.
            if (rawValue.Length > 1)
            {
                throw new Exception("Character value " + rawValue + " must be a single character");
            }
            _value = rawValue[0];
        }
        public char Separator { get { return _value; } }
    }

    internal class ValidCode : RecordBase
    {
        private int _code;

        public ValidCode(string rawCode)
        {
            // Parsing happens before the value check, so "abc" gets the parse message while "12"
            // parses and then fails the value check.
            if (!int.TryParse(rawCode, out _code))
            {
                throw new Exception("Code: " + rawCode + " that could not be parsed as an integer");
            }
            // Only these four values are accepted: "16" is kept as 16, while "0" or "3" throws.
            if (_code != 2 && _code != 8 && _code != 10 && _code != 16)
            {
                throw new Exception("Code must be 2, 8, 10 or 16");
            }
        }
        public int Code { get { return _code; } }
    }
}
