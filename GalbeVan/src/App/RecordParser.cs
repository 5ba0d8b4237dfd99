/*
 * Parses a separator-delimited input string into a header object, an ordered list of typed record
 * objects and a trailer string. It then answers queries and transforms a caller's value from them.
 * The constructor runs Parse once. Split cuts the input into parts, and GetIdentifier and
 * GetIdentifierData take an identifier character and its data from each part; the identifier
 * chooses which header object or RecordBase subclass is built. Counts, TryGet lookups and
 * LookupFormatter walk the records list in input order. Resolve rewrites a value through registry
 * table lookup, radix conversion, padding and truncation. Only Parse writes the fields; the later
 * members read them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace App
{
    public class RecordParser
    {
        /// <summary>
        /// Parse sets at most one of these three header objects, chosen by the header identifier
        /// through an if/else-if chain; all three stay null when the identifier matches none.
        /// </summary>
        private SingleIntParser intParser;
        private IntTriplet triplet;
        private SingleIntReader intReader;
        private CodeRegistry registry;
        /// <summary>
        /// Records keep input order, and several members return or act on the first matching
        /// record, so that order decides results.
        /// </summary>
        private List<RecordBase> records = new List<RecordBase>();
        /// <summary>
        /// Stays empty unless the last part of the input is long enough for Parse to copy
        /// characters from it.
        /// </summary>
        private string trailer = "";

        /// <summary>
        /// Parsing runs during construction, so malformed input surfaces as an exception from the
        /// constructor, with messages wrapped by the helper methods.
        /// </summary>
        public RecordParser(CodeRegistry registry, string input)
        {
            this.registry = registry;
            Parse(input);
        }

        /// <summary>
        /// Reads the header, the record entries and the trailer from the split input
        /// </summary>
        private void Parse(string input)
        {
            List<string> parts = Split(input);
            // The header is taken from a fixed index in the split parts; input that yields too few
            // parts throws here, including empty input, for which Split returns an empty list.
            string head = parts[ResourceReader.ReadInt32(8045)];
            char identifier = GetIdentifier(head);
            string data = GetIdentifierData(head);

            // The second and third branches test the identifier's offset from one shared base
            // value. With a base of N, identifier N builds an IntTriplet and N+1 builds a
            // SingleIntReader.
            if (identifier == ResourceReader.ReadInt32(8049))
                intParser = new SingleIntParser(data);
            else if (identifier - ResourceReader.ReadInt32(8053) == 0)
                triplet = new IntTriplet(data);
            else if (identifier - ResourceReader.ReadInt32(8053) == 1)
                intReader = new SingleIntReader(data);

            // Index 0 and one position counted back from the end are skipped, so those parts never
            // become records even though the loop range covers them.
            for (int index = ResourceReader.ReadInt32(8057); index < parts.Count; index += ResourceReader.ReadInt32(8077))
            {
                if (index == 0 || index == parts.Count - ResourceReader.ReadInt32(8061))
                    continue;

                char recordId = GetIdentifier(parts[index]);
                string recordData = GetIdentifierData(parts[index]);
                RecordBase record = null;

                // Record identifiers are read as an offset from a base value: offset 0 builds
                // ValidCode, 1 PairParser and 4 TripleParser. With base B, identifier B+4 gives a
                // TripleParser.
                switch (recordId - ResourceReader.ReadInt32(8065))
                {
                    case 0:
                        record = new ValidCode(recordData);
                        records.Add(record);
                        break;
                    case 1:
                        record = new PairParser(recordData);
                        records.Add(record);
                        break;
                    case 2:
                    // These identifiers are still extracted and their data read above, so a
                    // malformed entry throws, but no record is stored for them.
                    case 3:
                        break;
                    case 4:
                        record = new TripleParser(recordData);
                        records.Add(record);
                        break;
                    // Identifiers outside the offset range are compared directly with two further
                    // values; any other identifier is dropped without error.
                    default:
                        if (recordId == ResourceReader.ReadInt32(8069))
                        {
                            record = new IntPair(recordData);
                            records.Add(record);
                        }
                        else if (recordId == ResourceReader.ReadInt32(8073))
                        {
                            record = new CharValue(recordData);
                            records.Add(record);
                        }
                        break;
                }
            }

            // The trailer comes from a part counted back from the end. Characters are copied only
            // when that part reaches a minimum length, starting at a set position and stepping by
            // a read increment.
            if (parts[parts.Count - ResourceReader.ReadInt32(8081)].Length >= ResourceReader.ReadInt32(8085))
            {
                for (int position = ResourceReader.ReadInt32(8089); position < parts[parts.Count - ResourceReader.ReadInt32(8101)].Length; position += ResourceReader.ReadInt32(8097))
                {
                    trailer += parts[parts.Count - ResourceReader.ReadInt32(8093)][position];
                }
            }
        }

        /// <summary>
        /// Splits the input string after each separator character
        /// </summary>
        private List<string> Split(string input)
        {
            try
            {
                List<string> parts = new List<string>();
                string current = string.Empty;
                // Marks whether the current part should be closed after the character just
                // handled; it is set when a separator is seen and reset after each flush.
                bool complete = ResourceReader.ReadInt32(8105) != 0;

                for (int i = ResourceReader.ReadInt32(8109); i < input.Length; i += ResourceReader.ReadInt32(8129))
                {
                    // The separator is appended before the part is flushed, so each part ends with
                    // its own separator character.
                    if (input[i].Equals((char)ResourceReader.ReadInt32(8113)))
                    {
                        current += input[i];
                        complete = ResourceReader.ReadInt32(8117) != 0;
                    }
                    else
                        current += input[i];

                    if (complete)
                    {
                        parts.Add(current);
                        current = string.Empty;
                        complete = ResourceReader.ReadInt32(8121) != 0;
                    }

                    // When i reaches a position counted back from the end, the remaining text is
                    // added, so characters after the last separator still form a final part.
                    if (i == input.Length - ResourceReader.ReadInt32(8125))
                    {
                        parts.Add(current);
                    }
                }

                return parts;
            }
            catch (Exception Ex)
            {
                // Any failure is rethrown as a plain Exception carrying the prefix and the inner
                // message, so callers lose the original exception type.
                throw new Exception(StringResources.ReadString(10124) + Ex.Message);
            }
        }

        /// <summary>
        /// Return Identifier as character from input string
        /// </summary>
        private char GetIdentifier(string entry)
        {
            try
            {
                // The entry must carry a marker character at one fixed position; the identifier is
                // the character at another fixed position. A short entry raises an index error,
                // which the catch rewraps with the entry text.
                if (entry[ResourceReader.ReadInt32(8133)].Equals((char)ResourceReader.ReadInt32(8137)))
                    return entry[ResourceReader.ReadInt32(8141)];
                else
                    throw new Exception(StringResources.ReadString(10229));

            }
            catch (Exception Ex)
            {
                throw new Exception(StringResources.ReadString(10276) + entry + StringResources.ReadString(10323) + Ex.Message);
            }
        }

        /// <summary>
        /// Return Identifier Data up to the closing character
        /// </summary>
        private string GetIdentifierData(string entry)
        {
            try
            {
                string data = string.Empty;

                // Data is collected from a start position up to a terminator character or the end
                // of the entry. If the terminator comes straight after the start, the data is
                // empty and an exception is thrown.
                if (entry[ResourceReader.ReadInt32(8145)].Equals((char)ResourceReader.ReadInt32(8149)))
                {
                    for (int i = ResourceReader.ReadInt32(8153); i < entry.Length; i += ResourceReader.ReadInt32(8161))
                    {
                        if (entry[i].Equals((char)ResourceReader.ReadInt32(8157)))
                            break;

                        data += entry[i];
                    }

                    if (data.Equals(string.Empty))
                        throw new Exception(StringResources.ReadString(10352));

                    return data;
                }
                else
                    throw new Exception(StringResources.ReadString(10229));
            }
            catch (Exception Ex)
            {
                throw new Exception(StringResources.ReadString(10276) + entry + StringResources.ReadString(10397) + Ex.Message);
            }
        }

        //Public interface to return the number of reference entries
        public int ReferenceCount
        {
            get
            {
                // Counts only PairParser records, adding a read increment for each; other record
                // kinds do not change the count.
                int count = ResourceReader.ReadInt32(8189);
                foreach (RecordBase record
                     in records)
                {
                    if (record is PairParser)
                        count += ResourceReader.ReadInt32(8193);
                }

                return count;
            }
        }

        //Public interface for reference entry data
        public bool TryGetReference(int number, ref int first, ref int second)
        {
            // The running count rises only on PairParser records and is checked after each rise,
            // so number selects among PairParser entries in input order. On a miss, first and
            // second are left unchanged.
            int count = ResourceReader.ReadInt32(8197);
            foreach (RecordBase record
                in records)
            {
                if (record is PairParser)
                {
                    count += ResourceReader.ReadInt32(8201);
                    if (count == number)
                    {
                        first = (record as PairParser).First;
                        second = (record as PairParser).Second;
                        return ResourceReader.ReadInt32(8205) != 0;
                    }
                }
            }

            return ResourceReader.ReadInt32(8209) != 0;
        }

        //Public interface to return the number of mapped entries
        public int MappedCount
        {
            get
            {
                int count = ResourceReader.ReadInt32(8213);
                RecordBase record;
                // Walks the enumerator by hand, which behaves like the foreach used by
                // ReferenceCount, but counts TripleParser records.
                using (List<RecordBase>.Enumerator enumerator = records.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        record = enumerator.Current;
                        if (record is TripleParser)
                        {
                            count += ResourceReader.ReadInt32(8217);
                        }
                    }
                }
                return count;
            }
        }

        //Public interface for mapped entry data
        public bool TryGetMapped(int number, ref int first, ref int second, ref int third)
        {
            // Same numbering scheme as TryGetReference, applied to TripleParser records and
            // filling three outputs.
            int count = ResourceReader.ReadInt32(8221);
            RecordBase record;
            using (List<RecordBase>.Enumerator enumerator = records.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    record = enumerator.Current;
                    if (record is TripleParser)
                    {
                        count += ResourceReader.ReadInt32(8225);
                        if (count == number)
                        {
                            first = (record as TripleParser).First;
                            second = (record as TripleParser).Second;
                            third = (record as TripleParser).Third;
                            return ResourceReader.ReadInt32(8229) != 0;
                        }
                    }
                }
            }
            return ResourceReader.ReadInt32(8233) != 0;
        }

        //Public interface for fixed header data
        public bool TryGetFixed(ref int first, ref int second, ref int third)
        {
            // Reports data only when the header built an IntTriplet; for the other header kinds
            // the outputs are left unchanged.
            if (triplet != null)
            {
                first = triplet.First;
                second = triplet.Second;
                third = triplet.Third;
                return ResourceReader.ReadInt32(8237) != 0;
            }

            return ResourceReader.ReadInt32(8241) != 0;
        }

        //Returns the starting position
        private int GetStartPosition()
        {
            try
            {
                // Uses only the first IntPair record's First value; with no IntPair the method
                // throws, which makes PadToStart throw as well.
                foreach (RecordBase record in records)
                {
                    if (record is IntPair)
                        return (record as IntPair).First;
                }

                throw new Exception(StringResources.ReadString(10846));
            }
            catch (Exception Ex)
            {
                throw new Exception(StringResources.ReadString(10889) + Ex.Message);
            }
        }

        //Public interface for track data
        public void Resolve(ref string value)
        {
            try
            {
                // The first loop can return early. The first PairParser whose pair resolves ends
                // Resolve, whether or not its text is found, so the conversion and padding steps
                // below never run for that value.
                foreach (RecordBase record in records)
                {
                    #region APLICATION DATA
                    if (record is PairParser)
                    {
                        TextGroup group = null;
                        if (registry.PairTables.TryGetGroup((record as PairParser).First, (record as PairParser).Second, ref group))
                        {
                            string text = string.Empty;
                            // The value must parse as a 32-bit integer, or a FormatException is
                            // wrapped by the outer catch. When no text matches, value keeps its
                            // old content.
                            if (group.TryGetText(System.Convert.ToInt32(value), ref text))
                            {
                                value = text;
                                return;
                            }

                            return;
                        }

                        // An unresolved pair throws instead of being skipped, unlike
                        // LookupFormatter, which moves on to the next PairParser.
                        throw new Exception(StringResources.ReadString(10974) + (record as PairParser).First + StringResources.ReadString(11035) + (record as PairParser).Second + StringResources.ReadString(9504));
                        
                    }
                    #endregion

                    #region APLICATION DATA Extended Tags
                    if (record is TripleParser)
                    {
                        // A TripleParser record makes Resolve throw as soon as the loop reaches
                        // it.
                        throw new NotImplementedException(StringResources.ReadString(11052));
                    }
                    #endregion

                    #region TRACK DATA
                    if (record is ValidCode)
                    {
                        int radix = (record as ValidCode).Code;
                        int offset = radix - ResourceReader.ReadInt32(8277);

                        // The radix is accepted when it equals one read value, sits 0 or 2 above a
                        // base, or equals a fourth value while not 1 above the base.
                        // Convert.ToString(long, int) itself accepts only bases 2, 8, 10 and 16.
                        bool supported = radix == ResourceReader.ReadInt32(8273)
                            || offset == 0
                            || offset == 2
                            || (offset != 1 && radix == ResourceReader.ReadInt32(8281));

                        if (!supported)
                            throw new Exception(radix.ToString() + StringResources.ReadString(11109));

                        // The value must parse as Int64. Each ValidCode record converts the
                        // current value again, so several of them chain conversions.
                        value = System.Convert.ToString(System.Convert.ToInt64(value), radix).ToUpper();
                    }
                    #endregion
                }

                // The second loop handles the first IntPair and returns there. Any CharValue
                // records before it pad the value once each using PadToStart.
                foreach (RecordBase record in records)
                {
                    if (record is IntPair)
                    {
                        int startPosition = (record as IntPair).First;
                        int length = (record as IntPair).Second;

                        // A value with this prefix is allowed extra length, so truncation below
                        // does not eat into the prefix.
                        if (value.StartsWith(StringResources.ReadString(4613)))
                            length += ResourceReader.ReadInt32(8285);

                        #region Input Position
                        // Padding applies only when the value is shorter than the start position.
                        // PadToStart reads the first IntPair and CharValue again rather than using
                        // the locals here.
                        if (value.Length < startPosition)
                        {
                            PadToStart(ref value);
                        }
                        #endregion

                        #region Input Length
                        if (value.Length > length)
                        {
                            // Keeps the rightmost characters: "123456" with length 4 becomes
                            // "3456".
                            value = value.Substring(value.Length - length);
                        }
                        #endregion
                        return;
                    }
                    else if (record is CharValue)
                        PadToStart(ref value);
                }
            }
            catch (Exception Ex)
            {
                throw new Exception(StringResources.ReadString(11166) + Ex.Message);
            }
        }

        //Public interface for return the fixed length
        public int FixedLength
        {
            get
            {
                // Throws through GetFixedLength when no usable header exists, so check HasFixed
                // before reading.
                return GetFixedLength();
            }
        }

        //Public interface to check whether the fixed header is available
        public bool HasFixed
        {
            get
            {
                // Reports true only for a SingleIntParser header, although GetFixedLength can also
                // return a value from a SingleIntReader.
                if (intParser != null)
                {
                    return ResourceReader.ReadInt32(8289) != 0;
                }

                return ResourceReader.ReadInt32(8293) != 0;
            }
        }

        //Public interface to check whether record entries are present
        public bool HasTokens
        {
            get
            {
                return HasRecords();
            }
        }

        //Public interface for the text group of the first known reference entry
        public TextGroup LookupFormatter
        {
            get
            {
                // Returns the group for the first PairParser that resolves in the registry,
                // skipping pairs that do not resolve; null when none does.
                foreach (RecordBase record in records)
                {
                    if (record is PairParser)
                    {
                        TextGroup group = null;
                        if (registry.PairTables.TryGetGroup((record as PairParser).First, (record as PairParser).Second, ref group))
                        {
                            return group;
                        }
                    }
                }

                return null;
            }
        }

        //Public interface for the trailer text
        public string Trailer
        {
            get
            {
                return trailer;
            }
        }

        //For internal use
        //Returns the padding character
        private char GetPadCharacter()
        {
            try
            {
                // Takes the first CharValue record's Separator; without one, falls back to a
                // character read from ResourceReader.
                foreach (RecordBase record in records)
                {
                    if (record is CharValue)
                        return (record as CharValue).Separator;
                }

                return (char)ResourceReader.ReadInt32(8185);
            }
            catch (Exception Ex)
            {
                throw new Exception(StringResources.ReadString(10763) + Ex.Message);
            }
        }

        //For internal use
        //Returns the fixed length from the header
        private int GetFixedLength()
        {
            try
            {
                // Checks the header kinds in a fixed order. An IntTriplet header has no fixed
                // length and throws, and no header at all throws with its own message.
                if (intParser != null)
                {
                    return intParser.Value;
                }
                else if (triplet != null)
                {
                    throw new NotImplementedException();
                }
                else if (intReader != null)
                {
                    return intReader.Value;
                }
                else
                    throw new Exception(StringResources.ReadString(10416));
            }
            catch (Exception Ex)
            {
                throw new Exception(StringResources.ReadString(10546) + Ex.Message);
            }
        }

        //For internal use
        private bool HasRecords()
        {
            try
            {
                // Compares the record count with a read threshold; ignored identifiers add nothing
                // to the count.
                if (records.Count > ResourceReader.ReadInt32(8165))
                {
                    return ResourceReader.ReadInt32(8169) != 0;
                }

                return ResourceReader.ReadInt32(8173) != 0;
            }
            catch (Exception Ex)
            {
                throw new Exception(StringResources.ReadString(10623) + Ex.Message);
            }
        }

        //Prepends the padding character until the value reaches the starting position
        private void PadToStart(ref string value)
        {
            try
            {
                int startPosition = GetStartPosition();
                char padCharacter = GetPadCharacter();

                // Prepends one pad character per pass and stops once the length reaches the start
                // position. For example, "7" with start 3 and pad '0' becomes "07", then "007",
                // and the loop stops there.
                for (int i = ResourceReader.ReadInt32(8177); i < startPosition; i += ResourceReader.ReadInt32(8181))
                {
                    value = padCharacter + value;

                    if (value.Length >= startPosition)
                        break;
                }
            }
            catch (Exception Ex)
            {
                throw new Exception(StringResources.ReadString(10704) + Ex.Message);
            }
        }
    }
}
