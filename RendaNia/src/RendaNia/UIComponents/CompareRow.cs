using System;

namespace RendaNia.UIComponents
{
    /// <summary>
    /// A row compares one setting's old and new value and picks the tooltip text that matches the
    /// result.
    /// </summary>
    [Serializable]
    public class CompareRow
    {
        #region Constructor

        /// <summary>
        /// Creates a new CompareRow instance.
        /// </summary>
        public CompareRow(string name, string oldValue, string newValue)
        {
            this.Name = name;
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        /// <summary>
        /// Creates a new CompareRow instance.
        /// </summary>
        public CompareRow(string name, string oldValue, string newValue, string differenceTooltipText, string noDifferenceTooltipText, string missingTooltipText)
            : this(name, oldValue, newValue)
        {
            // These may stay null, and StateText then returns null for that state.
            this.DifferenceTooltipText = differenceTooltipText;
            this.NoDifferenceTooltipText = noDifferenceTooltipText;
            this.MissingTooltipText = missingTooltipText;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the name text.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Gets or sets the old value text.
        /// </summary>
        public string OldValue { get; private set; }
        /// <summary>
        /// Gets or sets the new value text.
        /// </summary>
        public string NewValue { get; private set; }
        /// <summary>
        /// Gets if there are differences.
        /// </summary>
        public bool Differences
        {
            // Ordinal string comparison, so a null and an empty value count as different.
            get { return ((this.OldValue != this.NewValue) ? true : false); }
        }
        /// <summary>
        /// Gets if the other value is missing.
        /// </summary>
        public bool OtherMissing
        {
            get
            {
                // Null and empty count alike as a missing value.
                if (string.IsNullOrEmpty(this.OldValue))
                    return true;
                if (string.IsNullOrEmpty(this.NewValue))
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Gets or sets a tooltip text for the result when differences do exist.
        /// </summary>
        public string DifferenceTooltipText { get; set; }
        /// <summary>
        /// Gets or sets a tooltip text for the result when no differences exist.
        /// </summary>
        public string NoDifferenceTooltipText { get; set; }
        /// <summary>
        /// Gets or sets a tooltip text when the other value is missing.
        /// </summary>
        public string MissingTooltipText { get; set; }
        /// <summary>
        /// Gets the state text for the result.
        /// </summary>
        public string StateText
        {
            get
            {
                // Differences is checked first, so a row with one value missing and the other set
                // reports the difference text; the missing text is only reached when both values
                // are equal.
                if (this.Differences)
                    return this.DifferenceTooltipText;
                // Reached only when both values are equal, so this is true when both are null,
                // both are empty, or one is null and the other empty.
                if (this.OtherMissing)
                    return this.MissingTooltipText;
                return this.NoDifferenceTooltipText;
            }
        }

        #endregion
    }
}
