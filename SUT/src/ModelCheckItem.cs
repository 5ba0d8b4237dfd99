namespace App
{
    /// <summary>
    /// A check item of the options tree that is backed by an item model.
    /// </summary>
    internal sealed class ModelCheckItem : TreeNodeBase
    {
        private readonly TreeNodeBase parent;
        private readonly ItemModel model;
        private bool isDisabled;
        private bool isRadioButton;
        private string radioButtonGroup;
        private bool isHidden;
        private ModelCheckItem linked;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelCheckItem"/> class.
        /// </summary>
        internal ModelCheckItem(TreeNodeBase parent, ItemModel model, ModelCheckItem linked = null)
        {
            // The parent must be set before any checked state is pushed, because CheckParent walks
            // up through it.
            this.parent = parent;
            this.model = model;
            this.Linked = linked;
            this.Text = this.model.Name;
            this.IsRadioButton = this.model.Type == ItemType.RadioButton;
            if (this.IsRadioButton)
            {
                this.RadioButtonGroup = this.model.Group;
                // Radio buttons start from their default, while check boxes start from the Checked
                // flag.
                this.model.IsChecked = this.model.IsDefault;
            }
            else
            {
                this.model.IsChecked = (this.model.Flags & ItemFlags.Checked) != 0;
            }

            // Pushes the initial state to the linked item and children without calling
            // CheckParent, so building the tree never checks an ancestor.
            if (this.Linked != null && this.Linked.IsChecked != this.IsChecked)
            {
                this.Linked.model.IsChecked = this.IsChecked;
                this.Linked.SetChecked(this.IsChecked);
                this.Linked.RaisePropertyChanged(() => this.Linked.IsChecked);
            }

            this.SetChecked(this.IsChecked);
            // Disabled and Hidden are read after the checked state is set, so they do not stop the
            // initial cascade.
            this.IsDisabled = (this.model.Flags & ItemFlags.Disabled) == ItemFlags.Disabled;
            this.IsHidden = (this.model.Flags & ItemFlags.Hidden) == ItemFlags.Hidden;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the item is checked.
        /// </summary>
        public override bool IsChecked
        {
            get
            {
                return this.model.IsChecked;
            }

            // The order matters: the model changes first, so the linked item's own SyncLinked sees
            // a matching value back here and stops instead of looping.
            set
            {
                this.model.IsChecked = value;
                this.SyncLinked(value);
                this.SetChecked(value);
                // Only checking walks up; unchecking a child leaves the parent checked.
                this.CheckParent(value);
                this.RaisePropertyChanged(() => this.IsChecked);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the item is shown as a radio button.
        /// </summary>
        public override bool IsRadioButton
        {
            get
            {
                return this.isRadioButton;
            }

            set
            {
                this.isRadioButton = value;
                this.RaisePropertyChanged(() => this.IsRadioButton);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the item is hidden.
        /// </summary>
        public override bool IsHidden
        {
            get
            {
                return this.isHidden;
            }

            set
            {
                this.isHidden = value;
                this.RaisePropertyChanged(() => this.IsHidden);
            }
        }

        /// <summary>
        /// Gets or sets the group of the radio button.
        /// </summary>
        public string RadioButtonGroup
        {
            get
            {
                return this.radioButtonGroup;
            }

            set
            {
                this.radioButtonGroup = value;
                this.RaisePropertyChanged(() => this.RadioButtonGroup);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the item is disabled.
        /// </summary>
        public override bool IsDisabled
        {
            get
            {
                return this.isDisabled;
            }

            set
            {
                this.isDisabled = value;
                this.RaisePropertyChanged(() => this.IsDisabled);
            }
        }

        /// <summary>
        /// Gets the parent node.
        /// </summary>
        internal TreeNodeBase Parent
        {
            get
            {
                return this.parent;
            }
        }

        /// <summary>
        /// Gets or sets the item that follows the checked state of this item.
        /// </summary>
        public ModelCheckItem Linked
        {
            get
            {
                return this.linked;
            }

            set
            {
                this.linked = value;
            }
        }

        /// <summary>
        /// Gets the model of the item.
        /// </summary>
        public override ItemModel Model
        {
            get
            {
                return this.model;
            }
        }

        /// <summary>
        /// The inequality test is what ends the two-way link: A sets B, B finds A already equal and
        /// returns.
        /// </summary>
        private void SyncLinked(bool value)
        {
            if (this.Linked != null)
            {
                if (this.Linked.IsChecked != value)
                {
                    this.Linked.IsChecked = value;
                }
            }
        }

        /// <summary>
        /// Passes the checked state on to the children, or to the model when there are none.
        /// </summary>
        protected override void SetChecked(bool value)
        {
            // When checking, only children flagged Checked or marked default turn on; others keep
            // their state. Unchecking clears every child.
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
                        else if ((child.Model.Flags & ItemFlags.Checked) != 0)
                        {
                            child.IsChecked = true;
                        }
                    }
                    else
                    {
                        child.IsChecked = false;
                    }
                }
            }
            else
            {
                // A leaf with no children hands the value to its model instead.
                this.model.SetChecked(value);
            }
        }

        private void CheckParent(bool value)
        {
            if (value)
            {
                if (this.Parent != null)
                {
                    if (!this.Parent.IsChecked)
                    {
                        // A radio-button parent is never checked from below, so picking a child
                        // does not change its group's selection.
                        if (!this.Parent.IsRadioButton)
                        {
                            // Initialize checks the parent without cascading down, so its other
                            // children keep their current state.
                            this.Parent.Initialize();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks the item without changing its children.
        /// </summary>
        protected internal override void Initialize()
        {
            // The model is set directly rather than through IsChecked, which would re-check the
            // children by their flags.
            this.model.IsChecked = true;
            this.RaisePropertyChanged(() => this.IsChecked);
            this.SyncLinked(true);
            // Continues up the chain until it meets a checked or radio-button ancestor, or the
            // root.
            this.CheckParent(true);
        }
    }
}
