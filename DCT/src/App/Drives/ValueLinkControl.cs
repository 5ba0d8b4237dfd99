/*
 * A WPF block control that binds to two items of a GalbeVan item group: an index item, edited
 * through a SignalSelector, and a value item whose formatted value is mirrored into OutputValue.
 * BindItems is the entry point. It picks the items, builds the selector inside the applied
 * template, and wires the input and output labels so that a click opens a context menu for linking
 * to the blocks in the canvas's current selection. Edits from the selector are written back to the
 * index item and raised through ItemChanged. Detach undoes the subscriptions made during binding.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using DCT;
using System.Linq.Expressions;
using System.Windows.Input;
using System.ComponentModel;

namespace App.Drives
{
    public class ValueLinkControl : BlockControlBase
    {
        public delegate void ItemChangedHandler(GalbeVan.Item item);
        /// <summary>
        /// Backing delegate for ItemChanged. It is null until a handler is added, and it is changed
        /// only through the compare-exchange loops in the event accessors.
        /// </summary>
        private ItemChangedHandler m_outputEvent;

        /// <summary>
        /// Index item: the first Type 1 child found by BindItems. Its value is rewritten whenever
        /// the selector reports a new choice.
        /// </summary>
        private GalbeVan.Item m_idx;
        /// <summary>
        /// Value item: the first Type 200 child found by BindItems. Its PropertyChanged drives
        /// OutputValue until Detach unsubscribes.
        /// </summary>
        private GalbeVan.Item m_val;

        /// <summary>
        /// Selector editing m_idx. It stays null if BindItems did not find the expected children,
        /// which is why Detach checks it.
        /// </summary>
        private SignalSelector m_idxSCP;

        private string m_OutputID;
        /// <summary>
        /// Starts from a pooled string, so OutputValue has text before any item is bound.
        /// </summary>
        private string m_OutputValue = StringPool.ReadString(1223);
        private string m_BlockName;

        /// <summary>
        /// Collects the editors created for the index item. createChildControl is the only place
        /// that adds to it.
        /// </summary>
        private List<IItemEditor> m_idxSCPCollection = new List<IItemEditor>();
        


        #region Public Events

        public event ItemChangedHandler ItemChanged
        {
            // Lock-free subscribe: read the current delegate, build the combined one, and swap it
            // in only if the field still holds what was read. If another thread changed it in
            // between, CompareExchange returns that other value, the comparison fails and the loop
            // retries with the fresh delegate, so no concurrent subscription is lost.
            add
            {
                ItemChangedHandler _local;
                ItemChangedHandler _original;

                do
                {
                    _local = m_outputEvent;
                    _original = (ItemChangedHandler)System.Threading.Interlocked.CompareExchange(
                        ref m_outputEvent,
                        (ItemChangedHandler)System.Delegate.Combine(_local, value),
                        _local);
                } while (_local != _original);
            }


            
            // Same retry loop as add, using Delegate.Remove, so a concurrent add or remove cannot
            // overwrite this change.
            remove
            {
                ItemChangedHandler _local;
                ItemChangedHandler _original;

                do
                {
                    _local = m_outputEvent;
                    _original = (ItemChangedHandler)System.Threading.Interlocked.CompareExchange(
                        ref m_outputEvent,
                        (ItemChangedHandler)System.Delegate.Remove(_local, value),
                        _local);
                } while (_local != _original);
            }
        }
        #endregion Public Event

        #region Constructors

        /// <summary>
        /// The expression string is passed straight to the base control; this class keeps no copy
        /// of it.
        /// </summary>
        public ValueLinkControl(string strNorravoExpression)
            : base(strNorravoExpression)
        {
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Both fields are set only when BindItems found the expected items, hence the null checks.
        /// Unsubscribing from m_val stops later value changes from reaching this control's
        /// OutputValue.
        /// </summary>
        public override void Detach()
        {
            if (null != m_idxSCP)
            {
                m_idxSCP.Detach();
            }
            

            if (null != m_val)
            {
                m_val.PropertyChanged -= m_valueItem_PropertyChanged;
            }
        }
        
        /// <summary>
        /// Requires the control template to be applied already, since the StackPanel named
        /// stackContent is looked up in it. Insert(1) places the selector's grid after the panel's
        /// first child, so that child keeps its leading position.
        /// </summary>
        private void createChildControl()
        {
            StackPanel panel = (StackPanel)this.Template.FindName("stackContent", this);

            m_idxSCP = new SignalSelector(m_idx);
            m_idxSCP.ValueUpdated += new IItemEditor.UpdateHandler(idxSCPValueUpdated);
            m_idxSCP.KeyboardFocusChangedEvent += new IItemEditor.BoolChangedHandler(idxSCPUpdate);
            m_idxSCPCollection.Add(m_idxSCP);
            panel.Children.Insert(1,m_idxSCP.Grid);
            
            
        }

        /// <summary>
        /// Binding happens only when the group has exactly two Type 1 items and exactly two Type
        /// 200 items; in that case the first of each is used. With any other counts the fields keep
        /// their previous values, no selector is built, and the returned m_val may be null. Label
        /// wiring and texts below run either way.
        /// </summary>
        public GalbeVan.Item BindItems(int inputsCount, GalbeVan.ItemGroup itemgroup)
        {
            var itemList = itemgroup.Children.FindAll(delegate(GalbeVan.Element e) 
            {
                if (e is GalbeVan.Item)
                    return ((GalbeVan.Item)e).Type == 1;
                return false;
            });


            // For example, three Type 1 children fail this test, and the Type 200 search is never
            // run.
            if (itemList.Count == 2) 
            {
                var parameter = itemgroup.Children.FindAll(delegate(GalbeVan.Element e)
                {
                    if (e is GalbeVan.Item)
                        return ((GalbeVan.Item)e).Type == 200;
                    return false;
                });

                if (parameter.Count == 2)
                {
                    m_idx = (GalbeVan.Item)itemList[0];
                    m_val = (GalbeVan.Item)parameter[0];
                    
                    // OutputID is the value item's ID as text. Setting it through the property,
                    // not the field, passes it to the base class's Update.
                    OutputID = m_val.ItemID.ToString();
                    
                    // Subscribes before reading the formatted value, so a change that arrives
                    // right after the read still reaches OutputValue.
                    m_val.PropertyChanged += new PropertyChangedEventHandler(m_valueItem_PropertyChanged);
                    OutputValue = m_val.ItemFormattedValue;

                    createChildControl();

                }
            }

        //IN1
            TextBlock clippedTextIN1 = (TextBlock)this.Template.FindName("TB_IN1_label", this);
            // Each template part is optional; a missing name just skips its handlers and text. The
            // text and its enclosing grid share one handler, so a click on either opens the same
            // menu.
            if (clippedTextIN1 != null)
            {
                clippedTextIN1.MouseRightButtonDown += new MouseButtonEventHandler(IN1_MouseButtonDown);
                clippedTextIN1.MouseLeftButtonDown += new MouseButtonEventHandler(IN1_MouseButtonDown);

                // Input labels combine a catalog string with a letter constant. The output label
                // and the block name below use the catalog string alone.
                clippedTextIN1.Text = AppSettings.MessageCatalog.getString("label") + " " + FIRST_1_LETTER_BIG;
            }


            Grid gridIN1 = (Grid)this.Template.FindName("Grid_IN1_label", this);

            if (gridIN1 != null)
            {
                gridIN1.MouseRightButtonDown += new MouseButtonEventHandler(IN1_MouseButtonDown);
                gridIN1.MouseLeftButtonDown += new MouseButtonEventHandler(IN1_MouseButtonDown);
            }    


        //IN2
            TextBlock clippedTextIN2 = (TextBlock)this.Template.FindName("TB_IN2_label", this);

            if (clippedTextIN2 != null)
            {
                clippedTextIN2.MouseRightButtonDown += new MouseButtonEventHandler(IN2_MouseButtonDown);
                clippedTextIN2.MouseLeftButtonDown += new MouseButtonEventHandler(IN2_MouseButtonDown);

                clippedTextIN2.Text = AppSettings.MessageCatalog.getString("label") + " " + SECOND_LETTER_BIG;
            }

            Grid gridIN2 = (Grid)this.Template.FindName("Grid_IN2_label", this);

            if (gridIN2 != null)
            {
                gridIN2.MouseRightButtonDown += new MouseButtonEventHandler(IN2_MouseButtonDown);
                gridIN2.MouseLeftButtonDown += new MouseButtonEventHandler(IN2_MouseButtonDown);
            }   


        //IN3
            TextBlock clippedTextIN3 = (TextBlock)this.Template.FindName("TB_label", this);

            // The third input's parts are named TB_label and Grid_label, without an IN3 infix.
            if (clippedTextIN3 != null)
            {
                clippedTextIN3.MouseRightButtonDown += new MouseButtonEventHandler(IN3_MouseButtonDown);
                clippedTextIN3.MouseLeftButtonDown += new MouseButtonEventHandler(IN3_MouseButtonDown);

                clippedTextIN3.Text = AppSettings.MessageCatalog.getString("label") + " " + THIRD_LETTER_BIG;
            }

            Grid gridIN3 = (Grid)this.Template.FindName("Grid_label", this);
            
            if (gridIN3 != null)
            {
                gridIN3.MouseRightButtonDown += new MouseButtonEventHandler(IN3_MouseButtonDown);
                gridIN3.MouseLeftButtonDown += new MouseButtonEventHandler(IN3_MouseButtonDown);
            }   

        //OUT
            TextBlock clippedTextOUT = (TextBlock)this.Template.FindName("TB_OUT_label", this);

            if (clippedTextOUT != null)
            {
                clippedTextOUT.MouseRightButtonDown += new MouseButtonEventHandler(OUT_MouseButtonDown);
                clippedTextOUT.MouseLeftButtonDown += new MouseButtonEventHandler(OUT_MouseButtonDown);
                clippedTextOUT.Text = AppSettings.MessageCatalog.getString("label");
            }


            Grid gridOUT = (Grid)this.Template.FindName("Grid_OUT_label", this);
            
            if (gridOUT != null)
            {
                gridOUT.MouseRightButtonDown += new MouseButtonEventHandler(OUT_MouseButtonDown);
                gridOUT.MouseLeftButtonDown += new MouseButtonEventHandler(OUT_MouseButtonDown);
            }    


            TextBlock name = (TextBlock)this.Template.FindName("textBlockId", this);
            if (name != null)
            {
                name.Text = AppSettings.MessageCatalog.getString("label");
            }
            // Returns the bound value item, or null if binding did not happen on this or an
            // earlier call.
            return m_val;
        }

        

        #endregion Public Methods

        #region Private Methods

        private void IN1_MouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            checkMenu(1, sender);
            // Marked handled even when checkMenu returns early because the canvas is locked, so
            // the click does not go on to other handlers.
            e.Handled = true;
        }
        
        private void IN2_MouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            checkMenu(2, sender);
            e.Handled = true;
        }
        
        private void IN3_MouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            checkMenu(3, sender);
            e.Handled = true;
        }

        /// <summary>
        /// indexInputBlock is 1-based: IN1 reads Group.InputBlocks[0] and IN3 reads [2]. The
        /// sender's context menu is reused and cleared, or created, then rebuilt on every click, so
        /// the entries always reflect the current selection.
        /// </summary>
        private void checkMenu(int indexInputBlock, object sender)
        {
            if (Group.CanvasManager.IsLocked)
            {
                return;
            }

            InputBlock ib = Group.InputBlocks[indexInputBlock - 1];
            System.Windows.FrameworkElement fe = sender as System.Windows.FrameworkElement; 		
            
            if (null != fe.ContextMenu)
            { 
                fe.ContextMenu.Items.Clear();
            }
            else
            {
                fe.ContextMenu = new System.Windows.Controls.ContextMenu();
            }

            System.Windows.Controls.MenuItem mainMenuConnect = new System.Windows.Controls.MenuItem();
            mainMenuConnect.Header = AppSettings.MessageCatalog.getString("ctxMenuConnectTo");

            System.Windows.Controls.MenuItem mainMenuRemove = new System.Windows.Controls.MenuItem();
            mainMenuRemove.Header = AppSettings.MessageCatalog.getString("ctxMenuRemoveConnection");

            // Each selected block that this input is not yet linked to gets its own Connect entry.
            // A block that is already linked makes the Remove entry available instead; its Tag is
            // overwritten on each such block, so the last linked block in the selection is the one
            // kept.
            foreach (GroupBlock selectionInfo in Group.CanvasManager.CurrentSelection)
            {
                if (!ib.IsConnectedTo(selectionInfo.FunctionBlock))
                {
                    System.Windows.Controls.MenuItem item = new System.Windows.Controls.MenuItem();

                    item.Header = AppSettings.MessageCatalog.getString("ctxMenuFB")
                                                + " " + selectionInfo.BlockNumber + " " + AppSettings.MessageCatalog.getString("label");


                    item.Tag = new LinkTag(ib, selectionInfo.FunctionBlock);
                    item.Click += new System.Windows.RoutedEventHandler(connectTo);
                    mainMenuConnect.Items.Add(item);
                }
                else
                {
                    mainMenuRemove.Tag = new LinkTag(ib, selectionInfo.FunctionBlock);
                    mainMenuRemove.Click += new System.Windows.RoutedEventHandler(removeFrom);
                }
            }

            fe.ContextMenu.Items.Add(mainMenuConnect);
            // Remove appears only when some selected block is linked to this input, because its
            // Tag stays null otherwise. Connect is always added, even with no children.
            if (null != mainMenuRemove.Tag)
            {
                fe.ContextMenu.Items.Add(mainMenuRemove);
            }

            fe.ContextMenu.IsOpen = true;
        }
        
        /// <summary>
        /// Mirror of checkMenu for the output side. For each selected block, each of its input
        /// blocks is listed under that block's Connect submenu if it is not linked to this control,
        /// or under its Remove submenu if it is. A block's submenu is added only when it has at
        /// least one entry.
        /// </summary>
        private void OUT_MouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Group.CanvasManager.IsLocked)
            {
                return;
            }

            System.Windows.FrameworkElement fe = sender as System.Windows.FrameworkElement; 		
            if (null != fe.ContextMenu)
            { 
                fe.ContextMenu.Items.Clear();
            }
            else
            {
                fe.ContextMenu = new System.Windows.Controls.ContextMenu();
            }

            System.Windows.Controls.MenuItem mainMenuConnect = new System.Windows.Controls.MenuItem();
            mainMenuConnect.Header = AppSettings.MessageCatalog.getString("ctxMenuConnectTo");

            System.Windows.Controls.MenuItem mainMenuRemove = new System.Windows.Controls.MenuItem();
            mainMenuRemove.Header = AppSettings.MessageCatalog.getString("ctxMenuRemoveConnection");

            foreach (GroupBlock selectionInfo in Group.CanvasManager.CurrentSelection)
            {
                System.Windows.Controls.MenuItem item = new System.Windows.Controls.MenuItem();
                item.Header = AppSettings.MessageCatalog.getString("ctxMenuFB") + " " + selectionInfo.BlockNumber;


                System.Windows.Controls.MenuItem itemRemove = new System.Windows.Controls.MenuItem();
                itemRemove.Header = AppSettings.MessageCatalog.getString("ctxMenuFB") + " " + selectionInfo.BlockNumber;

                foreach (InputBlock inputBlock in selectionInfo.InputBlocks)
                {
                    System.Windows.Controls.MenuItem itemInputBlock = new System.Windows.Controls.MenuItem();
                    itemInputBlock.Header = AppSettings.MessageCatalog.getString("label") + " " + inputBlock.Number;
                    itemInputBlock.Tag = new LinkTag(inputBlock, this);
                    
                    if (!inputBlock.IsConnectedTo(this))
                    {
                        
                        itemInputBlock.Click += new System.Windows.RoutedEventHandler(connectTo);
                        item.Items.Add(itemInputBlock);
                    }
                    else
                    {
                        itemInputBlock.Click += new System.Windows.RoutedEventHandler(removeFrom);
                        itemRemove.Items.Add(itemInputBlock);
                    }
                }

                if (item.Items.Count > 0)
                {
                    mainMenuConnect.Items.Add(item);
                }


                if (itemRemove.Items.Count > 0)
                {
                    mainMenuRemove.Items.Add(itemRemove);
                }
            }

            // Unlike checkMenu, both top-level entries are always added, even when they are empty.
            fe.ContextMenu.Items.Add(mainMenuConnect);
            fe.ContextMenu.Items.Add(mainMenuRemove);

            fe.ContextMenu.IsOpen = true;

            // Reached only when the canvas is unlocked. A click on a locked canvas returns before
            // this line and stays unhandled.
            e.Handled = true;

        }

        private void connectTo(object sender, System.Windows.RoutedEventArgs e)
        {
            // The Tag is a LinkTag set while the menu was built. The input side makes the link to
            // the stored output control.
            LinkTag cp = (((System.Windows.Controls.MenuItem)sender).Tag as LinkTag);
            cp.Input.connect(cp.Output);
        }

        private void removeFrom(object sender, System.Windows.RoutedEventArgs e)
        {
            LinkTag cp = (((System.Windows.Controls.MenuItem)sender).Tag as LinkTag);
            // Only the input side of the tag is used: the input drops its connection, and the
            // stored output takes no part.
            cp.Input.removeConnection();
        }


        private void m_valueItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to ItemValue changes. It reads the formatted value rather than the raw
            // one and assigns it through the property so that Update runs.
            if (e.PropertyName == "ItemValue")
            {
                OutputValue = m_val.ItemFormattedValue;
            }
        }

        /// <summary>
        /// A selection that is not a CPComboItem is stored as "0". For example, a combo item with
        /// Value 3 sets m_idx.ItemValue to "3". ItemChanged is raised only after the item has been
        /// updated, so handlers see the new value.
        /// </summary>
        private void idxSCPValueUpdated(object sender, object value)
        {
            int newVal = 0;
            if(value is CPComboItem)
            {
                newVal = (value as CPComboItem).Value;
            }

            m_idx.ItemValue = Convert.ToString(newVal);

            if(null != m_outputEvent)
                m_outputEvent(m_idx);
        }

        private void idxSCPUpdate(object sender, bool gotFocus)
        {

        }

        #endregion Private Methods

        #region Properties

        public string BlockName
        {
            get { return m_BlockName; }
            set { m_BlockName = value; }
        }

        /// <summary>
        /// Each setter stores the value first and then passes the property, as an expression, to
        /// the base class's Update.
        /// </summary>
        public string OutputID
        {
            set 
            {
                m_OutputID = value;
                Update(() => this.OutputID);
            }
            get { return m_OutputID; }
        }

        public string OutputValue
        {
            set
            {
                m_OutputValue = value;
                Update(() => this.OutputValue);
             }
            get { return m_OutputValue; }
        }

        /// <summary>
        /// Pairs an input block with an output block control so that a menu item's Click handler
        /// knows which link to make or remove. The pair is stored in the item's Tag.
        /// </summary>
        private class LinkTag
        {
            InputBlock m_input;
            public InputBlock Input
            {
                get { return m_input; }
                set { m_input = value; }
            }
            BlockControlBase m_output;
            public BlockControlBase Output
            {
                get { return m_output; }
                set { m_output = value; }
            }


            public LinkTag(InputBlock input, BlockControlBase output)
            {
                Input = input;
                Output = output;
            }
        }

        #endregion Properties
    }
}
