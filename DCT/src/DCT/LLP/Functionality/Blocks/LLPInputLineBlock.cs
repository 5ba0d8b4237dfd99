/*
 * A diagram shape for one numbered input line. Init keeps the item group and shows its group name.
 * The line links an LLPInputBlock with an optional LLPCurrentValueBlock. Assigning the current
 * value block locks the input block, and clearing it to null unlocks it. Init depends on the
 * applied template, because it looks up a named text block in it.
 */
using System.Windows.Controls;
using RendaNia.Diagramming;
using GalbeVan;

namespace DCT.LLP.Functionality.Blocks
{
    public class LLPInputLineBlock : RendaNia.Diagramming.BasicShape
    {        
        public LLPInputLineBlock() : base()
        {
            // Empty constructor
        }

        private ItemGroup m_itemGroup;
        private LLPCurrentValueBlock m_LLPCurrentValueBlock;
        
        public void Init(GalbeVan.ItemGroup inputGroup)
        {
            m_itemGroup = inputGroup;

            // If the template is not applied yet, FindName finds nothing and setting Text throws.
            TextBlock inputLineTextBlock = (TextBlock)Template.FindName("InputLineNumberTextBlock", this);
            inputLineTextBlock.Text = inputGroup.GroupName;
        }
        
        public ItemGroup ItemGroup
        {
            get
            {
                return m_itemGroup;
            }
        }

        public LLPInputBlock LLPInputBlock
        {
            get;
            set;
        }

        public LLPCurrentValueBlock LLPCurrentValueBlock
        {
            get
            {
                return m_LLPCurrentValueBlock;
            }
            // LLPInputBlock must already be set, since both branches dereference it. Its Locked
            // setter also uses the input block's ValueBlock and InputBlockConnectionLine.
            set
            {
                m_LLPCurrentValueBlock = value;

                if (m_LLPCurrentValueBlock == null)
                {
                    LLPInputBlock.Locked = false;
                }
                else
                {
                    LLPInputBlock.Locked = true;
                }
            }
        }

    }
}
