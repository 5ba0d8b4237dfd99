/*
 * Displays the bit item's current value and edits it in a text box. The constructor subscribes to
 * the item's PropertyChanged, so any item change queues UpdateControl, which re-applies the
 * current control to refresh the shown text. Saving hands back the raw text box text, unvalidated;
 * SaveValue handlers do the checking.
 */
using System.ComponentModel;
using RendaNia.UIComponents;
using System.Windows.Threading;
using GalbeVan;

// The Template.rt that connected with this class are persistent, from that reason all changes performed with this class
// need to be aligned with the Template.rt and vice versa.

namespace DCT.LLP.Functionality.SubControls
{
    public class BitSubControl : MultiControlGrid
    {
        private Item m_bitItem;
        
        public BitSubControl(Item bitItem)
        {
            m_bitItem = bitItem;            
            // bitItem must be non-null here, because it is dereferenced before the null checks in
            // the getters below.
            m_bitItem.PropertyChanged += new PropertyChangedEventHandler(m_bitItem_PropertyChanged);            

            UpdateTextBlockText();
        }

        public override void ChangeToEditingControl()
        {
            // Editing always switches to a text box.
            base.ChangeControl(MultiControlGrid.SubControls.TEXT_BOX);
        }

        public override string GetTextForBlockText()
        {
            if (m_bitItem != null)
            {
                return m_bitItem.ItemValue;
            }
            return string.Empty;
        }

        public override string GetTextForBoxText()
        {
            if (m_bitItem != null)
            {
                return m_bitItem.ItemValue;
            }
            return string.Empty;
        }

        public override string GetTextForSave()
        {
            return m_textBox.Text;
        }

        void m_bitItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // CurrentDispatcher belongs to the thread raising PropertyChanged, so the refresh runs
            // later on that thread instead of inline.
            Dispatcher.CurrentDispatcher.BeginInvoke(new UpdateControlDelegate(UpdateControl));
        }

        private delegate void UpdateControlDelegate();

        void UpdateControl()
        {
            // Re-selecting the current control reloads its text from the getters above, so the
            // item's new value is displayed.
            ChangeControl(CurrentControl);
        }
    }
}
