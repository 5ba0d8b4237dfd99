/*
 * Builds an editable diagram of a drive's LLP parameter group and keeps it in step with the drive.
 * For each section loaded from the drive, it lays out three input lines, a function block, a
 * signal block with its output value block, and three input/value block pairs, all wired together
 * on a DiagramDesigner. Items collected during that layout are polled on a BackgroundWorker until
 * polling is cancelled or a read fails twice. Routing a section's output value block to an input
 * line replaces any existing route and changes the input's mode, and removing a route clears the
 * links on both sides. The mode item decides whether the diagram can be edited, and toggling it
 * sends the new value to the drive when the drive is online.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using RendaNia;
using GalbeVan;
using DCT.LLP.Functionality.Blocks;
using RendaNia.Diagramming;
using System.ComponentModel;
using System.Threading;
using PrintUtils;
using RendaNia.Diagramming.Connectors;
using System.Printing;
using InputMode = App.Drives.EditorMode;


namespace DCT.LLP
{
    public partial class LLPView : LiveUserControlBase
    {
        /// <summary>
        /// Static fields, so every LLPView instance shares the same two command objects.
        /// </summary>
        public static RoutedUICommand cmdPollValues = new RoutedUICommand();
        public static RoutedUICommand cmdEnableProgramming = new RoutedUICommand();

        private Drive m_drive = null;
        private DiagramDesigner m_designer = null;
        /// <summary>
        /// Function blocks are appended only after a section is fully laid out, so while a
        /// section's output value block is initialised, this list holds only the earlier sections'
        /// blocks.
        /// </summary>
        private List<LLPFunctionBlock> m_LLPFunctionBlocks = new List<LLPFunctionBlock>();
        private List<LLPSignalBlock> m_LLPSignalBlocks = new List<LLPSignalBlock>();
        private List<LLPInputLineBlock> m_LLPInputLineBlocks = new List<LLPInputLineBlock>();
        /// <summary>
        /// Polled by LLP_DoWork; each loaded section adds four items: first the item returned by
        /// its output value block's Init, then the three items returned by its input blocks' Init.
        /// </summary>
        private List<Item> m_LLPValues = new List<Item>();
        public  List<Item> LLPValues
        {
            get { return m_LLPValues;}
        }
        /// <summary>
        /// True for the whole constructor, including the route restoring at the end of
        /// FindLLPSignals; currentValueBlock_RemoveRoute skips SetNotUsed while it is set, and it
        /// is passed on to SetLLPSignalToInput.
        /// </summary>
        private bool m_initialising = false;
        //Store grid sizes
        private Size m_sectionsSize = new Size();        
        //LLP mode item
        private Item m_LLPModeItem;
        //BackgroundWorker component for status updating.
        private BackgroundWorker m_bgWorker;

        /// <summary>
        /// Order matters here: InitializeComponent creates diagramSurface and the toolbar buttons,
        /// which DiagramDesigner, the bindings, the icons and UpdateLLPMode all use. FindLLPSignals
        /// throws when the LLP group layout is unexpected, so construction then fails.
        /// </summary>
        public LLPView(Drive drive)
            : base(drive)
        {
            this.m_initialising = true;
            this.m_drive = drive;            
            this.InitializeComponent();
            this.m_designer = new DiagramDesigner(diagramSurface);
            this.SetLanguageBindings();
            this.SetToolbarIcons();            
            this.FindLLPSignals();
            this.m_initialising = false;
        }
        #region Background worker methods

        /// <summary>
        /// Only requests cancellation; LLP_DoWork checks the flag before each sweep, so a sweep
        /// already in progress still reads its remaining items.
        /// </summary>
        public void StopStatusPolling()
        {
            if (this.m_bgWorker != null)
            {
                this.m_bgWorker.CancelAsync();
            }
        }

        /// <summary>
        /// A running worker is left alone and no second one is started; otherwise a new worker is
        /// always created, with the view passed as its argument so LLP_DoWork can reach LLPValues.
        /// </summary>
        public void StartStatusPolling()
        {
            if (this.m_bgWorker != null)
            {
                if (this.m_bgWorker.IsBusy == true)
                {
                    return;
                }
                this.m_bgWorker = null;
            }
            //Start a background thread for reading the LLP values
            this.m_bgWorker = new BackgroundWorker();
            this.m_bgWorker.WorkerSupportsCancellation = true;
            this.m_bgWorker.DoWork += new DoWorkEventHandler(LLP_DoWork);
            this.m_bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_bgWorker_RunWorkerCompleted);
            this.m_bgWorker.RunWorkerAsync(this);
        }

        /// <summary>
        /// Clears the LLP status text however the loop ended, whether by cancellation or after a
        /// failed read.
        /// </summary>
        private void m_bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_drive.SetWorkingStatus(Drive.WorkingStatusSource.LLPControl, "", false);
        }
        #endregion

        #region Functionality

        /// <summary>
        /// Runs on the worker thread: it sleeps 100 ms and then reads every item in LLPValues,
        /// showing progress as position/count, e.g. the third of eight items shows "&lt;text&gt;
        /// 3/8". A failed read is retried once; if the retry also fails, the rest of the sweep
        /// still runs, and then the loop exits.
        /// </summary>
        private void LLP_DoWork(object sender, DoWorkEventArgs e)
        {
            LLPView llpv = e.Argument as LLPView;
            //Read values until cancelled or an error occurs
            bool errorOccured = false;
            while (this.m_bgWorker.CancellationPending == false && !errorOccured)
            {
                System.Threading.Thread.Sleep(100);

                foreach (Item item in llpv.LLPValues)
                {                   
                    m_drive.SetWorkingStatus(Drive.WorkingStatusSource.LLPControl, App.Language.GetValueFromLanguageFileByID("lang_text_dct_parameter_0018") + " " + (llpv.LLPValues.IndexOf(item) + 1) + "/" + llpv.LLPValues.Count, true);

                    if (!this.m_drive.ReadValue(item, false))
                    {
                        if (!this.m_drive.ReadValue(item, false))//Try one more time
                        {
                            // An error has occurred -> poll no more                        
                            errorOccured = true;
                        }
                    }
                }  
            }
        }
        #endregion

        #region Find LLP signals

        /// <summary>
        /// Static so it can be called without a view; returns null for a null root, otherwise
        /// whatever FindGroup returns for the fixed pair of arguments.
        /// </summary>
        public static ItemGroup GetLLPRootGroup(ItemGroup rootGroup)
        {
            if (rootGroup != null)
                return rootGroup.FindGroup(0x0004, 0x86);

            return null;
        }

        /// <summary>
        /// Throws unless the LLP group exists, has exactly one direct Item child, and every loaded
        /// child group has exactly three child groups. Sections are laid out as a staircase: each
        /// one starts where the previous one ended, both to the right (row) and below (rowHeight).
        /// After every fifth loaded section, the x position goes back to the left.
        /// </summary>
        private void FindLLPSignals()
        {
            ItemGroup rootGroup = GetLLPRootGroup(this.m_drive.RootGroup);

            if (rootGroup == null)
                throw new Exception("LLP base group not found.");

            // Get valid signals
            List<Item> signalItems = GetSignalItems();
           
            //Find LLP Mode item (Before group has been loaded)
            IList<Element> modeItems = rootGroup.Children.FindAll(e => e is Item && true);

            if (modeItems.Count != 1)
                throw new Exception("Invalid amount of mode items.");

            this.m_LLPModeItem = modeItems[0] as Item;

            //Set mode and events
            this.m_LLPModeItem.PropertyChanged += new PropertyChangedEventHandler(m_LLPModeItem_PropertyChanged);
            this.UpdateLLPMode();
            
            //Find main group and function blocks
            IList<Element> llpSections = rootGroup.Children.FindAll(e => e is ItemGroup && true);

            int sectionCount = 1;
            int functionIndex = 0;
            double row = 250;//Section width
            double rowHeight = 0;

            foreach (ItemGroup llpSection in llpSections)
            {                
                // Unloaded groups take no position, function index or section count, so numbering
                // and layout only cover loaded sections.
                if (llpSection.GroupLoadedFromDrive == false)
                    continue;
                
                //Find children (LLP Inputs)
                IList<Element> llpInputs = llpSection.Children.FindAll(e => e is ItemGroup);
                
                if (llpInputs.Count != 3)
                    throw new Exception("Invalid amount of LLP Inputs.");

                // Add lines before function block
                List<LLPInputLineBlock> inputLines = new List<LLPInputLineBlock>();

                double yOffset = rowHeight+8;
                double blockWidth = row;

                // The three lines are stacked from 8 units below the section top. Each Measure
                // with unlimited size fills DesiredSize before any layout pass. blockWidth ends as
                // the third line's width, which sets the x position of the function and signal
                // blocks.
                for (int i = 0; i < 3; i++)
                {
                    LLPInputLineBlock lineBlock = new LLPInputLineBlock();
                    lineBlock.Template = Application.Current.Resources["LLPInputLineBlockTemplate"] as ControlTemplate;
                    lineBlock.Editing += new BasicShape.EditingEventHandler(block_Editing);
                    lineBlock.SetPosition(new Point(row, yOffset));
                    lineBlock.ApplyTemplate();
                    lineBlock.Init((ItemGroup)llpInputs[i]);                    
                    inputLines.Add(lineBlock);
                    m_designer.AddShape(lineBlock);
                    lineBlock.Measure(new Size(double.MaxValue, double.MaxValue));
                    m_LLPInputLineBlocks.Add(lineBlock);
                    blockWidth = lineBlock.DesiredSize.Width;
                    yOffset += lineBlock.DesiredSize.Height;
                }                
                               
                //LLP function block
                LLPFunctionBlock functionBlock = new LLPFunctionBlock();
                functionBlock.Template = Application.Current.Resources["LLPFunctionBlockTemplate"] as ControlTemplate;
                functionBlock.Editing += new BasicShape.EditingEventHandler(block_Editing);
                functionBlock.LoadValueEvent += new LLPFunctionBlock.LoadValueDelegate(LoadValueEvent);               
                functionBlock.SetPosition(new Point(row + blockWidth, rowHeight));                
                functionBlock.ApplyTemplate();
                // The pre-increment gives 1-based numbers counted over loaded sections only; e.g.
                // if the second group is not loaded, the third group's block gets 2.
                functionBlock.Init(++functionIndex, llpSection);
                m_designer.AddShape(functionBlock);
                functionBlock.Measure(new Size(double.MaxValue, double.MaxValue));
                functionBlock.LLPInputLineBlocks = inputLines;

                //Connect lines to function block
                for (int i = 0; i < functionBlock.LLPInputLineBlocks.Count; i++)
                {
                    Nullable<double> destinationOffset = null;
                    
                    switch (i)
                    {
                        case 0:
                            destinationOffset = -5;
                            break;
                        case 1:
                            destinationOffset = 5;
                            break;
                        case 2:
                            destinationOffset = 14;
                            break;
                        default:
                            throw new NotImplementedException((i + 1) + ". input block not supported.");
                    }                    

                    m_designer.AddConnection(m_designer.CreateConnection(inputLines[i], functionBlock, 0, destinationOffset));
                }                

                //LLP Signal
                LLPSignalBlock signalBlock = new LLPSignalBlock();
                signalBlock.Template = Application.Current.Resources["LLPSignalBlockTemplate"] as ControlTemplate;
                signalBlock.Editing += new BasicShape.EditingEventHandler(block_Editing);
                // Placed at the function block's x, 10 units below its measured height.
                signalBlock.SetPosition(new Point(row + blockWidth, rowHeight + functionBlock.DesiredSize.Height + 10));
                signalBlock.LoadValueEvent += new LLPSignalBlock.LoadValueDelegate(LoadValueEvent);                
                signalBlock.ApplyTemplate();

                signalBlock.Init(llpSection);
                m_LLPSignalBlocks.Add(signalBlock);
                m_designer.AddShape(signalBlock);
                signalBlock.Measure(new Size(double.MaxValue, double.MaxValue));
                m_designer.AddConnection(m_designer.CreateConnection(functionBlock, signalBlock, 0, 0));
                
                //Current value block
                LLPCurrentValueBlock currentValue = new LLPCurrentValueBlock(20);
                currentValue.Template = Application.Current.Resources["LLPCurrentValueBlockTemplate"] as ControlTemplate;
                currentValue.Editing += new BasicShape.EditingEventHandler(block_Editing);
                currentValue.RouteTo += new LLPCurrentValueBlock.RouteToEventHandler(currentValueBlock_RouteTo);
                currentValue.RemoveRoute += new LLPCurrentValueBlock.RemoveRouteEventHandler(currentValueBlock_RemoveRoute);
                currentValue.SetPosition(new Point(row + blockWidth + signalBlock.DesiredSize.Width, rowHeight + functionBlock.DesiredSize.Height + 10));
                currentValue.ApplyTemplate();                
                signalBlock.LLPCurrentValueBlock = currentValue;
                this.m_LLPValues.Add(currentValue.Init(llpSection, m_LLPFunctionBlocks));                
                // Binding to the signal block's ActualHeight keeps both blocks the same height
                // whenever the signal block is resized.
                Binding b = new Binding();
                b.Source = signalBlock;
                b.Path = new PropertyPath("ActualHeight");
                currentValue.SetBinding(HeightProperty, b);
                this.m_designer.AddShape(currentValue);
                currentValue.Measure(new Size(double.MaxValue, double.MaxValue));
                m_designer.AddConnection(m_designer.CreateConnection(signalBlock, currentValue, 0, 0));

                // Input blocks sit in a left column at x = 0. Each value block is placed just to
                // the right of its input block, at the same y. xOffset sets where the line's data
                // connection starts: 30, 0 and -30 for inputs 1 to 3.
                for (int i = 0; i < 3; i++)
                {
                    //Last column values
                    double xOffset;

                    switch (i)
                    {
                        case 0:
                            xOffset = 30;
                            break;
                        case 1:
                            xOffset = 0;
                            break;
                        case 2:
                            xOffset = -30;
                            break;
                        default:
                            throw new NotImplementedException((i + 1) + ". input block not supported.");
                    }

                    // Input/last column blocks
                    LLPInputBlock inputBlock = new LLPInputBlock();
                    inputBlock.Template = Application.Current.Resources["LLPInputBlockTemplate"] as ControlTemplate;
                    inputBlock.Editing += new BasicShape.EditingEventHandler(block_Editing);
                    inputBlock.SetPosition(new Point(0, rowHeight));
                    inputBlock.ApplyTemplate();
                    inputBlock.ModeChanged += new LLPInputBlock.ModeChangedEventHandler(inputBlock_ModeChanged);
                    inputBlock.LoadValueEvent += new LLPInputBlock.LoadValueDelegate(LoadValueEvent);
                    // Init matches the input group against the enumeration items from
                    // GetSignalItems. The item it returns is shown by the value block and polled.
                    Item item = inputBlock.Init((ItemGroup)llpInputs[i], signalItems);
                    m_designer.AddShape(inputBlock);
                    inputBlock.Measure(new Size(double.MaxValue, double.MaxValue));

                    // Value/last column blocks
                    LLPCurrentValueBlock currentValueBlock = new LLPCurrentValueBlock();
                    currentValueBlock.Template = Application.Current.Resources["LLPCurrentValueBlockTemplate"] as ControlTemplate;
                    currentValueBlock.Editing += new BasicShape.EditingEventHandler(block_Editing);
                    currentValueBlock.SetPosition(new Point(inputBlock.DesiredSize.Width, rowHeight));
                    currentValueBlock.ApplyTemplate();
                    currentValueBlock.LLPInputLineBlock = inputLines[i];
                    currentValueBlock.Init(item);
                    this.m_LLPValues.Add(item);                   
                    inputBlock.ValueBlock = currentValueBlock;
                    Binding currValueBinding = new Binding();
                    currValueBinding.Source = inputBlock;
                    currValueBinding.Path = new PropertyPath("ActualHeight");
                    currentValueBlock.SetBinding(HeightProperty, currValueBinding);
                    this.m_designer.AddShape(currentValueBlock);
                    currentValueBlock.Measure(new Size(double.MaxValue, double.MaxValue));

                    // The connection from the input block to its value block is always added. The
                    // data connection from the input line is only stored here, and
                    // UpdateInputConnection decides whether it is shown.
                    ShapeConnectorBase syncConnection = m_designer.CreateConnection(inputBlock, currentValueBlock, 0, 0);                 
                    inputBlock.InputBlockConnectionLine = syncConnection;
                    m_designer.AddConnection(syncConnection);

                    ShapeConnectorBase dataConnection = m_designer.CreateConnection(inputLines[i], currentValueBlock, xOffset, 0);
                    inputBlock.Connection = dataConnection;
                    // This back-link lets FindFirstInputLineBlockRoutedFromID and the routing
                    // handlers reach the input block from its line.
                    inputLines[i].LLPInputBlock = inputBlock;
                    // rowHeight grows by each input block's height, so the next section's top
                    // starts below all input rows laid out so far.
                    rowHeight += inputBlock.DesiredSize.Height;
                    UpdateInputConnection(inputBlock);
                }
                //Update sizes
                row += blockWidth + functionBlock.DesiredSize.Width + currentValue.DesiredSize.Width + 10;
                rowHeight += 10;
                this.diagramSurface.Height = rowHeight;
                this.diagramSurface.Width = row;


                // sectionCount is compared before it is incremented. After the fifth section it
                // becomes 6, so row = 250 + (6/5)*7 = 257; after the tenth it becomes 11, giving
                // 264.
                if ((sectionCount++ % 5) == 0)
                {                    
                    //Update background grid width and height
                    if (!m_sectionsSizeHeightReady)
                    {
                        // Captured only once, after the fifth loaded section; with fewer than five
                        // sections, m_sectionsSize keeps its default empty size when printing.
                        this.m_sectionsSize.Height = diagramSurface.Height - 10;//Remove padding...
                        this.m_sectionsSize.Width = diagramSurface.Width;
                        this.m_sectionsSizeHeightReady = true;
                    }

                    row = 250 + ((sectionCount/5) * 7);
                }

                // Added only after this section's output value block has been initialised with the
                // list.
                m_LLPFunctionBlocks.Add(functionBlock);

            }
            
            // Connect source/signal blocks to to input blocks if needed
            this.SetInputBlocksRoutedFromSignalBlocks();
        }

        private bool m_sectionsSizeHeightReady = false;

        /// <summary>
        /// For each signal block, looks up the first input line that references the signal's item
        /// ID, and draws a route to it from the signal's output value block. Only one line per
        /// signal gets a route, even when several inputs hold the same ID.
        /// </summary>
        private void SetInputBlocksRoutedFromSignalBlocks()
        {
            foreach (LLPSignalBlock signalBlock in m_LLPSignalBlocks)
            {
                LLPInputLineBlock inputBlock = FindFirstInputLineBlockRoutedFromID(signalBlock.ValueItem.ItemID.ToString());

                if (inputBlock != null)
                {
                    this.currentValueBlock_RouteTo(signalBlock.LLPCurrentValueBlock, inputBlock);
                }
            }
        }

        private LLPInputLineBlock FindFirstInputLineBlockRoutedFromID(string ID)
        {
           
           foreach (LLPInputLineBlock inputBlock in m_LLPInputLineBlocks)
            {  
                 // Only ID and IDAndBit modes are matched. The check is exact string equality with
                 // ItemID.ToString(), and the lines are searched in the order they were laid out.
                 if(inputBlock.LLPInputBlock.Mode == InputMode.ID || inputBlock.LLPInputBlock.Mode == InputMode.IDAndBit)
                 {
                     if (ID == inputBlock.LLPInputBlock.ActualValue)
                     {
                        return inputBlock;
                     }
                 }
            }
            return null;                        
        }

        /// <summary>
        /// When Locked is false, only the direct data connection changes: it is added unless the
        /// mode is not-used, and removed otherwise. When Locked is true, that connection is left
        /// alone. Any route into the line is then removed either when the mode is not-used or when
        /// the routed signal block reports RoutedIncorrectly.
        /// </summary>
        private void UpdateInputConnection(LLPInputBlock inputBlock)
        {
            if (inputBlock.Locked == false)
            {
                if (inputBlock.ModeNotUsed == false)
                {
                    m_designer.AddConnection(inputBlock.Connection);
                }
                else
                {
                    m_designer.RemoveConnection(inputBlock.Connection);
                }

                return;
            }

            if (inputBlock.ModeNotUsed)
            {
                RemoveRoute(inputBlock.ValueBlock.LLPInputLineBlock.LLPCurrentValueBlock);
            }
            else
            {
                if (inputBlock.ValueBlock.LLPInputLineBlock.LLPCurrentValueBlock.LLPSignalBlock != null)
                {
                    if (inputBlock.ValueBlock.LLPInputLineBlock.LLPCurrentValueBlock.LLPSignalBlock.RoutedIncorrectly())
                    {
                        RemoveRoute(inputBlock.ValueBlock.LLPInputLineBlock.LLPCurrentValueBlock);
                    }
                }
            }
        }

        /// <summary>
        /// Collects the drive's enumeration and bit-enumeration items under the root group; these
        /// are the candidates passed to each input block's Init.
        /// </summary>
        private List<Item> GetSignalItems()
        {
            DriveItemComboFillerHelper diHelper = new DriveItemComboFillerHelper();
            List<Item.ItemType> types = new List<Item.ItemType>();
            types.Add(Item.ItemType.Enumeration);
            types.Add(Item.ItemType.BitEnumeration);

            return diHelper.GetItems(m_drive.RootGroup, types, true);
        }

        /// <summary>
        /// TryParse leaves i at 0 when parsing fails, so an empty or non-numeric value, like 0 or
        /// any value other than 1, disables the surface and shows it at half opacity. Only "1"
        /// enables editing.
        /// </summary>
        private void UpdateLLPMode()
        {    
            if (this.m_LLPModeItem != null)
            {
                int i = 0;
                int.TryParse(this.m_LLPModeItem.ItemValue, out i);
                
                switch (i)
                {
                    //Enabled
                    case 1:
                        btnEnableProgramming.IsChecked = true;
                        this.m_designer.DiagramSurface.IsEnabled = true;
                        this.m_designer.DiagramSurface.Opacity = 1.0;
                        break;
                    //Disabled
                    case 0:
                    default:
                        btnEnableProgramming.IsChecked = false;
                        this.m_designer.DiagramSurface.IsEnabled = false;
                        this.m_designer.DiagramSurface.Opacity = 0.5;
                        break;
                }
            }
        }
        #endregion

        #region Printing

        /// <summary>
        /// The first template is only used to get the maximum diagram size. The canvas is then
        /// split into images using m_sectionsSize and that size, and each image becomes a page
        /// labelled i of n. Any failure is rethrown as a new exception that carries only the
        /// message text.
        /// </summary>
        public void FillPrintData(ref PrintQueue printQueue, ref XPS xpsDocument, string comment, 
                                                                    string driveName, string filePath, string viewName)
        {   
            try
            {
                //Get all canvas items for printing (with print template)
                LLPTemplate template = new LLPTemplate(0, 0, comment, driveName, filePath, viewName);
                List<Image> imagelist = this.m_designer.GetCanvasAsImages(m_sectionsSize, 
                    new Size(template.GetDiagramMaxWidth(), template.GetDiagramMaxHeight()));                                               

                for (int i = 0; i < imagelist.Count; i++)
                {
                    Image img = imagelist[i] as Image;

                    template = new LLPTemplate((i + 1), imagelist.Count, comment, driveName, filePath, viewName);
                    template.AddDiagram(img);
                    xpsDocument.AddPage(printQueue, template.PageContent);
                 }
                 xpsDocument.DocumentIsReady();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to fill data to the template. " + ex.Message);
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Wraps the single item in a list so that blocks and the mode toggle share the same
        /// download path.
        /// </summary>
        private void LoadValueEvent(Item item)
        {
            List<GalbeVan.Item> items = new List<GalbeVan.Item>();
            items.Add(item);
            DownloadItemsToDrive(item.Drive, items);
        }

        //Download items from main window to drive individually
        private void DownloadItemsToDrive(Drive drive, List<GalbeVan.Item> items)
        {
            // Nothing is sent when the drive or list is null, or when the drive is offline.
            // Otherwise the items go through the drive's ParameterBrowser window in the main
            // window's WindowManager.
            if (drive == null || items == null)
                return;

            MainWindow mw = App.Current.MainWindow as MainWindow;

            // Load the items through the drive's parameter browser when online
            if (drive.IsOnline)
            {
                mw.WindowManager.DriveWindows[drive].ParameterBrowser.LoadItemsToDrive(items); 
            }
        }

        /// <summary>
        /// A mode change can add or remove the direct connection or drop a route, so the whole
        /// connection state is re-evaluated.
        /// </summary>
        private void inputBlock_ModeChanged(object sender)
        {
            LLPInputBlock inputBlock = sender as LLPInputBlock;
            this.UpdateInputConnection(inputBlock);
        }

        private void block_Editing(object sender, bool editing)
        {
            // The shape's editing flag is inverted before it is passed to the designer.
            this.m_designer.Editing(sender as BasicShape, !editing);
        }

        /// <summary>
        /// First clears any route the source already has, which may set its old input to not-used.
        /// Then it removes whatever value block was routed into the target. If the target has an
        /// input block with a data connection and the source has a signal block, the input takes
        /// the signal and its direct connection is hidden behind the new route. Finally both sides
        /// are linked and the signal is marked as routed.
        /// </summary>
        private void currentValueBlock_RouteTo(LLPCurrentValueBlock source, LLPInputLineBlock target)
        {            
            currentValueBlock_RemoveRoute(source);

            if (target.LLPCurrentValueBlock != null)
            {
                this.RemoveRoute(target.LLPCurrentValueBlock);
            }

            if (target.LLPInputBlock != null    && 
                target.LLPInputBlock.Connection != null && 
                source.LLPSignalBlock != null)
            {
                // Set input block mode to IDAndBit, ID or Bit
                target.LLPInputBlock.SetLLPSignalToInput(source.LLPSignalBlock, this.m_initialising);
                m_designer.RemoveConnection(target.LLPInputBlock.Connection);                
            }                    
            source.Connection = this.m_designer.CreateConnection(source, target, true);
            source.LLPInputLineBlock = target;
            source.LLPSignalBlock.SetRouted(true);
            target.LLPCurrentValueBlock = source;
            this.m_designer.AddConnection(source.Connection);
        }

        /// <summary>
        /// Used when the user removes a route: outside initialisation, the input fed by the route
        /// is first set to not-used, then the links and connection are cleared.
        /// </summary>
        private void currentValueBlock_RemoveRoute(LLPCurrentValueBlock source)
        {
            if (source.LLPInputLineBlock != null && source.LLPInputLineBlock.LLPInputBlock != null)
            {
                if (!this.m_initialising)
                {
                    source.LLPInputLineBlock.LLPInputBlock.SetNotUsed();
                }
            }
            this.RemoveRoute(source);
        }
        
        /// <summary>
        /// Clears the source's link, its connection and its signal's routed flag. The target line's
        /// back-link is cleared only when that line has an input block.
        /// </summary>
        private void RemoveRoute(LLPCurrentValueBlock source)
        {
            if (source.LLPInputLineBlock != null && source.LLPInputLineBlock.LLPInputBlock != null)
            {
                source.LLPInputLineBlock.LLPCurrentValueBlock = null;
            }
            source.LLPInputLineBlock = null;
            source.LLPSignalBlock.SetRouted(false);
            m_designer.RemoveConnection(source.Connection);
            source.Connection = null;            
        }

        private delegate void UpdateLLPModeDelegate();
        
        /// <summary>
        /// Raised for any property change on the mode item. BeginInvoke queues UpdateLLPMode on
        /// this view's dispatcher, so the button and surface are changed on the UI thread whichever
        /// thread raised the event.
        /// </summary>
        private void m_LLPModeItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //Update mode                        
            this.Dispatcher.BeginInvoke(new UpdateLLPModeDelegate(UpdateLLPMode));           
        }
        #endregion

        #region Support methods

        //Load icon from file and set style
        private void LoadAndStyleToolbarButton(ButtonBase btn, string file)
        {
            // When the image can't be loaded, the button keeps whatever content it already had.
            Image img = WPFTools.LoadImageFromFile(file);
            if (img != null)
            {
                img.Style = App.Current.Resources["imgToolBarStyle"] as Style;
                btn.Content = img;
            }
        }

        /// <summary>
        /// Icon paths are relative to the application's base directory. Any exception is rethrown
        /// with a prefix, which makes the constructor fail.
        /// </summary>
        private void SetToolbarIcons()
        {
            try
            {
                string exePath = AppDomain.CurrentDomain.BaseDirectory;               
                this.LoadAndStyleToolbarButton(this.btnEnableProgramming, System.IO.Path.Combine(exePath, "Images\\edit.png"));
                this.LoadAndStyleToolbarButton(this.btnPollValues, System.IO.Path.Combine(exePath, "Images\\refresh.png"));
                this.LoadAndStyleToolbarButton(this.btnDetach, System.IO.Path.Combine(exePath, "Images\\detach_attach.png"));
                this.LoadAndStyleToolbarButton(this.btnPrint, System.IO.Path.Combine(exePath, "Images\\print_preview.png"));
                this.LoadAndStyleToolbarButton(this.btnHelp, System.IO.Path.Combine(exePath, "Images\\help.png"));
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to set toolbar icons. " + ex.Message);
            }
        }

        /// <summary>
        /// Each tooltip is bound by XPath into the main window's "Language" XmlDataProvider, so it
        /// follows whatever language document that provider holds.
        /// </summary>
        private void SetLanguageBindings()
        {
            try
            {
                MainWindow mw = Application.Current.MainWindow as MainWindow;               
                this.SetLanguageBinding(this.btnDetach, FrameworkElement.ToolTipProperty, "Text[@ID='lang_text_dct_0092']");
                this.SetLanguageBinding(this.btnPrint, FrameworkElement.ToolTipProperty, "Text[@ID='lang_text_dct_monitor_0069']");
                this.SetLanguageBinding(this.btnHelp, FrameworkElement.ToolTipProperty, "Text[@ID='lang_text_dct_0052']");
                this.SetLanguageBinding(this.btnPollValues, FrameworkElement.ToolTipProperty, "Text[@ID='lang_text_dct_datalogger_0028']");
                this.SetLanguageBinding(this.btnEnableProgramming, FrameworkElement.ToolTipProperty, "Text[@ID='lang_text_dct_llp_0002']");
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to set language bindings. " + ex.Message);
            }
        }

        private void SetLanguageBinding(FrameworkElement fe, DependencyProperty dp, string xpath)
        {
            MainWindow mw = Application.Current.MainWindow as MainWindow;
            Binding b = new Binding();
            b.Source = mw.FindResource("Language") as XmlDataProvider;
            b.XPath = xpath;
            fe.SetBinding(dp, b);
        }
        #endregion

        #region LiveUsercontrolbase impelentation
        /// <summary>
        /// Closing is never refused; CloseView only requests polling to stop.
        /// </summary>
        public override bool IsClosingViewOK()
        {
            return true;
        }

        public override void CloseView()
        {
            // Cancellation is only requested, so the worker may still finish its current sweep
            // after the view closes.
            this.StopStatusPolling();
        }

        public override void ViewActivated()
        {
            // The help page is switched only while the view is attached.
            if (this.IsAttached)
            {
                App.Help.UpdatePage(DCT.Help.HelpManager.HelpPages.LLP);
            }
        }
        #endregion

        #region View functions

        public override void CopyViewToClipboard()
        {
            // Renders at 96 dpi, with the surface's actual size truncated to whole pixels; e.g. a
            // width of 1234.6 gives a bitmap 1234 pixels wide.
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)diagramSurface.ActualWidth, (int)diagramSurface.ActualHeight,
                96, 96, PixelFormats.Default);
            bmp.Render(diagramSurface);

            Clipboard.SetDataObject(new DataObject(DataFormats.Bitmap, bmp));
        }

        public override bool CopyViewToClipboard_CanExecute()
        {

            return true;
        }
        #endregion

        #region Command handlers

        /// <summary>
        /// The button's checked state is kept equal to the worker's busy state by
        /// OnPollValuesCanExecute, so a checked button means polling is running and is stopped.
        /// </summary>
        private void OnPollValues(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.btnPollValues.IsChecked.Value == true)
            {
                this.StopStatusPolling();
            }
            else
            {
                this.StartStatusPolling();
            }
        }

        /// <summary>
        /// Polling is allowed only for a real drive that is online. For real drives, the button's
        /// checked state is also synced with the worker each time this is queried; for other drive
        /// types, the command is disabled and the checked state is not touched.
        /// </summary>
        private void OnPollValuesCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {   
            bool result = false;

            if (m_drive.DriveProperties.Type == DriveProperties.DriveType.Real)
            {
                result = true;

                if (this.m_drive.IsOnline)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }

                if (this.m_bgWorker != null && this.m_bgWorker.IsBusy)
                {
                    this.btnPollValues.IsChecked = true;
                }
                else
                {
                    this.btnPollValues.IsChecked = false;
                }
            }

            e.CanExecute = result;
            e.Handled = true;
        }

        /// <summary>
        /// Only "0" and "1" are toggled, and each toggle is sent to the drive. For any other value,
        /// nothing is sent, but UpdateLLPMode still runs and shows the surface as disabled.
        /// </summary>
        private void EnableProgrammingExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Toggle the LLP mode
            if (this.m_LLPModeItem != null)
            {
                if (this.m_LLPModeItem.ItemValue == (0).ToString())
                {
                    this.m_LLPModeItem.ItemValue = (1).ToString();
                    this.LoadValueEvent(this.m_LLPModeItem);
                }
                else if (this.m_LLPModeItem.ItemValue == (1).ToString())
                {
                    this.m_LLPModeItem.ItemValue = (0).ToString();
                    this.LoadValueEvent(this.m_LLPModeItem);
                }         
                UpdateLLPMode();
            }            
        }        

        private void EnableProgrammingCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always executable; whether editing is possible depends on the mode item through
            // UpdateLLPMode.
            e.CanExecute = true;
            e.Handled = true;
        }        
        #endregion
    }
}
