/*
 * Builds the editing UI for one block from an item group and keeps that block's item in sync with
 * its editor. UpdateBlock filters the group's children by item type, and only when both filtered
 * counts match pool constants does it pick the block's item, label the block and call
 * LoadCommonControls. LoadCommonControls creates a SignalSelector for that item, hooks its events
 * and inserts its grid into the template's container. Property changes from the selector are
 * turned into a value written back to the item, which raises ItemChanged, and dirty flags are
 * forwarded through OnDirty.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using GalbeVan;

namespace App.Drives
{
    public class BlockControl : BlockControlBase
    {
        public delegate void ItemChangedHandler(Item item);
        public event ItemChangedHandler ItemChanged;  

        #region Private Fields
        Item item;
        SignalSelector ecMainContainer;
        IList<ItemGroupControl> _llpInputLineBlocks;
        string _blockName;
        #endregion

        public BlockControl() : base()
        {
        }

        /// <summary>
        /// Must run only after UpdateBlock has assigned item, because the selector is built for it
        /// and later edits write back to it.
        /// </summary>
        void LoadCommonControls()
        {
            StackPanel stackPanel = (StackPanel)this.Template.FindName("LLPContainer", this);
            ecMainContainer = new SignalSelector(item);

            //** CALLING MESSAGE SLOT AND PROPERTY CHANGED SLOT
            ecMainContainer.PropertiesChanged += new ItemEditorBase.TextChangedHandler(Input_PropertyChanged);
            ecMainContainer.IsDirty += new ItemEditorBase.BoolChangedHandler(ecMainContainer_IsDirty);
            list.Add(ecMainContainer);

            //** SET THE CONTROL TO GROUP BOX
            stackPanel.Children.Insert(ConstantPool.ReadInt32(16384), ecMainContainer.Grid);
        }

        public void UpdateBlock(int noOfPoints, ItemGroup elementSet)
        {
            List<Element> phase1AlarmBlocks = elementSet.Children;
            IList<Element> alarmBlocks1 = phase1AlarmBlocks.FindAll(delegate(Element element)
                    {
                        return ((element is Item) && ((Item)element).Type == ConstantPool.ReadInt32(16404));
                    }
                );
            // The second filter is only checked when the first count matches; if either count
            // differs, the control is left unchanged.
            if (alarmBlocks1.Count == ConstantPool.ReadInt32(16388))
            {
                List<Element> phase2AlarmBlocks = elementSet.Children;
                IList<Element> alarmBlocks2 = phase2AlarmBlocks.FindAll(delegate(Element element)
                    {
                        return ((element is Item) && ((Item)element).Type == ConstantPool.ReadInt32(16412));
                    }
                );
                if (alarmBlocks2.Count == ConstantPool.ReadInt32(16392))
                {
                    this.item = (Item)alarmBlocks1[ConstantPool.ReadInt32(16396)];
                    // The label is a localized prefix, then ": ", then the point count; noOfPoints
                    // 4 gives "<prefix>: 4".
                    this.BlockName = AppHost.Localizer.GetText(StringPool.ReadString(38733)) + ": " + noOfPoints.ToString();
                    ((Label)this.Template.FindName("txtBlockName", this)).Content = this.BlockName;

                    LoadCommonControls();
                }
            }
        }

        private void Input_PropertyChanged(object sender, string propertyName)
        {
            // value starts at a pool constant and is passed by ref so LoadMenuValue can replace
            // it; the item stores its string form.
            int value = ConstantPool.ReadInt32(16400);
            ComboSource targetAlarmBlock = null;

            // The item is updated and ItemChanged raised only when IsItem1920 returns true and
            // supplies a combo source.
            if (item.IsItem1920(ref targetAlarmBlock))
            {
                targetAlarmBlock.LoadMenuValue(propertyName, ref value);
                item.ItemValue = Convert.ToString(value);

                // The null check skips raising the event when nothing has subscribed.
                if (ItemChanged != null)
                    ItemChanged(this.item);
            }
        }

        private void ecMainContainer_IsDirty(object sender, bool isDirty)
        {
            this.OnDirty(sender, isDirty);
        }

        public IList<ItemGroupControl> LLPInputLineBlocks
        {
            set { _llpInputLineBlocks = value; }
            get { return _llpInputLineBlocks; }
        }

        public string BlockName
        {
            get { return _blockName; }
            set { _blockName = value; }
        }
    }
}
