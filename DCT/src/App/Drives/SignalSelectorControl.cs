/*
 * Builds and drives one row of WPF controls for choosing a signal: a kind combo, a candidate combo
 * with a free-text box beside it, and a data type combo, all placed in a grid the caller supplies.
 * Choosing a non-blank kind assigns an empty SignalInfo through the Selection setter. That setter
 * runs RefreshSelection, which fills the shared items collection from the drive or a version
 * registry and then picks a matching entry or inserts one. Picking a candidate, typing text or
 * choosing a data type writes into the selection field directly, so those edits do not start
 * another refresh. RefreshSelection detaches the kind combo's handler while it syncs that combo,
 * so syncing never replaces the selection being shown.
 */
using CommUtils;
using GalbeVan;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace App.Drives
{
    /// <summary>
    /// Holds the controls it creates rather than deriving from a WPF element; the grid passed to
    /// the constructor is where they appear, and three of them are exposed through read-only
    /// properties.
    /// </summary>
    internal
    class
    SignalSelectorControl
    {
        /// <summary>
        /// Current signal. Setting it through Selection refreshes every control, while the event
        /// handlers assign this field or its members directly so an edit in one control does not
        /// rebuild the candidate list it came from.
        /// </summary>
        private
        SignalInfo
        selection;

        /// <summary>
        /// Candidates shown in ItemsCombo through ItemsSource. The same instance is cleared and
        /// refilled for each refresh rather than replaced, and an unmatched selection is inserted
        /// into it so the combo can still select it.
        /// </summary>
        private
        System.Collections.ObjectModel.ObservableCollection<VariableReference>
        items;

        /// <summary>
        /// Source of the candidate lists: its communication settings pick the registry version, and
        /// its element and definition variables are only read while DriveCommunication is not null.
        /// </summary>
        private
        GalbeVan.Drive
        drive;

        /// <summary>
        /// Backing fields for the created controls; each is assigned once in the constructor
        /// through its property and never replaced afterwards.
        /// </summary>
        private
        System.Windows.Controls.ComboBox
        types = null;

        private
        System.Windows.Controls.ComboBox
        itemsCombo = null;

        private
        System.Windows.Controls.TextBox
        itemsText = null;

        private
        System.Windows.Controls.ComboBox
        datatype = null;
        /// <summary>
        /// Kinds offered in the Types combo, stored as each entry's DataContext and compared with
        /// GetSelectionKind. The code obtains members only by casting pooled integers and never
        /// names one directly.
        /// </summary>
        private
        enum
        SelectionKind
        {
            None,Item,
            Variable,Global,
            Element,Definition,
            Symbol,Signal,
            Manual,
        }
        /// <summary>
        /// Creates the four controls, wires their handlers, adds them to one row of the grid and
        /// fills the Types and Datatype lists. Heights, margins, alignments, visibilities, columns
        /// and flags all come from ConstantPool.
        /// </summary>
        public
        SignalSelectorControl(GalbeVan.Drive drive,
        System.Windows.Controls.Grid grid)
        {
            this.drive=drive;
            // Created before the combos so it can be bound as ItemsSource below. RefreshSelection
            // only mutates this instance, which keeps that binding in effect.
            items=new System.Collections.
            ObjectModel.ObservableCollection<VariableReference>();
            Types=new System.Windows.Controls.ComboBox();
            Types.Height=ConstantPool.ReadDouble(13716)
            ;
            Types.Margin=new System.Windows.Thickness(ConstantPool.
            ReadDouble(13724),ConstantPool.
            ReadDouble(13732),ConstantPool.
            ReadDouble(13740),ConstantPool.
            ReadDouble(13748));
            Types.HorizontalAlignment=(System.Windows.HorizontalAlignment)ConstantPool.
            ReadInt32(13756);
            Types.Name=StringPool.ReadString
            (54444);
            ItemsCombo=new System.Windows.Controls.ComboBox();
            ItemsCombo.Height=ConstantPool.ReadDouble
            (13760);
            // Read as a boolean: any nonzero pooled value makes the candidate combo editable.
            ItemsCombo.IsEditable=ConstantPool.ReadInt32
            (13768)!=0;
            ItemsCombo.Margin=new System.Windows.Thickness(ConstantPool.
            ReadDouble(13772),ConstantPool.
            ReadDouble(13780),ConstantPool.
            ReadDouble(13788),ConstantPool.
            ReadDouble(13796));
            // Because the collection is observable, the Clear, Add and Insert calls in
            // RefreshSelection reach the dropdown without rebinding.
            ItemsCombo.ItemsSource=items;
            ItemsCombo.Visibility=(System.Windows.Visibility)ConstantPool.
            ReadInt32(13804);
            ItemsCombo.HorizontalAlignment=(System.Windows.HorizontalAlignment)ConstantPool.
            ReadInt32(13808);
            ItemsCombo.Name=StringPool.ReadString
            (54459);
            // Text box for values that have no candidate list; RefreshSelection decides from the
            // item count whether it or ItemsCombo is visible.
            ItemsText=new System.Windows.Controls.TextBox();
            ItemsText.Height=ConstantPool.ReadDouble
            (13812);
            ItemsText.Margin=new System.Windows.Thickness(ConstantPool
            .ReadDouble(13820),ConstantPool.
            ReadDouble(13828),ConstantPool.
            ReadDouble(13836),ConstantPool.
            ReadDouble(13844));
            ItemsText.Visibility=(System.Windows.Visibility)ConstantPool.
            ReadInt32(13852);
            ItemsText.HorizontalAlignment=(System.Windows.
            HorizontalAlignment)ConstantPool.
            ReadInt32(13856);
            Datatype=new System.Windows.Controls.ComboBox();
            Datatype.Height=ConstantPool.ReadDouble
            (13860);
            Datatype.Margin=new System.Windows.Thickness(ConstantPool.
            ReadDouble(13868),ConstantPool.
            ReadDouble(13876),ConstantPool.
            ReadDouble(13884),ConstantPool.
            ReadDouble(13892));
            Datatype.HorizontalAlignment=(System.Windows.HorizontalAlignment)ConstantPool.
            ReadInt32(13900);
            Types.SelectionChanged+=new System.Windows.Controls.SelectionChangedEventHandler(OnTypesSelectionChanged)
            ;
            ItemsCombo.SelectionChanged+=new System.Windows.Controls.SelectionChangedEventHandler
            (OnItemsComboSelectionChanged);
            ItemsText.TextChanged+=new System.Windows.Controls.TextChangedEventHandler(OnItemsTextChanged)
            ;
            // Handlers are attached before the lists are filled, so setting Datatype.SelectedIndex
            // at the end of the constructor already raises OnDatatypeSelectionChanged; with no
            // selection yet, that handler changes nothing.
            Datatype.SelectionChanged+=new System.Windows.Controls.
            SelectionChangedEventHandler(OnDatatypeSelectionChanged);
            // The candidate combo and the text box share a single grid cell through this panel, so
            // the visibilities RefreshSelection applies decide which input fills that cell.
            System.Windows.Controls.StackPanel panel=new System.Windows.Controls.StackPanel();
            panel.Orientation=(System.Windows.Controls.Orientation)ConstantPool.
            ReadInt32(13904);
            panel.HorizontalAlignment=(System.Windows.HorizontalAlignment)ConstantPool.
            ReadInt32(13908);
            panel.VerticalAlignment=(System.Windows.VerticalAlignment)ConstantPool.
            ReadInt32(13912);
            panel.Children.Add(ItemsCombo);
            panel.Children.Add(ItemsText);
            System.Windows.Controls.Grid.SetColumn(Types,ConstantPool.
            ReadInt32(13916));
            System.Windows.Controls.Grid.SetColumn(panel,ConstantPool.ReadInt32
            (13920));
            System.Windows.Controls.Grid.SetColumn(Datatype,ConstantPool.
            ReadInt32(13924));
            // Each row index is the grid's current child count integer-divided by a pooled
            // divisor. All three are read before the Add calls below, so the controls of this
            // instance use the same count. Integer division drops the remainder: for a divisor d,
            // counts from k*d through k*d+d-1 all give row k.
            System.Windows.Controls.Grid.SetRow(Types,grid.Children.
            Count/ConstantPool.ReadInt32(13928));
            System.Windows.Controls.Grid.SetRow(panel,grid.Children.
            Count/ConstantPool.ReadInt32(13932));
            System.Windows.Controls.Grid.SetRow(Datatype,grid.
            Children.Count/ConstantPool.ReadInt32
            (13936));
            // Added only after the rows were computed; adding first would raise Count between the
            // SetRow calls and could split this instance across rows.
            grid.Children.Add(Types);
            grid.Children.Add(panel);
            grid.Children.Add(Datatype);
            // Types entries: a blank one whose null DataContext OnTypesSelectionChanged treats as
            // clearing, three kinds always offered, and five more only when the application's
            // IsMondeo flag is set. Labels go through MessageCatalog.GetText, except one entry
            // under IsMondeo that uses the pooled string as it is.
            Types.Items.Add(new System.Windows.Controls.ComboBoxItem{DataContext=null,
            Content="",});Types.Items.Add(new System.Windows.Controls.ComboBoxItem{DataContext=(SelectionKind)ConstantPool.
            ReadInt32(13940),Content=AppSettings.MessageCatalog.
            GetText(StringPool.
            ReadString(54480)),});Types.Items.Add(new System.Windows.
            Controls.ComboBoxItem{DataContext=(SelectionKind)ConstantPool.ReadInt32(13944),Content=AppSettings
            .MessageCatalog.GetText(StringPool.ReadString
            (10662)),});Types.Items.Add(new System.Windows.Controls.ComboBoxItem{DataContext=
            (SelectionKind)ConstantPool.ReadInt32(13948),Content=AppSettings.MessageCatalog.
            GetText(StringPool.
            ReadString(10603)),});if(((AppSettings)System.Windows.
            Application.Current).IsMondeo){Types.Items.Add(new 
            System.Windows.Controls.ComboBoxItem{DataContext=(SelectionKind)ConstantPool.
            ReadInt32(13952),Content=StringPool.
            ReadString(54539),});Types.Items.Add(new System.Windows.
            Controls.ComboBoxItem{DataContext=(SelectionKind)ConstantPool.ReadInt32(13956),Content=AppSettings
            .MessageCatalog.GetText(StringPool.ReadString
            (54552)),});Types.Items.Add(new System.Windows.Controls.ComboBoxItem{DataContext
            =(SelectionKind)ConstantPool.ReadInt32(13960),Content=AppSettings.MessageCatalog
            .GetText(StringPool.
            ReadString(54611)),});Types.Items.Add(new System.Windows.
            Controls.ComboBoxItem{DataContext=(SelectionKind)ConstantPool.ReadInt32(13964),Content=AppSettings.
            MessageCatalog.GetText(StringPool.ReadString
            (54670)),});Types.Items.Add(new System.Windows.Controls.ComboBoxItem{DataContext=
            (SelectionKind)ConstantPool.ReadInt32(13968),Content=AppSettings.MessageCatalog.
            GetText(StringPool.
            ReadString(54729)),});}CommUtils.IECTypeConverter
            converter=new CommUtils.IECTypeConverter();
            // Datatype gets a blank first entry with a null DataContext, then one entry per
            // IECDataTypes value from the converter, labelled with its display name. Every lookup
            // later skips the blank entry and compares DataContext with a data type.
            System.Collections.Generic.List<CommUtils.IECDataTypes>dataTypes=converter.
            GetDataTypes();Datatype.Items.Add(new 
            System.Windows.Controls.ComboBoxItem{DataContext=null,Content="",});foreach(CommUtils.IECDataTypes
            type in dataTypes){Datatype.Items.Add(new System.Windows.Controls.ComboBoxItem{
            DataContext=type,Content=converter.GetDisplayName(type),});}Datatype.
            SelectedIndex=ConstantPool.ReadInt32
            (13972);Datatype.IsEnabled=ConstantPool.ReadInt32
            (13976)!=0;
        }public
        System.Windows.Controls.ComboBox
        Types
        {
            get{return types;}
            private set{types=value;}
        }public
        System.Windows.Controls.ComboBox
        ItemsCombo
        {
            get{return itemsCombo;}
            private set{itemsCombo=value;}
        }public
        System.Windows.Controls.TextBox
        ItemsText
        {
            get{return itemsText;}
            private set{itemsText=value;}
        }private
        System.Windows.Controls.ComboBox
        Datatype
        {
            get{return datatype;}
            set{datatype=value;}
        }public
        SignalInfo
        Selection
        {
            // Any assignment, including null or the object already held, runs RefreshSelection,
            // which rebuilds items and resyncs every control. Code that only needs to change the
            // value without that work writes the selection field instead.
            get{return selection;}
            set
            {selection=value;
            RefreshSelection();
            }
        }private
        SelectionKind
        GetSelectionKind()
        {
            // Maps the current selection to the Types kind that represents it. The flags are
            // tested in the fixed order IsItem, IsGlobal, IsDefinitionVariable, IsElementVariable,
            // so the first true one decides; Kind is used only when none of them is set.
            if((object)Selection!=null)
            {
                if(Selection.IsItem)
                {
                    return(SelectionKind)ConstantPool.
                    ReadInt32(13424);
                }else if(Selection.IsGlobal)
                {
                    return(SelectionKind)ConstantPool.
                    ReadInt32(13428);
                }
                else if(Selection.IsDefinitionVariable)
                {
                    return(SelectionKind)ConstantPool.ReadInt32
                    (13432);
                }
                else if(Selection.IsElementVariable)
                {
                    return(SelectionKind)ConstantPool.
                    ReadInt32(13436);
                }
                else
                {
                    // Kind is shifted by a pooled base, so cases 0 to 3 cover four consecutive
                    // Kind values. A Kind outside that window leaves the switch and gets the same
                    // fallback as a null selection.
                    switch((int)Selection.Kind-ConstantPool.ReadInt32(13440))
                    {
                        case 2:
                        return(SelectionKind)ConstantPool.
                        ReadInt32(13444);
                        case 1:
                        return(SelectionKind)ConstantPool.
                        ReadInt32(13448);
                        case 3:
                        return(SelectionKind)ConstantPool.
                        ReadInt32(13452);
                        case 0:
                        return(SelectionKind)ConstantPool.
                        ReadInt32(13456);
                    }
                }
            }
            // Fallback for a null selection or an unmatched Kind. RefreshSelection selects the
            // Types entry with this kind if one exists and otherwise leaves Types unchanged.
            return(SelectionKind)ConstantPool.ReadInt32
            (13460);
        }
        /// <summary>
        /// Copies the chosen data type into the current selection's SignalType as an integer.
        /// Choosing the blank entry, or having no selection, leaves SignalType untouched, so a
        /// stored type is not reset by emptying the combo.
        /// </summary>
        private
        void
        OnDatatypeSelectionChanged(object
        sender,System.Windows.Controls.SelectionChangedEventArgs
        args)
        {
            args.Handled=ConstantPool.ReadInt32
            (13464)!=0;System.Windows.Controls.ComboBox combo=sender
            as System.Windows.Controls.ComboBox;System.Windows.Controls.ComboBoxItem selected=combo.
            SelectedItem as System.Windows.Controls.ComboBoxItem;if(selected!=null)
            {
                // The blank first entry has a null DataContext and is ignored here.
                if(selected.DataContext!=null)
                {
                    if((object)selection!=null)
                    {
                        if((object)selection!=null)
                        {
                            // The unboxed IECDataTypes is stored as int. RefreshSelection compares
                            // SignalType back against each entry in the same way and treats zero
                            // as no type set.
                            selection.SignalType=(int)(CommUtils.IECDataTypes)selected.DataContext;
                        }
                    }
                }
            }
        }private
        void
        OnItemsTextChanged(object
        sender,System.Windows.Controls.TextChangedEventArgs
        args)
        {
            // Runs on every text change, including programmatic ones. RefreshSelection sets
            // ItemsText.Text from selection.Signal, so this handler then writes the same string
            // back. Text typed while there is no selection is not stored anywhere.
            if((object)selection!=null)
            {
                selection.Signal=ItemsText.Text;
            }
        }private
        void
        OnItemsComboSelectionChanged(object
        sender,System.Windows.Controls.SelectionChangedEventArgs
        args)
        {
            // Turns the picked candidate into a new SignalInfo held in the selection field, then
            // moves Datatype to the candidate's data type. The field is written instead of
            // Selection because RefreshSelection would clear and refill items, the list this combo
            // is selecting from. A null SelectedItem, as when the list is cleared, leaves both the
            // selection and Datatype unchanged.
            System.Windows.Controls.ComboBox combo=sender
            as System.Windows.Controls.ComboBox;if(combo.SelectedItem!=null)
            {
                VariableReference reference=combo.SelectedItem as VariableReference;
                // Candidate sources are tried in order: Item, GLBVariable, VariableDesc, then the
                // reference's own Signal. The first non-null one decides the new value and its
                // comment.
                if((object)reference.Item!=null)
                {
                    // An item with a variable name is referenced by that name. Otherwise it is
                    // referenced by its numeric ItemID, and an ID of zero counts as missing and
                    // falls through to the module, table and row form.
                    if(reference.Item.ItemVarName!=string.Empty)
                    {
                        // The comment pairs the stored value with the item's readable name through
                        // BuildComment, so the signal and its label travel together in one
                        // SignalInfo.
                        selection=new SignalInfo
                        (reference.Item.ItemVarName,(SignalKind)ConstantPool.
                        ReadInt32(13468),BuildComment((SelectionKind)ConstantPool.
                        ReadInt32(13472),reference.Item.ItemName));
                    }else
                    {
                        if(reference.Item.ItemID!=0)
                        {
                            selection=new SignalInfo(reference.Item.
                            ItemID.ToString(),(SignalKind)ConstantPool.
                            ReadInt32(13476),BuildComment((SelectionKind
                            )ConstantPool.ReadInt32(13480),reference.Item.ItemName
                            ));
                        }else
                        {
                            // Precondition: an item with no variable name and a zero ID must be a
                            // GalbeVan.Element, because the cast has no fallback. Module, Table
                            // and Row are joined with the pooled separator string; for module 2,
                            // table 5 and row 17 the value is "2" + separator + "5" + separator +
                            // "17".
                            selection=new SignalInfo
                            (((GalbeVan.Element)reference.Item).Module.ToString()+StringPool.ReadString(1334)+((GalbeVan.Element)reference.Item).Table.
                            ToString()+StringPool.ReadString(1334)+((GalbeVan.Element)reference.Item).Row.ToString(),(SignalKind)ConstantPool.ReadInt32
                            (13508),BuildComment((SelectionKind)ConstantPool.
                            ReadInt32(13512),reference.Item.ItemName));
                        }
                    }
                }else
                {
                    if((object)reference.GLBVariable!=null)
                    {
                        // Global candidates are the only ones here whose data type goes into the
                        // SignalInfo constructor; the stored value is the variable's Address.
                        selection=new SignalInfo(reference.GLBVariable.
                        Address,(SignalKind)ConstantPool.
                        ReadInt32(13516),reference.GLBVariable.DataType,
                        BuildComment((SelectionKind)ConstantPool.ReadInt32
                        (13520),reference.GLBVariable.Name));
                    }else
                    {
                        if((object)reference.VariableDesc!=null)
                        {
                            // Element and symbol descriptors both store the descriptor's Name as
                            // the value and differ only in their kind constants. Any other
                            // descriptor type falls through to the reference's own Signal.
                            if((object)reference.VariableDesc is ElementVariableDesc)
                            {
                                selection=new SignalInfo(reference.VariableDesc.
                                Name,(SignalKind)ConstantPool.
                                ReadInt32(13524),BuildComment((SelectionKind
                                )ConstantPool.ReadInt32(13528),reference.VariableDesc.
                                Name));
                            }else
                            {
                                if((object)reference.VariableDesc is SymbolVariableDesc)
                                {
                                    selection=new SignalInfo(reference.
                                    VariableDesc.Name,(SignalKind)ConstantPool.ReadInt32
                                    (13532),BuildComment((SelectionKind)ConstantPool.
                                    ReadInt32(13536),reference.VariableDesc.Name));
                                }else
                                {
                                    if((object)reference.Signal!=null)
                                    {
                                        // The referenced SignalInfo itself becomes the selection,
                                        // so later edits through the handlers change that
                                        // instance. If Signal is null, the previous selection
                                        // stays.
                                        selection=reference.Signal;
                                    }
                                }
                            }
                        }else
                        {
                            // A reference with no Item, global variable or descriptor can only
                            // supply a prepared Signal; without one, the selection is left as it
                            // was.
                            if((object)reference.Signal!=null)
                            {
                                selection=reference.Signal;
                            }
                        }
                    }
                }
            }
            // Datatype follows the candidate's own data type from GetDataType. Setting
            // SelectedItem raises OnDatatypeSelectionChanged, which copies the type into the
            // freshly built selection. If the matching entry is already selected, WPF raises no
            // change and SignalType stays as the constructor set it. If no entry matches, Datatype
            // keeps its previous choice.
            if(ItemsCombo.SelectedItem is VariableReference)
            {
                CommUtils.IECDataTypes type=((VariableReference)ItemsCombo.SelectedItem).
                GetDataType();foreach(System.Windows.Controls.ComboBoxItem
                Index in Datatype.Items)
                {
                    if(Index.DataContext!=null)
                    {
                        if((CommUtils.IECDataTypes)Index.DataContext==type)
                        {
                            // Stops at the first entry with the candidate's type; the blank entry
                            // is skipped because its DataContext is null.
                            Datatype.SelectedItem=Index;break;}}}}}private
                string
                BuildComment(SelectionKind
                kind,string
                PCValue)
                {switch((int)kind-ConstantPool.ReadInt32(13540))
                {
                    // Builds a readable comment as kind prefix, pooled separator, then the value;
                    // an element named Speed gives ElementPrefix + separator + "Speed". The kind
                    // is shifted by a pooled base, so cases 0 to 3 select the Item, Variable,
                    // Global and Element prefixes. Any other kind returns an empty comment, which
                    // is the case RefreshSelection checks before changing Datatype.IsEnabled.
                    case 3:
                    return SignalInfo.ElementPrefix+StringPool.ReadString
                    (1334)+PCValue;
                    case 2:
                    return SignalInfo.GlobalPrefix+StringPool.ReadString
                    (1334)+PCValue;
                    case 1:
                    return SignalInfo.VariablePrefix+StringPool.ReadString
                    (1334)+PCValue;
                    case 0:
                    return SignalInfo.ItemPrefix+StringPool.ReadString
                    (1334)+PCValue;
                    default:return string.Empty;
                }
                }private
                void
                OnTypesSelectionChanged(object
                sender,System.Windows.Controls.SelectionChangedEventArgs
                args)
                {args.Handled=ConstantPool.ReadInt32
                (13544)!=0;Datatype.IsEnabled=ConstantPool.ReadInt32
                (13548)!=0;System.Windows.Controls.ComboBox combo=sender
                as System.Windows.Controls.ComboBox;System.Windows.Controls.ComboBoxItem selected=combo.
                SelectedItem as System.Windows.Controls.ComboBoxItem;if(selected.DataContext!=null)
                {
                    // Choosing a Types entry first sets Datatype.IsEnabled from a pooled flag. It
                    // then replaces the selection with an empty SignalInfo of the matching kind
                    // through Selection, so RefreshSelection loads that kind's candidates. Every
                    // branch returns, and a kind that matches none of the eight comparisons
                    // changes nothing further.
                    SelectionKind Type=(SelectionKind)selected.
                    DataContext;if((int)Type==ConstantPool.ReadInt32
                    (13552))
                    {
                        // The first four compared kinds start with an empty comment; the last four
                        // start with a comment holding only their prefix.
                        Selection=new SignalInfo("",(SignalKind)ConstantPool.
                        ReadInt32(13556),"")
                        ;return;
                    }
                    else if((int)Type==ConstantPool.ReadInt32
                    (13560))
                    {
                        Selection=new SignalInfo("",(SignalKind)ConstantPool.
                        ReadInt32(13564),"")
                        ;return;}else if((int)Type==ConstantPool.ReadInt32
                        (13568))
                        {
                            Selection=new SignalInfo("",(SignalKind)ConstantPool.
                            ReadInt32(13572),"")
                            ;return;
                        }else if((int)Type==ConstantPool.ReadInt32
                        (13576))
                        {
                            Selection=new SignalInfo("",(SignalKind)ConstantPool.
                            ReadInt32(13580),"")
                            ;return;
                        }else if((int)Type==ConstantPool.ReadInt32
                        (13584))
                        {

                            // A prefix-only comment marks a fresh selection of this kind before
                            // any candidate is picked. Picking one replaces the whole SignalInfo,
                            // which then gets a full comment from BuildComment.
                            Selection=new SignalInfo("",(SignalKind)ConstantPool.ReadInt32
                            (13588),SignalInfo.VariablePrefix);
                            return;
                        }else if((int)Type==ConstantPool.ReadInt32
                        (13592))
                        {
                            Selection=new SignalInfo("",(SignalKind)ConstantPool.ReadInt32
                            (13596),SignalInfo.ElementPrefix);
                            return;
                        }else if((int)Type==ConstantPool.ReadInt32
                        (13600))
                        {

                            Selection=new SignalInfo("",(SignalKind)ConstantPool.ReadInt32
                            (13604),SignalInfo.GlobalPrefix);
                            return;
                        }else if((int)Type==ConstantPool.ReadInt32
                        (13608))
                        {
                            Selection=new SignalInfo("",(SignalKind)ConstantPool.ReadInt32
                            (13612),SignalInfo.ItemPrefix);
                            return;
                        }
                    }else
                    {
                        // The blank entry clears through the field, not Selection, so
                        // RefreshSelection does not run and the current visibilities of the text
                        // box and combo stay as they were.
                        selection=null;
                        items.Clear();
                        // ItemsText is cleared after selection is null, so OnItemsTextChanged
                        // finds no selection and stores nothing.
                        ItemsText.Text="";Datatype.Text="";}}public
                        void
                        ResetSelection()
                        {Types.SelectedIndex=ConstantPool.
                        ReadInt32(13616);
                        // The preceding SelectedIndex assignment raises OnTypesSelectionChanged
                        // because its handler is attached. Clearing Selection afterwards runs
                        // RefreshSelection with no selection, which applies the visibilities for
                        // that state.
                        Selection=null;
                        }private
                        void
                        RefreshSelection()
                        {
                            // Brings every control in line with the current selection. The Types
                            // handler is detached while Types is synced; otherwise selecting an
                            // entry there would create an empty SignalInfo and overwrite the
                            // selection being shown. Removing it with a new delegate works because
                            // delegates compare equal by target and method.
                            Types.SelectionChanged-=new System.Windows.Controls.SelectionChangedEventHandler(OnTypesSelectionChanged);
                            foreach(System.Windows.Controls.ComboBoxItem Index in Types.Items)
                            {
                                if(Index.DataContext!=null)
                                {
                                    if((SelectionKind)Index.DataContext==GetSelectionKind())
                                    {
                                        // If no entry has the selection's kind, for instance
                                        // because IsMondeo is off and that entry was never added,
                                        // Types keeps its current entry.
                                        Types.SelectedItem=Index;break;}}}
                                        Types.SelectionChanged+=new System.Windows.Controls.SelectionChangedEventHandler(OnTypesSelectionChanged);
                                        // One converter serves the IsUnsupported filters of every
                                        // branch below.
                                        CommUtils.IECTypeConverter converter=new CommUtils.IECTypeConverter
                                        ();if((object)Selection!=
                                        null)
                                        {
                                            // Each list branch follows the same steps: clear
                                            // items, refill from its source, look for the entry
                                            // matching the signal, and otherwise insert a wrapper
                                            // for the selection so the combo can still show it.
                                            if(Selection.IsItem
                                            )
                                            {
                                                // ItemCollector fills the shared collection in place
                                                // from the drive; the combo sees the additions
                                                // through its binding.
                                                items.Clear();ItemCollector collector=new ItemCollector();collector.
                                                Collect(drive,items
                                                );VariableReference VarItem=null;
                                                // A null or empty Signal, as right after choosing a
                                                // kind in Types, skips matching and goes straight to
                                                // inserting a wrapper.
                                                if(!string.IsNullOrEmpty(Selection.Signal))
                                                {
                                                    VarItem=FindMatchingItem(items,Selection)
                                                    ;}if(VarItem!=null){ItemsCombo.SelectedItem=VarItem;}else
                                                    {
                                                        // The wrapper is inserted at a pooled index rather
                                                        // than appended. Setting SelectedItem then raises
                                                        // OnItemsComboSelectionChanged, which rebuilds the
                                                        // selection field from this wrapper.
                                                        VarItem=new VariableReference(Selection);items.Insert(ConstantPool.
                                                        ReadInt32(13620),VarItem);ItemsCombo.SelectedItem
                                                        =VarItem;
                                                    }
                                                }else if(Selection.IsGlobal)
                                                {
                                                    items.Clear();
                                                    // Global candidates are only loaded under IsMondeo;
                                                    // otherwise the list ends up holding just the
                                                    // inserted wrapper.
                                                    if(((AppSettings)System.Windows.Application.Current).
                                                    IsMondeo)
                                                    {
                                                        // Registry entries for the drive's configured
                                                        // version; a null result leaves the list empty.
                                                        // SortedList.Values enumerates in key order, so
                                                        // candidates appear sorted by their keys.
                                                        System.Collections.Generic.SortedList<string, MondeoEntry>
                                                        PLCTags=MondeoVersionRegistry.GetEntries
                                                        (drive.CommunicationSettings.MondeoSettings.MondeoVersionInfos.
                                                        Version);if(PLCTags!=null)
                                                        {
                                                            foreach(MondeoEntry Tag in PLCTags.Values)
                                                            {
                                                                // An entry is kept only when the converter supports
                                                                // its data type and it is an ItemSignal, the type
                                                                // the VariableReference is built from here.
                                                                if(!converter.IsUnsupported(Tag.
                                                                DataType)&&(object)Tag is ItemSignal)
                                                                {
                                                                    items.Add(new VariableReference((ItemSignal)(object)Tag));
                                                                }
                                                            }
                                                        }
                                                    }VariableReference var=null;
                                                    if(!string.IsNullOrEmpty(Selection.Signal))
                                                    {
                                                        var=FindMatchingItem(items,Selection);
                                                    }if(var!=null){ItemsCombo.SelectedItem=var;}else
                                                    {
                                                        // As in the item branch, an unmatched selection is
                                                        // wrapped and inserted so the current value is still
                                                        // listed and selected.
                                                        var=new VariableReference(Selection);
                                                        items.Insert(ConstantPool.
                                                        ReadInt32(13624),var);ItemsCombo.SelectedItem=
                                                        var;
                                                    }
                                                }else if(Selection.
                                                IsElementVariable)
                                                {
                                                    items.Clear();
                                                    System.Collections.Generic.SortedList<string, ItemLocation>
                                                    DataLogVariables=null;
                                                    // Without a drive connection no variables are read,
                                                    // and the list holds only the inserted wrapper.
                                                    if(drive.DriveCommunication!=null)
                                                    {
                                                        DataLogVariables=drive.
                                                        GetElementVariables();
                                                    }
                                                    
                                                    if(DataLogVariables!=null)
                                                    {
                                                        foreach(ItemLocation
                                                        DataLogVar in DataLogVariables.Values)
                                                        {
                                                            // Unsupported data types and hidden variables are
                                                            // left out, so a stored signal naming one of them
                                                            // finds no match and is kept through the wrapper
                                                            // instead.
                                                            if
                                                            (!converter.IsUnsupported(DataLogVar.DataType
                                                            ))
                                                            {
                                                                if(!DataLogVar.IsHidden)
                                                                {
                                                                    items.
                                                                    Add(new VariableReference(DataLogVar));
                                                                }
                                                            }
                                                        }
                                                    }VariableReference var=null;
                                                    if(!string.IsNullOrEmpty(Selection.Signal))
                                                    {
                                                        var=FindMatchingItem(items,Selection);
                                                    }if(var!=null){ItemsCombo.SelectedItem=var;}else
                                                    {
                                                        var=new VariableReference(Selection);
                                                        items.Insert(ConstantPool.
                                                        ReadInt32(13628),var);ItemsCombo.SelectedItem=
                                                        var;
                                                    }
                                                }else if(Selection.
                                                IsDefinitionVariable)
                                                {
                                                    // Same steps as the element branch, drawing on the
                                                    // drive's definition variables instead.
                                                    items.Clear();
                                                    System.Collections.Generic.SortedList<string, ItemLocation> ReadVariables=
                                                    null;
                                                    if(drive.DriveCommunication!=null)
                                                    {
                                                        ReadVariables=drive.
                                                        GetDefinitionVariables();
                                                    }
                                                    
                                                    if(ReadVariables!=null)
                                                    {
                                                        foreach(ItemLocation
                                                        RV in ReadVariables.Values)
                                                        {
                                                            if
                                                            (!converter.IsUnsupported(RV.DataType
                                                            ))
                                                            {
                                                                if(!RV.IsHidden)
                                                                {
                                                                    items.
                                                                    Add(new VariableReference(RV));
                                                                }
                                                            }
                                                        }
                                                    }VariableReference var=null;
                                                    if(!string.IsNullOrEmpty(Selection.Signal))
                                                    {
                                                        var=FindMatchingItem(items,Selection);
                                                    }if(var!=null){ItemsCombo.SelectedItem=var;}else
                                                    {
                                                        var=new VariableReference(Selection);
                                                        items.Insert(ConstantPool.
                                                        ReadInt32(13632),var);ItemsCombo.SelectedItem=
                                                        var;
                                                    }
                                                }else
                                                {
                                                    // Signals with none of the item, global, element or
                                                    // definition flags arrive here. For one pooled Kind,
                                                    // and only when IsMondeo is off, the element
                                                    // variables are searched so a plain value can be
                                                    // recognised as a known variable.
                                                    if((int)Selection.Kind==
                                                    ConstantPool.ReadInt32(13636)&&!((AppSettings)System.Windows.Application.Current).
                                                    IsMondeo)
                                                    {
                                                        items.Clear();
                                                        System.Collections.Generic.SortedList<string, ItemLocation> ReadVariables=null;
                                                        if(drive.DriveCommunication!=null)
                                                        {
                                                            ReadVariables=drive.
                                                            GetElementVariables();
                                                        }
                                                        if(ReadVariables!=null)
                                                        {
                                                            foreach(ItemLocation
                                                            RV in ReadVariables.Values)
                                                            {
                                                                if
                                                                (!converter.IsUnsupported(RV.DataType
                                                                ))
                                                                {
                                                                    if(!RV.IsHidden)
                                                                    {
                                                                        items.
                                                                        Add(new VariableReference(RV));
                                                                    }
                                                                }
                                                            }
                                                        }VariableReference var=null;
                                                        if(!string.IsNullOrEmpty(Selection.Signal))
                                                        {
                                                            var=FindMatchingItem(items,Selection);
                                                        }
                                                        // A match replaces the selection with the
                                                        // candidate's own Signal, which may carry different
                                                        // flags. For that reason Types is synced again
                                                        // below, with its handler detached for the same
                                                        // reason as at the top.
                                                        if(var!=null)
                                                        {
                                                            selection=var.Signal;
                                                            // Raises OnItemsComboSelectionChanged, which may
                                                            // rebuild the selection field once more from this
                                                            // candidate, so the Types sync below uses the kind
                                                            // of the final selection.
                                                            ItemsCombo.SelectedItem=var;
                                                            Types.SelectionChanged-=new System.Windows.Controls.SelectionChangedEventHandler(OnTypesSelectionChanged)
                                                            ;
                                                            foreach(System.Windows.Controls.ComboBoxItem CBItem in Types.Items)
                                                            {
                                                                if(CBItem.DataContext!=null)
                                                                {
                                                                    if
                                                                    ((SelectionKind)CBItem.DataContext==GetSelectionKind())
                                                                    {
                                                                        Types.SelectedItem=CBItem;
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                            Types.SelectionChanged+=new System.Windows.Controls.SelectionChangedEventHandler(OnTypesSelectionChanged)
                                                            ;
                                                        }
                                                        else
                                                        {
                                                            // No match: the loaded variables are discarded and
                                                            // items is left empty, so the text-box visibilities
                                                            // apply and the raw Signal is shown for editing.
                                                            items.Clear();ItemsText.Text=selection.
                                                            Signal;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        items.Clear();
                                                        // Every other kind is edited as free text. Setting
                                                        // Text raises OnItemsTextChanged, which writes the
                                                        // same string back into the selection.
                                                        ItemsText.Text=selection.Signal;
                                                    }
                                                }
                                                    // A SignalType of zero means no stored type and
                                                    // leaves Datatype as it is. Otherwise the first
                                                    // entry with that integer value is selected, which
                                                    // raises OnDatatypeSelectionChanged and writes the
                                                    // same value back.
                                                    if(selection.
                                                    SignalType!=0)
                                                    {
                                                        foreach(System.Windows.Controls.ComboBoxItem CBItem in Datatype.Items)
                                                        {
                                                            if(CBItem.DataContext!=null)
                                                            {
                                                                if((int)(CommUtils.IECDataTypes)CBItem.DataContext==selection.
                                                                SignalType)
                                                                {
                                                                    Datatype.SelectedItem=CBItem;break;
                                                                }
                                                            }
                                                        }
                                                    }if((int)selection.Kind==ConstantPool.
                                                    ReadInt32(13640))
                                                    {
                                                        // For one pooled Kind whose comment is empty, as the
                                                        // first four Types branches create it,
                                                        // Datatype.IsEnabled is set from a pooled flag. A
                                                        // non-empty comment leaves the state set earlier by
                                                        // OnTypesSelectionChanged or the constructor.
                                                        if(selection.
                                                        Comment=="")
                                                        {
                                                            Datatype.IsEnabled=ConstantPool.
                                                            ReadInt32(13644)!=0;
                                                        }
                                                    }if(items.Count==0)
                                                    {

                                                        // An empty candidate list applies one pooled pair of
                                                        // visibilities to the text box and combo and a
                                                        // non-empty list applies another, so which input is
                                                        // shown follows whether any candidates were found.
                                                        ItemsText.Visibility=(System.Windows.Visibility)ConstantPool.
                                                        ReadInt32(13648);

                                                        ItemsCombo.Visibility=(System.Windows.Visibility)ConstantPool.
                                                        ReadInt32(13652);
                                                    }else
                                                    {

                                                        ItemsCombo.Visibility=(System.Windows.Visibility)ConstantPool.
                                                        ReadInt32(13656);

                                                        ItemsText.Visibility=(System.Windows.Visibility)ConstantPool.
                                                        ReadInt32(13660);
                                                    }
                                                }else
                                                {

                                                    // With no selection a third pooled pair is applied;
                                                    // this is the state ResetSelection leaves behind.
                                                    ItemsCombo.Visibility=(System.Windows.Visibility)ConstantPool.
                                                    ReadInt32(13664);

                                                    ItemsText.Visibility=(System.Windows.Visibility)ConstantPool.
                                                    ReadInt32(13668);
                                                }}public
                                                VariableReference
                                                FindMatchingItem(System.Collections.Generic.ICollection<VariableReference
                                                > items,
                                                SignalInfo signal)
                                                {
                                                    // Returns the first candidate in collection order
                                                    // whose identifier equals signal.Signal, or null.
                                                    // The comparison is chosen by the Selection
                                                    // property's Kind, shifted by a pooled base, while
                                                    // the value comes from the signal parameter; every
                                                    // call in this class passes Selection itself, so
                                                    // both refer to one object. A Kind outside cases 0
                                                    // to 3 matches nothing.
                                                    foreach(VariableReference Item in items)
                                                    {switch((int)Selection.Kind-ConstantPool.ReadInt32(13672)
                                                        )
                                                        {
                                                            // Accepts either an item's variable name or a
                                                            // descriptor's name, so one signal string can match
                                                            // both kinds of candidate; the item name is checked
                                                            // first.
                                                            case 0:
                                                            {
                                                                if((object)Item.Item!=null)
                                                                {
                                                                    if(Item.Item.ItemVarName==signal.Signal)
                                                                    {
                                                                        return Item;
                                                                    }
                                                                }
                                                                if((object)Item.VariableDesc!=null)
                                                                {
                                                                    if(Item.VariableDesc.
                                                                    Name==signal.Signal)
                                                                    {
                                                                        return Item;
                                                                    }
                                                                }
                                                            }
                                                            break;
                                                            case 2:
                                                            {
                                                                if((object)Item.Item!=null)
                                                                {
                                                                    // Compares the decimal text of ItemID, the form
                                                                    // OnItemsComboSelectionChanged stores for an item
                                                                    // without a variable name; ID 42 matches the signal
                                                                    // "42".
                                                                    int PCVar=Item.Item.ItemID;
                                                                    if(PCVar.ToString()==signal.Signal)
                                                                    {
                                                                        return Item;
                                                                    }
                                                                }
                                                            }
                                                            break;
                                                            // Splits the signal on a single separator character
                                                            // whose array size, slot and value all come from the
                                                            // pool, then compares the parts at three pooled
                                                            // positions with Module, Table and Row.
                                                            case 1:
                                                            {char[] separators=new char[ConstantPool.ReadInt32(13676)];
                                                                separators[ConstantPool.ReadInt32(13680)]=(char)ConstantPool.ReadInt32(13684);
                                                                // Values with fewer parts than the three compared
                                                                // fail both branches through the length
                                                                // check.
                                                                string[] nodeparts=signal.Signal.Split(separators);

                                                                // Element and definition selections compare against
                                                                // the candidate's VariableDesc. Other selections of
                                                                // this kind cast Item to GalbeVan.Element, matching
                                                                // how OnItemsComboSelectionChanged builds such a
                                                                // value.
                                                                if(Selection.IsElementVariable
                                                                ||Selection.IsDefinitionVariable)
                                                                {
                                                                    // Each part must equal the ToString form exactly:
                                                                    // for module 2, table 5 and row 17 the parts must be
                                                                    // "2", "5" and "17", with no padding or spaces.
                                                                    if(nodeparts.Length==ConstantPool.ReadInt32(13700)&&nodeparts[ConstantPool.ReadInt32
                                                                    (13688)]==Item.VariableDesc.Module.ToString()&&nodeparts[ConstantPool.ReadInt32
                                                                    (13692)]==Item.VariableDesc.Table.ToString()&&nodeparts[ConstantPool.ReadInt32
                                                                    (13696)]==Item.VariableDesc.Row.ToString())
                                                                    {return Item;}
                                                                }else if(nodeparts.Length==ConstantPool.ReadInt32
                                                                (13700))
                                                                {
                                                                    if(nodeparts[ConstantPool.ReadInt32
                                                                    (13704)]==((GalbeVan.Element)Item.Item).Module.ToString()&&nodeparts[ConstantPool.ReadInt32
                                                                    (13708)]==((GalbeVan.Element)Item.Item).Table.ToString()&&nodeparts[ConstantPool.ReadInt32
                                                                    (13712)]==((GalbeVan.Element)Item.Item).Row.ToString())
                                                                    {return Item;}
                                                                }
                                                            }
                                                            break;
                                                            case 3:
                                                            {
                                                                // Matches only while Selection is global, comparing
                                                                // against the variable's Address, which is the value
                                                                // OnItemsComboSelectionChanged stores for global
                                                                // candidates.
                                                                if(Selection.IsGlobal)
                                                                {
                                                                    if(Item.GLBVariable.Address==signal.Signal)
                                                                    {
                                                                        return Item;
                                                                    }
                                                                }
                                                            }
                                                            break;
                                                        }}return null;
                                                }}}
