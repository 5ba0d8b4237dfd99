namespace App
{
    /// <summary>
    /// A check item of the options tree that has no model of its own.
    /// </summary>
    internal class StaticCheckItem : TreeNodeBase
    {
        private bool isChecked;
        private bool isDisabled;
        private bool isHidden;
        private bool isRadioButton;

        /// <summary>
        /// Initializes a new instance of the <see cref="StaticCheckItem"/> class.
        /// </summary>
        internal StaticCheckItem(string text, bool isCheckBox = true, bool isDisabled = false, bool isHidden = false)
        {
            this.Text = text;
            // Static items always start checked, whatever the caller passes.
            this.isChecked = true;
            this.IsRadioButton = !isCheckBox;
            this.IsDisabled = isDisabled;
            this.IsHidden = isHidden;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the item is disabled.
        /// </summary>
        public sealed override bool IsDisabled
        {
            get
            {
                return this.isDisabled;
            }

            set
            {
                this.isDisabled = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the item is hidden.
        /// </summary>
        public sealed override bool IsHidden
        {
            get
            {
                return this.isHidden;
            }

            set
            {
                this.isHidden = value;
            }
        }

        /// <summary>
        /// Passes the checked state on to the children.
        /// </summary>
        protected override void SetChecked(bool value)
        {
            // Children are expected to have models; child.Model is read without a null check.
            if (this.Children != null)
            {
                foreach (TreeNodeBase child in this.Children)
                {
                    if (value)
                    {
                        if (child.IsRadioButton)
                        {
                            if (child.Model.IsDefault)
                            {
                                child.IsChecked = true;
                            }
                        }
                        else
                        {
                            // Unlike model items, a check-box child here keeps its model's current
                            // state instead of resetting to its flag.
                            child.IsChecked = child.Model.IsChecked;
                        }
                    }
                    else
                    {
                        // Unchecking clears every child, whether radio button or check box.
                        child.IsChecked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the model of the item; static items have none.
        /// </summary>
        public override ItemModel Model
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the item is checked.
        /// </summary>
        public override bool IsChecked
        {
            get
            {
                return this.isChecked;
            }

            set
            {
                this.isChecked = value;
                this.RaisePropertyChanged(() => this.IsChecked);
                // Unlike model items, there is no link and no parent walk; the change only moves
                // down.
                this.SetChecked(value);
            }
        }

        /// <summary>
        /// Checks the item without changing its children.
        /// </summary>
        protected internal override void Initialize()
        {
            // Sets the field directly so the children are left as they are; this is the end of an
            // upward walk from a model item.
            this.isChecked = true;
            this.RaisePropertyChanged(() => this.IsChecked);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the item is shown as a radio button.
        /// </summary>
        public sealed override bool IsRadioButton
        {
            get
            {
                return this.isRadioButton;
            }

            set
            {
                this.isRadioButton = value;
            }
        }
    }
}
