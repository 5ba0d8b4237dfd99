using System;
using System.Collections.Generic;
using System.Linq;
using CommUtils;
using DeviceScan;

namespace GalbeVan
{
    /// <summary>
    /// FormatRule is for parsing rules and checking if some rule gives some parameter value some format.
    /// </summary>
    public class FormatRule
    {
        private MSelector m_MSelector;
        private TSelector m_TSelector;
        private USelector m_USelector;
        private List<Formatter> m_formatters = new List<Formatter>();
        private string m_separatingString = "";

        private SpecialDataTypeFormatManager m_manager;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="manager">manager that owns this format rule</param>
        /// <param name="rule">rule</param>
        public FormatRule(SpecialDataTypeFormatManager manager, string rule)
        {
            m_manager = manager;

            ParseRule(rule);
        }

        /// <summary>
        /// Parses rule
        /// </summary>
        /// <param name="rule">rule</param>
        /// <exception cref="System.Exception">thrown if there is an invalid element in rule</exception>
        private void ParseRule(string rule)
        {
            List<string> elements = ParseRuleElements(rule);

            // The first element selects the value: M, T or U sets the matching selector, and any
            // other identifier leaves all three null, so ElementSelectorValue throws later rather
            // than here.
            string element = elements[0];

            char identifier = GetElementIdentifier(element);
            string vale_str = GetElementValue(element);

            switch(identifier)
            {
            	case 'M' : m_MSelector = new MSelector(vale_str); break;
            	case 'T' : m_TSelector = new TSelector(vale_str); break;
            	case 'U' : m_USelector = new USelector(vale_str); break;
            }

            for(int i=0; i<elements.Count; i++)
            {
                // Element 0 is the selector and the last element is the separator text, so only
                // the elements in between can be formatters. A rule with no separator still works,
                // because ParseRuleElements always adds a final, possibly empty, element.
                if(i==0 || i == elements.Count - 1) // the first and last elements are not formatters
                {
                    continue;
                }

                identifier = GetElementIdentifier(elements[i]);
                string hyby = GetElementValue(elements[i]);
                Formatter fmtr = null;
                switch(identifier)
                {
                    // D and E elements are accepted and dropped, so no formatter is created for
                    // them and they do not affect formatting.
                    case 'D' : continue;
                    case 'E' : continue;
                    case 'L' :
                        fmtr = new LFormatter(hyby);
                        m_formatters.Add(fmtr);
                        break;
                    case 'C' :
                        fmtr = new CFormatter(hyby);
                        m_formatters.Add(fmtr);
                        break;
                    case 'F' :
                        fmtr = new FFormatter(hyby);
                        m_formatters.Add(fmtr);
                        break;
                    case 'P' :
                        fmtr = new PFormatter(hyby);
                        m_formatters.Add(fmtr);
                        break;
                    case 'B' :
                        fmtr = new BFormatter(hyby);
                        m_formatters.Add(fmtr);
                        break;
                }                
            }

            // Everything after the last ']' is kept as the separator, character by character. For
            // example, "[M:1][L:2,4];" gives the separator ";".
            if(elements[elements.Count - 1].Length >= 1)
            {
                for(int i=0; i<elements[elements.Count - 1].Length; i++)
                {
                    m_separatingString = m_separatingString + elements[elements.Count - 1][i];
                }
            }
        }

        /// <summary>
        /// Parses string rule's elements
        /// </summary>
        /// <param name="rule">rule string</param>
        /// <returns>rule as list, where each string is an element in rule</returns>
        /// <exception cref="System.Exception">thrown if there cannot be formed list where each string is an element</exception>
        private List<string> ParseRuleElements(string rule)
        {
            try
            {
                List<string> elements = new List<string>();
                string element = string.Empty;
                bool element_formed = false;

                // An element ends at each ']'. The loop also adds whatever follows the last ']' as
                // one more element, and that element is empty when the rule ends with ']'. For
                // example, "[M:1][L:2,4]" gives "[M:1]", "[L:2,4]" and "". An empty rule never
                // enters the loop, so the list is empty and the elements[0] lookup in ParseRule
                // throws.
                for (int i = 0; i < rule.Length; i++)
                {
                    if (rule[i].Equals(']'))
                    {
                        element = element + rule[i];
                        element_formed = true;
                    }
                    else
                    {
                        element = element + rule[i];
                    }

                    if (element_formed)
                    {
                        elements.Add(element);
                        element = string.Empty;
                        element_formed = false;
                    }

                    if(i == rule.Length - 1)
                    {
                        elements.Add(element);
                    }
                }

                return elements;
            }
            catch(Exception ex)
            {
                throw new Exception("Failed to parse rule elements from the rule string. " + ex.Message);
            }
        }

