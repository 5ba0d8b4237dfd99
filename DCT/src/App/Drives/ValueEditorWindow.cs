using System;

namespace App.Drives
{
    /// <summary>
    /// The rest of the special-type editor (ParameterEditor.xaml.cs): the text an emptied box
    /// stands for, and the range check of an edit box's value.
    /// </summary>
    public partial class ValueEditorWindow
    {
        /// <summary>
        /// An emptied edit box is taken as zero.
        /// </summary>
        private const string m_emptyString = "0";

        public partial class ValidatedValue
        {
            /// <summary>
            /// The error of the value: null when it is a number within the limits, or when there
            /// are no limits; otherwise the reason.
            /// </summary>
            public string this[string columnName]
            {
                get
                {
                    if (columnName != m_valuePropertyName || (!m_min.HasValue && !m_max.HasValue))
                        return null;

                    double number;
                    if (!Double.TryParse(m_value, out number))
                        return "Not a number";
                    if (m_min.HasValue && number < m_min.Value)
                        return "Below the minimum " + m_min.Value;
                    if (m_max.HasValue && number > m_max.Value)
                        return "Above the maximum " + m_max.Value;
                    return null;
                }
            }
        }
    }
}
