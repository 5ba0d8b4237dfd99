/*
 * Wraps an ItemNode as an ItemModel, passing reads and writes straight through to the node. The
 * radio-button flag is fixed at construction. ApplyChecked hands selection to RuleApplier.Select
 * together with that flag, and Permissions folds three node checks into one AccessFlags value. The
 * adapter keeps no state of its own apart from the node reference and the flag.
 */
namespace App
{
    class ItemModelAdapter : ItemModel
    {
        private readonly ItemNode _model;
        private readonly bool _isRadioButton;
        /// <summary>
        /// The flag is passed unchanged to every ApplyChecked call.
        /// </summary>
        internal ItemModelAdapter(ItemNode model, bool isRadiobutton)
        {
            _model = model;
            _isRadioButton = isRadiobutton;
        }
        public ItemNode Node
        {
            get { return _model; }
        }
        public string Name
        {
            get { return _model.Criteria.Name; }
        }
        public string DisplayText
        {
            get { return _model.ModelCheckType.ToString(); }
        }
        public bool IsVisible
        {
            get { return _model.IsDisabled; }
        }
        public void ApplyChecked(bool value)
        {
            RuleApplier.Select(_model, value, _isRadioButton);
        }
        public bool IsSelected
        {
            get { return _model.IsHidden; }
            set { _model.IsHidden = value; }
        }
        public IconKind Icon
        {
            // The icon is Hidden whenever SelectsMe is false.
            get { return !_model.SelectsMe ? IconKind.Hidden : IconKind.Visible; }
        }
        public AccessFlags Permissions
        {
            get
            {
                // Each missing or extra condition adds one bit. A node with no result but several
                // results gives ResultMissing | MultipleResults. A node with one result and its
                // criteria gives None.
                AccessFlags flags = AccessFlags.None;

                if (!_model.HasResult)
                    flags |= AccessFlags.ResultMissing;
                if (!_model.HasCriteria)
                    flags |= AccessFlags.CriteriaMissing;
                if (_model.HasMultipleResults)
                    flags |= AccessFlags.MultipleResults;

                return flags;
            }
        }
    }
}
