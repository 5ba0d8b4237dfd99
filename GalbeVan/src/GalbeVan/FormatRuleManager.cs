/*
 * Splits a printf-like format string into a literal start string and an ordered list of FormatRule
 * objects, one for each '%' that begins a field. Each rule is built from the text between its '%'
 * and the next field's '%', with the leading '%' dropped and '%%' reduced to '%'. Rules are then
 * looked up by their ElementSelectorValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace GalbeVan
{
	public class FormatRuleManager
	{
		private List<FormatRule> m_rules;
		private SpecialDataTypeFormatManager m_SDTFManager;
		private string m_formatString = string.Empty;
		private string m_startString = string.Empty;

		public FormatRuleManager(SpecialDataTypeFormatManager manager, string formatString)
		{
			List<string> rawValues = new List<string>();
			m_SDTFManager = manager;
			m_formatString = string.Copy(formatString);
			m_rules = new List<FormatRule>();
			int starter = 0;

			// First raw values are separated by format char
			for (int j = 0; j < formatString.Length; j++)
			{
				// A '%' splits only when at least two characters follow it, so a '%' among the
				// last two characters stays literal, and '%%' is skipped as an escaped percent.
				// For example, "ID:%d1%x2" splits at indexes 3 and 6 into "ID:", "%d1" and "%x2".
				if (formatString[j].Equals('%')) // go through format string character by character if character is % ..
				{
					if (formatString.Length > j + 2) // .. and that % not last char available
					{
						if (formatString[j + 1].Equals('%')) // jump over '%%'
						{
							j++;
							continue;
						}
						else // . non-optional formatting value start
						{
							rawValues.Add(formatString.Substring(starter, j - starter));
							starter = j;
							continue;
						}
					}
				}
			}

			// Always added, so rawValues is never empty and its first entry becomes the start
			// string. That start string is empty when the format begins with a field.
			rawValues.Add(formatString.Substring(starter, formatString.Length - starter)); // the last value

			if (rawValues.Count > 0)
			{
				// first is start string = no rule string needed
				m_startString = rawValues[0];
				rawValues.RemoveAt(0);
				m_startString = m_startString.Replace("%%", "%");
			}

			// Create FormatRules from raw values
			for (int i = 0; i < rawValues.Count; i++)
			{
				// Drops the leading '%', so the example above yields rules built from "d1" and
				// "x2".
				rawValues[i] = rawValues[i].Remove(0, 1);
				rawValues[i] = rawValues[i].Replace("%%", "%");
				m_rules.Add(new FormatRule(m_SDTFManager, rawValues[i]));
			}
		}
		/// <summary>
		/// Gets FormatRule with selector value
		/// </summary>
		/// <param name="elementSelectorValue"></param>
		/// <returns></returns>
		public FormatRule GetRule(int elementSelectorValue)
		{
			// The not-found exception is caught here and rethrown with the prefix, so callers see
			// the same wrapped form for every failure.
			try
			{
				foreach(FormatRule rule in m_rules)
				{
					if(rule.ElementSelectorValue == elementSelectorValue)
					{
						return rule;
					}
				}

				throw new Exception("FormatRule for element selector value " + elementSelectorValue.ToString() + " not found.");
			}
			catch(Exception e)
			{
				throw new Exception("Failed to get format rule. " + e.Message);
			}
		}

		public List<int> GetMElementSelectorValues()
		{
			try
			{
				List<int> values = new List<int>();

				foreach(FormatRule rule in m_rules)
				{
					if(rule.IsMtype)
					{
						values.Add(rule.ElementSelectorValue);
					}
				}

				return values;
			}
			catch (Exception e)
			{
				throw new Exception("Failed to get element selector values. " + e.Message);
			}
		}

		public List<int> GetElementSelectorValues()
		{
			try
			{
				List<int> values = new List<int>();

				foreach (FormatRule rule in m_rules)
				{
					values.Add(rule.ElementSelectorValue);
				}

				return values;
			}
			catch (Exception e)
			{
				throw new Exception("Failed to get element selector values. " + e.Message);
			}
		}

		public string FormatString
		{
			get
			{
				return m_formatString;
			}
		}

		public string StartCharacters
		{
			get
			{
				return m_startString;
			}
		}

		public List<FormatRule> Rules
		{
			get
			{
				return m_rules;
			}
		}
	}
}
