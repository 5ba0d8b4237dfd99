/*
 * Base node of the settings tree, holding a name and display text fixed at construction, a parent
 * link, a mutable child list, and a change event for bindings.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace App
{
    public abstract class SettingNode : INotifyPropertyChanged
    {
        /// <summary>
        /// Exposed as-is through Children, so callers can add nodes without AddChild and without
        /// setting Parent.
        /// </summary>
        protected List<SettingNode> children;

        private SettingNode parent;

        private string uiText;

        private string name;

        /// <summary>
        /// Name and UIText can only be set here; the node starts with no parent and no children.
        /// </summary>
        public SettingNode(string name, string uiText)
        {
            UIText = uiText;
            Name = name;
            children = new List<SettingNode>();
            parent = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when something has subscribed, since invoking a null
        /// delegate would throw.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            bool flag = PropertyChanged != null;
            if (flag)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string UIText
        {
            get
            {
                return uiText;
            }
            private set
            {
                uiText = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            private set
            {
                name = value;
            }
        }

        /// <summary>
        /// Base nodes, groups included, report an empty value and ignore assignments, so only
        /// overriding types carry a value.
        /// </summary>
        public virtual string Value
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        public SettingNode Parent
        {
            get
            {
                return parent;
            }
            set
            {
                parent = value;
            }
        }

        public List<SettingNode> Children
        {
            get
            {
                return children;
            }
        }
    }
}
