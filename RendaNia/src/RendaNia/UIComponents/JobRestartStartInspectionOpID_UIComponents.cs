 using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace RendaNia.UIComponents
{
    /// <summary>
    /// Failure Rows (UI Data)
    /// </summary>
    [Serializable]
    public class FailureRows : ObservableCollection<FailureRow> 
    {
        /// <summary>
        /// Create a list of failure rows
        /// </summary>
        public FailureRows()
        {
        }
    }

    /// <summary>
    /// Failure Row (UI Data)
    /// </summary>
    [Serializable]
    public class FailureRow
    {
        /// <summary>
        /// Create a data row for the list view
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="result"></param>
        /// <param name="failed"></param>
        public FailureRow(string id, string name, string result, bool failed)
        {
            // A non-numeric, empty or null id leaves ID at 0, so such rows all share ID 0 and sort
            // together; the parse result is not checked.
            int tmpInt = 0;
            bool parseResult = int.TryParse(id, out tmpInt);
            this.ID = tmpInt;
            
            this.Name = name;
            this.Result = result;
            this.Failed = failed;
        }
        /// <summary>
        /// Sorting by the ID column uses this int, so "10" sorts after "9" rather than before "2"
        /// as a string sort would.
        /// </summary>
        public int ID
        {
            get;
            private set;
        }


        public string Name
        {
            get;
            private set;
        }

        public string Result
        {
            get;
            private set;
        }
        /// <summary>
        /// Sorting by the result column compares this flag, not the Result text.
        /// </summary>
        public bool Failed 
        {
            get;
            private set;
        }
    }
}
