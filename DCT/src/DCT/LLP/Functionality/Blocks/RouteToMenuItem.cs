using System.Windows.Controls;

namespace DCT.LLP.Functionality.Blocks
{
    /// <summary>
    /// This class is used as a MenuItem for allowing LLPInputLine to move an item to another IL group
    /// </summary>
    class RouteToMenuItem : MenuItem
    {
        LLPInputLineBlock m_block;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="block">RouteToBlock is linked to</param>
        public RouteToMenuItem(LLPInputLineBlock block)
        {
            m_block = block;
            // The menu text is the name of the target block's group.
            base.Header = block.ItemGroup.GroupName;
        }

        /// <summary>
        /// Returns the RouteToBlock
        /// </summary>
        public LLPInputLineBlock InputLineBlock
        {
            get 
            { 
                return m_block; 
            }
        }
    }
}
