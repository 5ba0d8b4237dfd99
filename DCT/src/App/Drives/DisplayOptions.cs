/*
 * Holds two display flags, one for showing values and one for showing parameters; a new instance
 * starts with both on, and either can be changed afterward.
 */
namespace App.Drives
{
    public class DisplayOptions
    {
        public DisplayOptions()
        {
            this.ShowValues = true;
            this.ShowParameters = true;
        }

        private bool showParameters;

        public bool ShowParameters
        {
            get { return showParameters; }
            set { showParameters = value; }
        }

        private bool showValues;

        public bool ShowValues
        {
            get { return showValues; }
            set { showValues = value; }
        }
    }
}
