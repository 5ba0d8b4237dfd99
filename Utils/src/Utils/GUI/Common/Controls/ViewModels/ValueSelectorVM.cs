using Utils.GUI.Common.MVVM;

namespace Utils.GUI.Common.Controls.ViewModels
{
    /// <summary>
    /// One choice of a selector: the value and the name shown for it.
    /// </summary>
    public class ValueSelectorVM<T> : ModelBase
    {
        private T value;
        private string name;

        public ValueSelectorVM(T value, string name)
        {
            this.value = value;
            this.name = name;
        }

        public T Value
        {
            get { return value; }
            set
            {
                this.value = value;
                NotifyPropertyChanged(() => Value);
            }
        }

        public virtual string Name
        {
            get { return name; }
            set
            {
                name = value;
                NotifyPropertyChanged(() => Name);
            }
        }

        public override string ToString()
        {
            return name;
        }
    }
}