        /// <summary>
        /// Gets element identifier.
        /// </summary>
        /// <param name="element">element which identifier is needed</param>
        /// <returns>element identifier</returns>
        private char GetElementIdentifier(string element)
        {
            try
            { 
                // The identifier is the character right after '['. A one-character element such as
                // "[" throws IndexOutOfRange, and the catch wraps that into this method's message.
                if(element[0].Equals('['))                
                { 
                    return element[1];
                }
                else
                {
                    throw new Exception("Invalid element format.");
                }
            }
            catch(Exception ex)
            {
                throw new Exception("Failed to get element, " + element + ", identifier. " + ex.Message);
            }
        }

        /// <summary>
        /// Gets element value.
        /// </summary>
        /// <param name="element">element which value is needed</param>
        /// <returns>element value</returns>
        private string GetElementValue(string element)
        {
            try
            {
                string value = string.Empty;

                if (element[0].Equals('['))
                {
                    // The value starts at index 3, which skips '[', the identifier and one
                    // separator character. For example, "[L:2,4]" gives "2,4". The character at
                    // index 2 is never checked.
                    for (int i = 3; i < element.Length; i++)
                    {
                        if (element[i].Equals(']')) { break; }
                        value = value + element[i];
                    }

                    // An empty value is rejected here, so the formatter constructors never receive
                    // an empty string.
                    if (value.Equals(string.Empty)) { throw new Exception("Value cannot be empty."); }

                    return value;
                }
                else
                {
                    throw new Exception("Invalid element format.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get element, " + element + ", value. " + ex.Message);
            }
        }

        /// <summary>
        /// The element value should be check with different selectors. This function returns the currently set selector value.
        /// </summary>
        /// <returns>currently set selector value</returns>
        /// <exception cref="System.Exception">thrown if no selector set or the T selector is set</exception>
        private int GetElementSelectorValue()
        {
            try
            {
                if(m_MSelector != null)
                {
                    return m_MSelector.ElementNumber;
                }
                else if(m_TSelector != null)
                {
                    // A rule with a T selector has no element number, so asking for one always
                    // throws.
                    throw new NotImplementedException("TSelector not implemented.");
                }
                else if(m_USelector != null)
                {
                    return m_USelector.ElementNumber;
                }
                else
                {
                    throw new Exception("Element selector not initialized, all selectors have value null.");
                }
            }
            catch(Exception ex)
            {
                throw new Exception("Failed to get element selector value. " + ex.Message);
            }
        }

        /// <summary>
        /// Checks if rule contains of formatters
        /// </summary>
        /// <returns>true, if rule contains formatters, false otherwise</returns>
        private bool HasRuleFormatters()
        {
            try
            {
                if(m_formatters.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch(Exception ex)
            {
                throw new Exception("Failed to check if rule has formatters. " + ex.Message);
            }
        }

        /// <summary>
        /// Pads the given string to minimum length with the character set in PFormatter.
        /// </summary>
        /// <param name="value">string that needs to be checked and padded if needed</param>
        private void PadToMinLength(ref string value)
        {
            try
            {
                int min_length = GetMinLength();
                char pad = GetPadCharacter();

                // Padding goes on the left, one character at a time, until the length equals the L
                // minimum. For example, "7" with minimum 3 and pad '0' becomes "007". Without an L
                // formatter, GetMinLength throws.
                if (value.Length >= min_length) { return; }

                for (int i = 0; i < min_length; i++)
                {
                    value = pad + value;
                    if (value.Length == min_length) { break; }
                }
            }
            catch(Exception ex)
            {
                throw new Exception("Failed to pad to min length. " + ex.Message);
            }
        }

        /// <summary>
        /// If PFormatter not set, returns '0'.
        /// </summary>
        /// <returns>character to pad with</returns>
        private char GetPadCharacter()
        {
            try
            {
                foreach(Formatter fmtr in m_formatters)
                {
                    if (fmtr is PFormatter)
                    {
                        return ((PFormatter)fmtr).Character;
                    }
                }

                // '0' is the default pad character used when the rule has no P formatter.
                return '0';
            }
            catch(Exception ex)
            {
                throw new Exception("Failed to get character from PFormatter. " + ex.Message);
            }
        }

        /// <summary>
        /// Gets count of c-formatters in the format rule
        /// </summary>
        public int ConvPairLinkAmount
        {
            get
            {
                int count = 0;

                foreach (Formatter f in m_formatters)
                {
                    if (f is CFormatter)
                    {
                        count++;
                    }
                }

                return count;
            }
        }

        /// <summary>
		/// Get the module and table of c-formatter based on the number.
        /// </summary>
		/// <param name="number">index of the c-formatter</param>
        /// <param name="module">module of conversion pair table</param>
        /// <param name="table">table of conversion pair table</param>
        /// <returns>true, if number is smaller or equal to the count of c-formatters. false otherwise.</returns>
        public bool GetConvPairLink(int number, ref int module, ref int table)
        {
            // The number is 1-based: 1 returns the first C formatter in rule order. 0, a negative
            // number or a number past the count returns false and leaves module and table
            // unchanged.
            int count = 0;

            foreach (Formatter f in m_formatters)
            {
                if (f is CFormatter)
                {
                    count++;
                    if (count == number)
                    {
                        module = ((CFormatter)f).Module;
                        table = ((CFormatter)f).Table;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gets count of f-formatters in the format rule
        /// </summary>
        public int FormatLinkAmount
        {
            get
            {
                int count = 0;

                foreach (Formatter f in m_formatters)
                {
                    if (f is FFormatter)
                    {
                        count++;
                    }
                }

                return count;
            }
        }

        /// <summary>
        /// Get the module, table and row of f-formatter based on the number.
        /// </summary>
        /// <param name="number">index of the f-formatter</param>
        /// <param name="module">module of conversion pair table</param>
        /// <param name="table">table of conversion pair table</param>
        /// <param name="row">row of conversion pair table</param>
        /// <returns>true, if number is smaller or equal to the count of f-formatters. false otherwise.</returns>
        public bool GetFormatLink(int number, ref int module, ref int table, ref int row)
        {
            // The number is 1-based, as in GetConvPairLink. No match returns false and leaves the
            // ref arguments unchanged.
            int count = 0;

            foreach (Formatter f in m_formatters)
            {
                if (f is FFormatter)
                {
                    count++;
                    if (count == number)
                    {
                        module = ((FFormatter)f).Module;
                        table = ((FFormatter)f).Table;
                        row = ((FFormatter)f).Row;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the module, table and row of t-type text pointer.
        /// </summary>
        /// <param name="module">module of the text pointer</param>
        /// <param name="table">table of the text pointer</param>
        /// <param name="row">row of the text pointer</param>
        /// <returns>true, if module, table and row has been set. false otherwise.</returns>
        public bool GetTextLink(ref int module, ref int table, ref int row)
        {
            if (m_TSelector != null)
            {
                module = m_TSelector.Module;
                table = m_TSelector.Table;
                row = m_TSelector.Row;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the minimum length from the LFormatter.
        /// </summary>
        /// <returns>minimum length</returns>
        /// <exception cref="System.Exception">thrown if there is no LFormatter set</exception>
        private int GetMinLength()
        {
            try
            {
                foreach (Formatter fmtr in m_formatters)
                {
                    if (fmtr is LFormatter)
                    {
                        return ((LFormatter)fmtr).Min;
                    }
                }

                throw new Exception("LFormatter not found.");
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get min length from LFormatter. " + ex.Message);
            }
        }

        /// <summary>
        /// Formats the given value based on the set formatters.
        /// </summary>
        /// <param name="value">value to be formatted</param>
        /// <exception cref="System.Exception">thrown if some exception occurs</exception>
        public void FormatValue(ref string value)
        {
            try
            {
                // Formatters run in rule order. A C formatter ends FormatValue right away, whether
                // or not the table holds text for the value, so any L or P formatting after it is
                // skipped.
                foreach (Formatter fmtr in m_formatters)
                {
                    if (fmtr is CFormatter)
                    {
                        ConvPairTable table = null;

                        if(m_manager.ConversionPairs.GetConvPairTable(((CFormatter)fmtr).Module, ((CFormatter)fmtr).Table, ref table))
                        {
                            string strValue = string.Empty;
                            // The value must be a decimal integer string here, or Convert.ToInt32
                            // throws. When the table has no text for the value, the value is
                            // returned unchanged.
                            if (table.GetText(Convert.ToInt32(value), ref strValue))
                            {
                                value = strValue;
                                return;
                            }
                            else
                            {
                                strValue = value;
                                return;
                            }
                        }
                        else
                        {
                            throw new Exception("Conversion pair table, module " + ((CFormatter)fmtr).Module + ", table " + ((CFormatter)fmtr).Table + " not found.");
                        }
                    }
                    else if (fmtr is FFormatter)
                    {
                        throw new NotImplementedException("F-Formatter not implemented.");
                    }
                    else if (fmtr is BFormatter)
                    {
                        int base_number = 0;
                        base_number = ((BFormatter)fmtr).BaseNumber;
                        switch (base_number)
                        {
                            case 2: break;
                            case 8: break;
                            case 10: break;
                            case 16: break;
                            default: throw new Exception(base_number + " is not a valid base number.");
                        }

                        // The base conversion goes through Int64, so negative values come out in
                        // two's complement form in bases 2, 8 and 16. For example, 255 in base 16
                        // gives "FF". ToUpper makes the hex digits upper case.
                        value = Convert.ToString(Convert.ToInt64(value), base_number).ToUpper();
                    }
                }

                // Length is adjusted only after any base conversion, so padding and trimming apply
                // to the converted digits.
                foreach (Formatter fmtr in m_formatters)
                {
                    if (fmtr is LFormatter)
                    {
                        int min = ((LFormatter)fmtr).Min;
                        int max = ((LFormatter)fmtr).Max;

                        if (value.Length < min)
                        {
                            PadToMinLength(ref value);
                        }
                        if (value.Length > max)
                        {
                            // Trimming keeps the rightmost max characters, which are the least
                            // significant digits. For example, "12345" with max 3 gives "345".
                            value = value.Substring(value.Length - max);
                        }

                        // Only the first L formatter is applied. A P formatter that comes before
                        // it pads as well, which needs an L formatter to exist, otherwise
                        // GetMinLength throws.
                        break;
                    }
                    else if (fmtr is PFormatter)
                    {
                        PadToMinLength(ref value);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to format value. " + ex.Message);
            }
        }

        /// <summary>
        /// Element selector value getter.
        /// </summary>
        public int ElementSelectorValue
        {
            get
            {
                return GetElementSelectorValue();
            }
        }

        /// <summary>
        /// Checks if rule is for m-type parameter, which means that the value
        /// to be checked is the one of the elements in the parameter's block.
        /// </summary>
        public bool IsMtype
        {
            get
            {
                if(m_MSelector != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Checks if rule has formatters.
        /// </summary>
        public bool HasFormatters
        {
            get
            {
                return HasRuleFormatters();
            }
        }

        /// <summary>
        /// Gets the conversion pair table if the formatter has one.
        /// </summary>
        public ConvPairTable GetConvPairtable
        {
            get
            {
                foreach (Formatter fmtr in m_formatters)
                {
                    if (fmtr is CFormatter)
                    {
                        ConvPairTable table = null;

                        // Only the first C formatter whose table is found is returned. The result
                        // is null when there is none.
                        if (m_manager.ConversionPairs.GetConvPairTable(((CFormatter)fmtr).Module, ((CFormatter)fmtr).Table, ref table))
                        {
                            return table;
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the dividing string if there is one.
        /// </summary>
        public string SeparatingString
        {
            get
            {
                return m_separatingString;
            } 
        }
    }

    /// <summary>
    /// MSelector
    /// </summary>
    class MSelector
    {
        private int m_elementNumber;

        /// <summary>
		/// Constructor
        /// </summary>
        /// <param name="number">element number</param>
        /// <exception cref="System.Exception">thrown if conversion string to int fails</exception>
        public MSelector(string number)
        {
            if(!Int32.TryParse(number, out m_elementNumber))
            {
                throw new Exception("Failed to parse " + number + " to integer.");
            }
        }

        /// <summary>
        /// Gets the element number.
        /// </summary>
        public int ElementNumber
        {
            get
            {
                return m_elementNumber;
            }
        }
    }

    /// <summary>
    /// TSelector
    /// </summary>
    class TSelector
    {
        private int m_module;
        private int m_table;
        private int m_row;

        /// <summary>
		/// Constructor
        /// </summary>
        /// <param name="mtr">module,table,row</param>
        /// <exception cref="System.Exception">thrown if there is not 3 elements in the given mtr or there is an error when attempting to conver string to int</exception>
        public TSelector(string mtr)
        {
            char[] split_char = { ',' };
            // Empty entries are removed, so "1,,2,3" counts as three parts.
            string[] splitted = mtr.Split(split_char, StringSplitOptions.RemoveEmptyEntries);

            if (splitted.Length != 3)
            {
                throw new Exception("Invalid MTR link. Found " + splitted.Length + " elements from the MTR link (3 expected).");
            }

            if (!Int32.TryParse(splitted[0], out m_module))
            {
                throw new Exception("Failed to parse module. Given string was " + splitted[0] + ".");
            }

            if (!Int32.TryParse(splitted[1], out m_table))
            {
                throw new Exception("Failed to parse table. Given string was " + splitted[1] + ".");
            }

            if (!Int32.TryParse(splitted[2], out m_row))
            {
                throw new Exception("Failed to parse row. Given string was " + splitted[2] + ".");
            }
        }

        /// <summary>
        /// Gets the module.
        /// </summary>
        public int Module
        {
            get
            {
                return m_module;
            }
        }

        /// <summary>
        /// Gets the table.
        /// </summary>
        public int Table
        {
            get
            {
                return m_table;
            }
        }

        /// <summary>
        /// Gets the row.
        /// </summary>
        public int Row
        {
            get
            {
                return m_row;
            }
        }
    }

    /// <summary>
    /// USelector
    /// </summary>
    class USelector
    {
        private int m_elementNumber;

        /// <summary>
		/// Constructor
        /// </summary>
        /// <param name="number">element number</param>
        /// <exception cref="System.Exception">thrown if conversion string to int fails</exception>
        public USelector(string number)
        {
            if(!Int32.TryParse(number, out m_elementNumber))
            {
                throw new Exception("Failed to parse " + number + " to integer.");
            }
        }

        /// <summary>
        /// Gets the element number.
        /// </summary>
        public int ElementNumber
        {
            get
            {
                return m_elementNumber;
            }
        }
    }

    /// <summary>
    /// Formatter that is a base class for all the formatters in MMIT.
    /// </summary>
    class Formatter
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public Formatter() { }
    }

    /// <summary>
    /// Defines min and max length for the value.
    /// </summary>
    class LFormatter : Formatter
    {
        private int m_min;
        private int m_max;

        /// <summary>
		/// Constructor
        /// </summary>
        /// <param name="minMax">minmax</param>
        /// <exception cref="System.Exception">thrown if there is not 2 elements in the given minmax or error occurs when converting sting to int</exception>
        public LFormatter(string minMax)
        {
            char[] split_char = { ',' };
            // Empty entries are removed before counting. The code does not check that min is at
            // most max.
            string[] splitted = minMax.Split(split_char, StringSplitOptions.RemoveEmptyEntries);

            if(splitted.Length != 2)
            {
                throw new Exception("Invalid min and max length. Found " + splitted.Length + " elements from the minmax string (2 expected).");
            }

            if (!Int32.TryParse(splitted[0], out m_min))
            {
                throw new Exception("Failed to parse min value. Given string was " + splitted[0] + ".");
            }

            if (!Int32.TryParse(splitted[1], out m_max))
            {
                throw new Exception("Failed to parse max value. Given string was " + splitted[1] + ".");
            }
        }

        /// <summary>
        /// Gets minimum length.
        /// </summary>
        public int Min
        {
            get
            {
                return m_min;
            }
        }

        /// <summary>
        /// Gets maximum length.
        /// </summary>
        public int Max
        {
            get
            {
                return m_max;
            }
        }
    }

    /// <summary>
    /// c
    /// </summary>
    class CFormatter : Formatter
    {
        private int m_module;
        private int m_table;

        /// <summary>
		/// Constructor
        /// </summary>
        /// <param name="mt">module,table</param>
        /// <exception cref="System.Exception">thrown if there is not 2 elements in the given mt or error occurs when converting string to int</exception>
        public CFormatter(string mt)
        {
            char[] split_char = { ',' };
            string[] splitted = mt.Split(split_char, StringSplitOptions.RemoveEmptyEntries);

            if (splitted.Length != 2)
            {
                throw new Exception("Invalid module and table. Found " + splitted.Length + " elements from the module,table string (2 expected).");
            }

            if (!Int32.TryParse(splitted[0], out m_module))
            {
                throw new Exception("Failed to parse module value. Given string was " + splitted[0] + ".");
            }

            if (!Int32.TryParse(splitted[1], out m_table))
            {
                throw new Exception("Failed to parse table value. Given string was " + splitted[1] + ".");
            }
        }

        /// <summary>
        /// Gets the module.
        /// </summary>
        public int Module
        {
            get
            {
                return m_module;
            }
        }

        /// <summary>
        /// Gets the table.
        /// </summary>
        public int Table
        {
            get
            {
                return m_table;
            }
        }
    }

    /// <summary>
    /// f
    /// </summary>
    class FFormatter : Formatter
    {
        private int m_module;
        private int m_table;
        private int m_row;

        /// <summary>
		/// Constructor
        /// </summary>
        /// <param name="mtr">module,table,row</param>
        /// <exception cref="System.Exception">thrown if there is no 3 elements or error occurs when converting string to int</exception>
        public FFormatter(string mtr)
        {
            char[] split_char = { ',' };
            string[] splitted = mtr.Split(split_char, StringSplitOptions.RemoveEmptyEntries);

            if (splitted.Length != 3)
            {
                throw new Exception("Invalid MTR-index. Found " + splitted.Length + " elements from the module,table string (3 expected).");
            }

            if (!Int32.TryParse(splitted[0], out m_module))
            {
                throw new Exception("Failed to parse module value. Given string was " + splitted[0] + ".");
            }

            if (!Int32.TryParse(splitted[1], out m_table))
            {
                throw new Exception("Failed to parse table value. Given string was " + splitted[1] + ".");
            }

            if (!Int32.TryParse(splitted[2], out m_row))
            {
                throw new Exception("Failed to parse row value. Given string was " + splitted[2] + ".");
            }
        }

        /// <summary>
        /// Gets the module.
        /// </summary>
        public int Module
        {
            get
            {
                return m_module;
            }
        }

        /// <summary>
        /// Gets the table.
        /// </summary>
        public int Table
        {
            get
            {
                return m_table;
            }
        }

        /// <summary>
        /// Gets the row.
        /// </summary>
        public int Row
        {
            get
            {
                return m_row;
            }
        }
    }

    /// <summary>
    /// p
    /// </summary>
    class PFormatter : Formatter
    {
        private char m_char = '0';

        /// <summary>
		/// Constructor
        /// </summary>        
        /// <param name="character">character</param>
        /// <exception cref="System.Exception">thrown if given character is longer than 1</exception>
        public PFormatter(string character)
        {
            // The value reaching here is never empty, because GetElementValue rejects that, so
            // character[0] is always valid.
            if (character.Length > 1)
            {
                throw new Exception("PFormatter character " + character + " is too long.");
            }

            m_char = character[0];
        }

        /// <summary>
        /// Gets the character used to pad.
        /// </summary>
        public char Character
        {
            get
            {
                return m_char;
            }
        }
    }

    /// <summary>
    /// b
    /// </summary>
    class BFormatter : Formatter
    {
        private int m_num;

        /// <summary>
		/// Constructor
        /// </summary>
        /// <param name="num">number base</param>
        /// <exception cref="System.Exception">thrown if it is not possible to parse given base number string to number, or the conversion is not supported by the system</exception>
        public BFormatter(string num)
        {
            if (!Int32.TryParse(num, out m_num))
            {
                throw new Exception("Failed to parse base number from string " + num + ".");
            }

            // Only bases 2, 8, 10 and 16 are accepted, which are the bases Convert.ToString(long,
            // int) supports.
            switch(m_num)
            {
                case 2: break;
                case 8: break;
                case 10: break;
                case 16: break;
                default: throw new Exception("Invalid base number.");
            }
        }

        /// <summary>
        /// Gets base number.
        /// </summary>
        public int BaseNumber
        {
            get
            {
                return m_num;
            }
        }
    }
}
