using ParameterCell = DCT.ItemListObject;
using GalbeVan;

namespace App.Drives
{
    /// <summary>
    /// An empty instance of ParameterCell.
    /// 
    /// This class is used for non drive gui cells like drive name changes the behavior of the program.
    /// </summary>
    public class EmptyParameterCell : ParameterCell
    {
        /// <summary>
        /// With both parents null, no subscription happens and every null-guarded property returns
        /// its empty fallback.
        /// </summary>
        public EmptyParameterCell()
            : base(null,null)
        {

        }
    }
}
