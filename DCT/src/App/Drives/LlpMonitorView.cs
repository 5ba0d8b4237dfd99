using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Printing;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalbeVan;
namespace App.Drives
{
	public partial class LlpMonitorView : LiveUserControlBase
	{
		private ICommand _stopCommand;
		private ICommand _startCommand;
		private ICommand _pollValuesCommand;
		private ICommand _helpCommand;
		private List<BlockControl> blockControls;
		private List<BitItemControl> bitItemControls;
		private List<ItemGroupControl> itemGroupControls;
		private DiagramLayout diagramLayout;
		private bool initialized;
		private Size firstRowSize;
		private bool firstRowSizeSet;
		private Item m_LLPModeItem;
		private BackgroundWorker m_bgWorker;
		private List<Item> llpValues;
		private LayoutGroup layoutGroup;
		public ICommand StopCommand
		{
			get
			{
				ICommand result = this._stopCommand;
				if (result == null)
				{
					result = (this._stopCommand = new RelayCommand(new Action<object>(this.ExecuteStop), new Predicate<object>(this.CanExecuteStop)));
				}
				return result;
			}
		}
		public ICommand StartCommand
		{
			get
			{
				ICommand result = this._startCommand;
				if (result == null)
				{
					result = (this._startCommand = new RelayCommand(new Action<object>(this.ExecuteStart), new Predicate<object>(this.CanExecuteStart)));
				}
				return result;
			}
		}
		public ICommand PollValuesCommand
		{
			get
			{
				ICommand result = this._pollValuesCommand;
				if (result == null)
				{
					result = (this._pollValuesCommand = new RelayCommand(new Action<object>(this.ExecutePollValues), new Predicate<object>(this.CanExecutePollValues)));
				}
				return result;
			}
		}
		public ICommand HelpCommand
		{
			get
			{
				ICommand result = this._helpCommand;
				if (result == null)
				{
					result = (this._helpCommand = new RelayCommand(new Action<object>(this.ExecuteHelp), new Predicate<object>(this.CanExecuteHelp)));
				}
				return result;
			}
		}
		public List<Item> LLPValues
		{
			get
			{
				return this.llpValues;
			}
		}
		public LlpMonitorView(Drive drive) : base((DriveKey)drive)
		{
			this.blockControls = new List<BlockControl>();
			this.bitItemControls = new List<BitItemControl>();
			this.itemGroupControls = new List<ItemGroupControl>();
			this.llpValues = new List<Item>();
			// The toolbar buttons in the XAML bind to StartCommand, StopCommand, HelpCommand and
			// PollValuesCommand, so the view has to be its own DataContext for those bindings to
			// resolve.
			this.DataContext = this;
			// The initialized flag is set before the diagram is built and set again afterwards.
			// ConnectSignal and OnSignalDisconnected read it, so signal hookups made during the
			// build can be handled differently from those the user makes later.
			this.initialized = ConstantPool.ReadInt32(18068) != 0;
			base.drive = drive;
			this.InitializeView();
			this.initialized = ConstantPool.ReadInt32(18072) != 0;
			AutomationProperties.SetName(this, "LLPDialog");
		}
		/// <summary>
		/// CancelAsync only asks the worker to stop. LLP_DoWork checks for cancellation at the top
		/// of each pass, so the pass in progress still reads all of its items first.
		/// </summary>
		public void StopPolling()
		{
			if (this.m_bgWorker != null)
			{
				this.m_bgWorker.CancelAsync();
			}
		}
		/// <summary>
		/// If a worker is still busy this returns without doing anything, so there is never more
		/// than one polling loop. A finished worker is dropped and a fresh one is created, because
		/// a BackgroundWorker runs only one job at a time.
		/// </summary>
		public void StartPolling()
		{
			if (this.m_bgWorker != null)
			{
				if (this.m_bgWorker.IsBusy)
				{
					return;
				}
				this.m_bgWorker = null;
			}
			this.m_bgWorker = new BackgroundWorker();
			this.m_bgWorker.WorkerSupportsCancellation = ConstantPool.ReadInt32(17216) != 0;
			this.m_bgWorker.DoWork += this.LLP_DoWork;
			this.m_bgWorker.RunWorkerCompleted += this.m_bgWorker_RunWorkerCompleted;
			// The view passes itself as the argument. LLP_DoWork reads the item list from that
			// argument and uses this.drive for the reads.
			this.m_bgWorker.RunWorkerAsync(this);
		}
		/// <summary>
		/// This runs when the loop ends, whether it was cancelled or a read failed, and resets the
		/// drive status line that LLP_DoWork kept filling with progress text.
		/// </summary>
		private void m_bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			this.drive.SendCommand(Drive.DriveCommand.ResetStatus, "", ConstantPool.ReadInt32(17224) != 0);
		}
		/// <summary>
		/// This is the polling loop and it runs on the worker thread. Each pass sleeps first and
		/// then reads every item in LLPValues in list order, reporting "reading n/count" as it
		/// goes.
		/// </summary>
		private void LLP_DoWork(object sender, DoWorkEventArgs e)
		{
			LlpMonitorView view = e.Argument as LlpMonitorView;
			bool stop = ConstantPool.ReadInt32(17228) != 0;
			while (!this.m_bgWorker.CancellationPending && !stop)
			{
				Thread.Sleep(ConstantPool.ReadInt32(17232));
				foreach (Item item in view.LLPValues)
				{
					this.drive.SendCommand(Drive.DriveCommand.UpdateStatus, string.Concat(new object[]
					{
						AppHost.Localizer.Translate("DCTDLGSTATUS_READING"),
						" ",
						view.LLPValues.IndexOf(item) + ConstantPool.ReadInt32(17256),
						"/",
						view.LLPValues.Count
					}), ConstantPool.ReadInt32(17268) != 0);
					// A failed read is retried once with a different flag. The stop flag is
					// changed only when both attempts fail, and even then the foreach finishes the
					// current pass before the while test sees it.
					if (!this.drive.ReadItem(item, ConstantPool.ReadInt32(17272) != 0))
					{
						if (!this.drive.ReadItem(item, ConstantPool.ReadInt32(17276) != 0))
						{
							stop = ConstantPool.ReadInt32(17280) != 0;
						}
					}
				}
			}
		}
		/// <summary>
		/// InitializeComponent has to run first, because the canvas, buttons and status controls it
		/// creates are used by every later step. The canvas size set here is the starting size that
		/// BuildNetworks then grows.
		/// </summary>
		private void InitializeView()
		{
			this.InitializeComponent();
			this.diagramCanvas.Width = ConstantPool.ReadDouble(17284);
			this.diagramCanvas.Height = ConstantPool.ReadDouble(17292);
			this.diagramLayout = new DiagramLayout(this.diagramCanvas);
			this.SetToolTips();
			this.SetButtonImages();
			this.BuildDiagram();
		}
		/// <summary>
		/// A null group gives back null instead of throwing. Callers turn that null into an
		/// "Internal Error" exception.
		/// </summary>
		public static ItemGroup CopyGroup(ItemGroup group)
		{
			if (group != null)
			{
				return group.Clone();
			}
			return null;
		}
		private void BuildDiagram()
		{
			this.BuildNetworks();
		}
		/// <summary>
		/// This builds one GroupBlock per logic group that was loaded from the drive and lays them
		/// out as NetworkCanvas networks stacked down the canvas. It works on a clone of the root
		/// group, so the diagram's items are not the drive's own item objects.
		/// </summary>
		private void BuildNetworks()
		{
			List<GroupBlock> groupBlocks = new List<GroupBlock>();
			ItemGroup rootCopy = LlpMonitorView.CopyGroup(this.drive.RootGroup);
			if (rootCopy == null)
			{
				throw new Exception("Internal Error");
			}
			// The candidate items are collected from the live root group, not from the clone.
			List<Item> pollItems = this.CollectLlpItems();
			// The mode item is found by position among the root's direct Item children. The exact
			// count is checked first, so a drive with a different shape fails loudly instead of
			// binding the wrong item.
			IList<Element> modeItems = rootCopy.Children.FindAll((Element element) => element is Item);
			if (modeItems.Count != ConstantPool.ReadInt32(17300))
			{
				throw new Exception("LLP Mode Not Found!");
			}
			this.m_LLPModeItem = (modeItems[ConstantPool.ReadInt32(17304)] as Item);
			this.m_LLPModeItem.PropertyChanged += this.m_LLPModeItem_PropertyChanged;
			// Groups whose GroupLoadedFromDrive flag is false are skipped entirely. They get no
			// block, they use no block number and they are not polled.
			IList<Element> groups = rootCopy.Children.FindAll((Element element) => element is ItemGroup);
			int blockNumber = ConstantPool.ReadInt32(17308);
			int inputNumber = ConstantPool.ReadInt32(17312);
			foreach (ItemGroup group in from ItemGroup c in groups
			where c.GroupLoadedFromDrive
			select c)
			{
				// Each input editor is bound to the parameter group at the same position, so this
				// count has to match the number of editors the loop below creates.
				IList<Element> parameterGroups = group.Children.FindAll((Element element) => element is ItemGroup);
				if (parameterGroups.Count != ConstantPool.ReadInt32(17316))
				{
					throw new Exception("Internal Error Reading LLP Parameters!");
				}
				ValueLinkControl outputBlock = new ValueLinkControl(AppHost.Localizer.Translate("DCTDIT_GROUPTITLE_OUTPUT BLOCK") + " " + blockNumber);
				outputBlock.Name = "LLPOUTPUTBLOCK" + blockNumber;
				outputBlock.ItemChanged += this.OnItemChanged;
				List<InputBlock> inputBlocks = new List<InputBlock>();
				for (byte b = (byte)ConstantPool.ReadInt32(17320); b < ConstantPool.ReadInt32(17332); b = (byte)(b + ConstantPool.ReadInt32(17328)))
				{
					ItemEditorControl editor = new ItemEditorControl((byte)(b + ConstantPool.ReadInt32(17324)));
					// The name joins the two numbers as text with no separator, for example input
					// number 1 and b = 2 give "LLPINPUTBLOCK12".
					editor.Name = "LLPINPUTBLOCK" + inputNumber + (int)b;
					editor.ItemChanged += this.OnItemChanged;
					inputBlocks.Add(editor);
				}
				groupBlocks.Add(new GroupBlock((byte)blockNumber, outputBlock, inputBlocks));
				foreach (InputBlock inputBlock in inputBlocks)
				{
					// Each input block's index in inputBlocks picks its parameter group. The poll
					// list therefore receives this group's input items in order and then its
					// output item, and the polling worker reads them in that order.
					this.llpValues.Add(((ItemEditorControl)inputBlock).Bind((ItemGroup)parameterGroups[inputBlocks.IndexOf(inputBlock)], pollItems));
				}
				this.llpValues.Add(outputBlock.BindItems(blockNumber, group));
				inputNumber += ConstantPool.ReadInt32(17336);
				blockNumber += ConstantPool.ReadInt32(17340);
			}
			// The first argument is the final block number divided by a constant, after the loop
			// has moved blockNumber past the last group.
			this.layoutGroup = new LayoutGroup((byte)(blockNumber / ConstantPool.ReadInt32(17344)), (byte)ConstantPool.ReadInt32(17348), groupBlocks, new LayoutObserver());
			// Drive comments are given to the networks in order, one each, for as long as there
			// are comments. Networks beyond the end of the comment list keep their default comment
			// text.
			int commentIndex = ConstantPool.ReadInt32(17352);
			foreach (NetworkCanvas network in this.layoutGroup.Networks)
			{
				if (this.drive.Comments != null)
				{
					if (this.drive.Comments.Count > commentIndex)
					{
						network.NetworkCommentTextValue = this.drive.Comments[commentIndex];
						commentIndex += ConstantPool.ReadInt32(17356);
					}
				}
				network.PropertyChanged += this.canvas_PropertyChanged;
				Canvas canvas = new Canvas();
				canvas.Children.Add(network);
				this.diagramCanvas.Children.Add(canvas);
				// Each network is placed at the canvas's current height, and then the height grows
				// by that network's height. This stacks the networks vertically with no overlap.
				// The width is reset from each network in turn.
				Canvas.SetTop(canvas, this.diagramCanvas.Height);
				this.diagramCanvas.Width = network.Width + ConstantPool.ReadDouble(17360);
				this.diagramCanvas.Height += network.Height;
			}
			// Input values are refreshed only after every network exists, so each editor's first
			// display uses the fully bound item.
			foreach (GroupBlock groupBlock in groupBlocks)
			{
				foreach (InputBlock inputBlock in groupBlock.InputBlocks)
				{
					((ItemEditorControl)inputBlock).RefreshValue();
				}
			}
			// The mode item was subscribed to above. This call applies its current value once,
			// because no change event has fired yet.
			this.UpdateModeDisplay();
		}
		/// <summary>
		/// Any change to a network's IsModified rebuilds the whole comment list from all networks
		/// in order. This keeps drive.Comments the same length as, and in the same order as, the
		/// networks.
		/// </summary>
		private void canvas_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsModified")
			{
				List<string> list = new List<string>();
				foreach (NetworkCanvas network in this.layoutGroup.Networks)
				{
					list.Add(network.NetworkCommentTextValue);
				}
				this.drive.Comments = list;
				// The file-modified flag is set only for one drive type.
				if ((int)this.drive.DriveProperties.Type == ConstantPool.ReadInt32(17368))
				{
					this.drive.DriveProperties.FileModified = ConstantPool.ReadInt32(17372) != 0;
				}
			}
		}
		/// <summary>
		/// This is the older block-by-block layout. It places controls directly on diagramLayout by
		/// absolute position and tracks the running left and top coordinates itself.
		/// </summary>
		private void BuildBlockDiagram()
		{
			ItemGroup rootCopy = LlpMonitorView.CopyGroup(this.drive.RootGroup);
			if (rootCopy == null)
			{
				throw new Exception("Internal Error");
			}
			List<Item> pollItems = this.CollectLlpItems();
			IList<Element> modeItems = rootCopy.Children.FindAll((Element element) => element is Item);
			if (modeItems.Count != ConstantPool.ReadInt32(17376))
			{
				throw new Exception("LLP Mode Not Found!");
			}
			this.m_LLPModeItem = (modeItems[ConstantPool.ReadInt32(17380)] as Item);
			this.m_LLPModeItem.PropertyChanged += this.m_LLPModeItem_PropertyChanged;
			this.UpdateModeDisplay();
			IList<Element> groups = rootCopy.Children.FindAll((Element element) => element is ItemGroup);
			int rowCounter = ConstantPool.ReadInt32(17384);
			int signIndex = ConstantPool.ReadInt32(17388);
			int groupIndex = ConstantPool.ReadInt32(17392);
			double left = ConstantPool.ReadDouble(17396);
			double top = ConstantPool.ReadDouble(17404);
			foreach (ItemGroup group in from ItemGroup c in groups
			where c.GroupLoadedFromDrive
			select c)
			{
				IList<Element> parameterGroups = group.Children.FindAll((Element element) => element is ItemGroup);
				if (parameterGroups.Count != ConstantPool.ReadInt32(17412))
				{
					throw new Exception("Internal Error Reading LLP Parameters!");
				}
				List<ItemGroupControl> lines = new List<ItemGroupControl>();
				double lineTop = top + ConstantPool.ReadDouble(17416);
				double lineWidth = left;
				// Input lines are stacked down from just below the group's top. lineWidth ends up
				// as the width of the last line measured, and that width is then used to place
				// everything to the right.
				for (int i = ConstantPool.ReadInt32(17424); i < ConstantPool.ReadInt32(17448); i += ConstantPool.ReadInt32(17444))
				{
					ItemGroupControl line = new ItemGroupControl();
					line.Template = (Application.Current.Resources["nemStatLLPLine"] as ControlTemplate);
					line.Clicked += new BlockControlBase.ClickHandler(this.OnBlockClicked);
					line.SetPosition(new Point(left, lineTop));
					line.ApplyTemplate();
					line.ShowGroupName((ItemGroup)parameterGroups[i]);
					lines.Add(line);
					this.diagramLayout.AddBlock(line);
					// Controls are measured before their DesiredSize is read. The block after each
					// one is positioned from that size.
					line.Measure(new Size(ConstantPool.ReadDouble(17428), ConstantPool.ReadDouble(17436)));
					this.itemGroupControls.Add(line);
					lineWidth = line.DesiredSize.Width;
					lineTop += line.DesiredSize.Height;
				}
				BlockControl inputGroup = new BlockControl();
				inputGroup.Name = "LLPOUTPUTBLOCK" + groupIndex;
				inputGroup.Template = (Application.Current.Resources["nemStatLLPInput"] as ControlTemplate);
				inputGroup.Clicked += new BlockControlBase.ClickHandler(this.OnBlockClicked);
				inputGroup.ItemChanged += this.OnItemChanged;
				inputGroup.SetPosition(new Point(left + lineWidth, top));
				inputGroup.ApplyTemplate();
				// The pre-increment inside the argument means the first group is passed groupIndex
				// plus the step, not the starting value.
				inputGroup.UpdateBlock(groupIndex += ConstantPool.ReadInt32(17452), group);
				this.diagramLayout.AddBlock(inputGroup);
				inputGroup.Measure(new Size(ConstantPool.ReadDouble(17456), ConstantPool.ReadDouble(17464)));
				inputGroup.LLPInputLineBlocks = lines;
				// Only line indexes 0 to 2 have a connection offset. Any further line throws
				// NotImplementedException, so a group can have at most three input lines.
				for (int j = ConstantPool.ReadInt32(17472); j < inputGroup.LLPInputLineBlocks.Count; j += ConstantPool.ReadInt32(17516))
				{
					double? lineOffset;
					switch (j)
					{
					case 0:
						lineOffset = new double?(ConstantPool.ReadDouble(17476));
						break;
					case 1:
						lineOffset = new double?(ConstantPool.ReadDouble(17484));
						break;
					case 2:
						lineOffset = new double?(ConstantPool.ReadDouble(17492));
						break;
					default:
						throw new NotImplementedException((j + ConstantPool.ReadInt32(17500)).ToString() + StringPool.ReadString(67422));
					}
					this.diagramLayout.AddConnection(this.diagramLayout.CreateConnection(lines[j], inputGroup, ConstantPool.ReadDouble(17504), lineOffset, ConstantPool.ReadInt32(17512) != 0));
				}
				BitItemControl signBlock = new BitItemControl();
				signBlock.Name = "LLP_SIGNBLOCK" + signIndex;
				signBlock.Template = (Application.Current.Resources["nemStatLLPSign"] as ControlTemplate);
				signBlock.Clicked += new BlockControlBase.ClickHandler(this.OnBlockClicked);
				signBlock.SetPosition(new Point(left + lineWidth + inputGroup.DesiredSize.Width + ConstantPool.ReadDouble(17520), top));
				signBlock.ItemChanged += this.OnItemChanged;
				signBlock.ApplyTemplate();
				signBlock.LoadItems(group);
				this.bitItemControls.Add(signBlock);
				this.diagramLayout.AddBlock(signBlock);
				signBlock.Measure(new Size(ConstantPool.ReadDouble(17528), ConstantPool.ReadDouble(17536)));
				// Signals flow from the input group to the sign block and then to the value block.
				// Each connection is created only after both of its ends have been measured.
				this.diagramLayout.AddConnection(this.diagramLayout.CreateConnection(inputGroup, signBlock, ConstantPool.ReadDouble(17544), new double?(ConstantPool.ReadDouble(17552)), ConstantPool.ReadInt32(17560) != 0));
				SignalBlock valueBlock = new SignalBlock(ConstantPool.ReadDouble(17564));
				valueBlock.Template = (Application.Current.Resources["nemStatLLPValue"] as ControlTemplate);
				valueBlock.Clicked += new BlockControlBase.ClickHandler(this.OnBlockClicked);
				valueBlock.Connected += this.ConnectSignal;
				valueBlock.Disconnected += this.OnSignalDisconnected;
				valueBlock.SetPosition(new Point(left + lineWidth + signBlock.DesiredSize.Width + inputGroup.DesiredSize.Width + ConstantPool.ReadDouble(17572), top + ConstantPool.ReadDouble(17580)));
				valueBlock.ApplyTemplate();
				signBlock.SignalBlock = valueBlock;
				this.llpValues.Add(valueBlock.Bind(group, this.blockControls));
				Binding binding = new Binding();
				binding.Source = signBlock;
				// The value block's height follows the sign block's SignBlockHeight through a
				// binding, so the two stay the same height when the sign block resizes.
				binding.Path = new PropertyPath("SignBlockHeight", new object[ConstantPool.ReadInt32(17588)]);
				valueBlock.SetBinding(FrameworkElement.HeightProperty, binding);
				this.diagramLayout.AddBlock(valueBlock);
				valueBlock.Measure(new Size(ConstantPool.ReadDouble(17592), ConstantPool.ReadDouble(17600)));
				this.diagramLayout.AddConnection(this.diagramLayout.CreateConnection(signBlock, valueBlock, ConstantPool.ReadDouble(17608), new double?(ConstantPool.ReadDouble(17616)), ConstantPool.ReadInt32(17624) != 0));
				// Input rows have fixed signal offsets only for k from 0 to 2, which matches the
				// limit on line connections above. Each row's parameter group is taken by the same
				// index k.
				for (int k = ConstantPool.ReadInt32(17628); k < ConstantPool.ReadInt32(17748); k += ConstantPool.ReadInt32(17744))
				{
					double signalOffset;
					switch (k)
					{
					case 0:
						signalOffset = ConstantPool.ReadDouble(17632);
						break;
					case 1:
						signalOffset = ConstantPool.ReadDouble(17640);
						break;
					case 2:
						signalOffset = ConstantPool.ReadDouble(17648);
						break;
					default:
						throw new NotImplementedException((k + ConstantPool.ReadInt32(17656)).ToString() + StringPool.ReadString(67422));
					}
					InputLineBlock inputBlock = new InputLineBlock();
					inputBlock.Name = "LLPINPUTBLOCK" + signIndex + k;
					inputBlock.Template = (Application.Current.Resources["nemStatLLPRead"] as ControlTemplate);
					inputBlock.Clicked += new BlockControlBase.ClickHandler(this.OnBlockClicked);
					inputBlock.SetPosition(new Point(ConstantPool.ReadDouble(17660), top));
					inputBlock.ApplyTemplate();
					inputBlock.InputChanged += this.OnInputChanged;
					inputBlock.ItemChanged += this.OnItemChanged;
					Item item = inputBlock.Bind((ItemGroup)parameterGroups[k], pollItems);
					this.diagramLayout.AddBlock(inputBlock);
					inputBlock.Measure(new Size(ConstantPool.ReadDouble(17668), ConstantPool.ReadDouble(17676)));
					SignalBlock readBlock = new SignalBlock();
					readBlock.Template = (Application.Current.Resources["nemStatLLPValue"] as ControlTemplate);
					readBlock.Clicked += new BlockControlBase.ClickHandler(this.OnBlockClicked);
					readBlock.SetPosition(new Point(inputBlock.DesiredSize.Width, top));
					readBlock.ApplyTemplate();
					readBlock.LLPInputLineBlock = lines[k];
					readBlock.Bind(item);
					this.llpValues.Add(item);
					inputBlock.ValueBlock = readBlock;
					Binding binding2 = new Binding();
					binding2.Source = inputBlock;
					binding2.Path = new PropertyPath("SignBlockHeight", new object[ConstantPool.ReadInt32(17684)]);
					readBlock.SetBinding(FrameworkElement.HeightProperty, binding2);
					this.diagramLayout.AddBlock(readBlock);
					readBlock.Measure(new Size(ConstantPool.ReadDouble(17688), ConstantPool.ReadDouble(17696)));
					ConnectionLine connection = this.diagramLayout.CreateConnection(inputBlock, readBlock, ConstantPool.ReadDouble(17704), new double?(ConstantPool.ReadDouble(17712)), ConstantPool.ReadInt32(17720) != 0);
					inputBlock.InputBlockConnectionLine = connection;
					this.diagramLayout.AddConnection(connection);
					// This line-to-read-block connection is stored but not added here.
					// UpdateInputConnection decides whether it is drawn, based on the input's
					// active and latched state.
					ConnectionLine connection2 = this.diagramLayout.CreateConnection(lines[k], readBlock, signalOffset, new double?(ConstantPool.ReadDouble(17724)), ConstantPool.ReadInt32(17732) != 0);
					inputBlock.SignalConnectionLine = connection2;
					lines[k].LLPInputBlock = inputBlock;
					// The top position grows with each input row, so the next row and the next
					// group start below this one.
					top += inputBlock.DesiredSize.Height + ConstantPool.ReadDouble(17736);
					this.UpdateInputConnection(inputBlock);
				}
				signIndex += ConstantPool.ReadInt32(17752);
				left += lineWidth + inputGroup.DesiredSize.Width + valueBlock.DesiredSize.Width + ConstantPool.ReadDouble(17756);
				top += ConstantPool.ReadDouble(17764);
				this.diagramCanvas.Height = top;
				this.diagramCanvas.Width += lineWidth + signBlock.DesiredSize.Width + inputGroup.DesiredSize.Width + valueBlock.DesiredSize.Width + ConstantPool.ReadDouble(17772);
				// After a set number of groups, left is reset to a column offset worked out from
				// the row count, so the groups wrap.
				int row = rowCounter;
				rowCounter = row + ConstantPool.ReadInt32(17780);
				if (row % ConstantPool.ReadInt32(17784) == 0)
				{
					// The size of the first row is captured once, when the first wrap happens.
					if (!this.firstRowSizeSet)
					{
						this.firstRowSize.Height = this.diagramCanvas.Height - ConstantPool.ReadDouble(17788);
						this.firstRowSize.Width = this.diagramCanvas.Width;
						this.firstRowSizeSet = ConstantPool.ReadInt32(17796) != 0;
					}
					left = ConstantPool.ReadInt32(17800) + rowCounter / ConstantPool.ReadInt32(17804) * ConstantPool.ReadInt32(17808);
				}
				this.blockControls.Add(inputGroup);
			}
			this.ConnectSignals();
		}
		/// <summary>
		/// Each sign block is connected to the input line that reads its signal, matched by the ID
		/// of the sign block's value item. Signals with no matching line stay unconnected.
		/// </summary>
		private void ConnectSignals()
		{
			foreach (BitItemControl bitItem in this.bitItemControls)
			{
				ItemGroupControl line = this.FindLineBlock(bitItem.ValueItem.ItemID.ToString());
				if (line != null)
				{
					this.ConnectSignal(bitItem.SignalBlock, line);
				}
			}
		}
		/// <summary>
		/// Only lines whose input block is set to CIRCLE or OUTPUT_SIGNAL can take a signal, and
		/// the first match in list order wins. Every line must have LLPInputBlock set before this
		/// runs.
		/// </summary>
		private ItemGroupControl FindLineBlock(string signalId)
		{
			foreach (ItemGroupControl line in this.itemGroupControls)
			{
				if (line.LLPInputBlock.BlockConfig != LLP_BLOCK_CONFIG.CIRCLE)
				{
					if (line.LLPInputBlock.BlockConfig != LLP_BLOCK_CONFIG.OUTPUT_SIGNAL)
					{
						continue;
					}
				}
				if (signalId == line.LLPInputBlock.SignalId)
				{
					return line;
				}
			}
			return null;
		}
		/// <summary>
		/// An inactive input that is not latched shows its signal connection line, and an inactive
		/// latched input hides it. An active latched input always drops the connected signal. An
		/// active input that is not latched drops it only when the signal block reports a value
		/// match.
		/// </summary>
		private void UpdateInputConnection(InputLineBlock inputBlock)
		{
			if (!inputBlock.IsActive)
			{
				if (!inputBlock.IsLatched)
				{
					this.diagramLayout.AddConnection(inputBlock.SignalConnectionLine);
					return;
				}
				this.diagramLayout.RemoveConnection(inputBlock.SignalConnectionLine);
				return;
			}
			else
			{
				if (inputBlock.IsLatched)
				{
					this.DisconnectSignal(inputBlock.ValueBlock.LLPInputLineBlock.SignalBlock);
					return;
				}
				if (inputBlock.ValueBlock.LLPInputLineBlock.SignalBlock.LLPSignalBlock != null)
				{
					if (inputBlock.ValueBlock.LLPInputLineBlock.SignalBlock.LLPSignalBlock.IsValueMatch())
					{
						this.DisconnectSignal(inputBlock.ValueBlock.LLPInputLineBlock.SignalBlock);
					}
				}
				return;
			}
		}
		/// <summary>
		/// Read and write items are collected together. The list this returns is what input blocks
		/// bind against.
		/// </summary>
		private List<Item> CollectLlpItems()
		{
			ItemComboBoxPopulator populator = new ItemComboBoxPopulator();
			List<Item.ItemKind> list = new List<Item.ItemKind>();
			list.Add(Item.ItemKind.Read);
			list.Add(Item.ItemKind.Write);
			return populator.CollectItems(this.drive.RootGroup, list, ConstantPool.ReadInt32(17828) != 0);
		}
		/// <summary>
		/// Mode 1 applies one set of surface, opacity, edit and progress settings. Every other
		/// value, including text that does not parse (TryParse leaves 0), gets the other set.
		/// </summary>
		private void UpdateModeDisplay()
		{
			if (this.m_LLPModeItem != null)
			{
				int mode = ConstantPool.ReadInt32(17832);
				int.TryParse(this.m_LLPModeItem.ItemValue, out mode);
				switch (mode)
				{
				case 1:
					this.diagramLayout.DiagramSurface.IsEnabled = ConstantPool.ReadInt32(17836) != 0;
					this.diagramLayout.DiagramSurface.Opacity = ConstantPool.ReadDouble(17840);
					this.layoutGroup.IsEditable = ConstantPool.ReadInt32(17848) != 0;
					this.statusText.Text = AppHost.Localizer.Translate("DCTDLGSTATUS_POLLING");
					this.progressBar.IsIndeterminate = ConstantPool.ReadInt32(17852) != 0;
					return;
				case 0:
					break;
				}
				this.diagramLayout.DiagramSurface.IsEnabled = ConstantPool.ReadInt32(17856) != 0;
				this.diagramLayout.DiagramSurface.Opacity = ConstantPool.ReadDouble(17860);
				this.layoutGroup.IsEditable = ConstantPool.ReadInt32(17868) != 0;
				this.statusText.Text = AppHost.Localizer.Translate("DCTDLGSTATUS_TRENDING");
				// The progress bar is changed in the non-1 branch only when the drive is online
				// and in one particular drive mode.
				if (this.drive.IsOnline)
				{
					if (this.drive.Mode == ConstantPool.ReadInt32(17872))
					{
						this.progressBar.IsIndeterminate = ConstantPool.ReadInt32(17876) != 0;
					}
				}
			}
		}
		/// <summary>
		/// The old layout is released and the canvas is cleared before rebuilding. Without this,
		/// InitializeView would stack a second copy of the networks under the first.
		/// </summary>
		public void Reload()
		{
			this.layoutGroup.Release();
			this.diagramCanvas.Children.Clear();
			this.initialized = ConstantPool.ReadInt32(17880) != 0;
			this.InitializeView();
			this.initialized = ConstantPool.ReadInt32(17884) != 0;
		}
		/// <summary>
		/// Each network image is printed on its own page, numbered from i plus an offset out of the
		/// total image count. The page built before the loop is replaced on every pass. Any failure
		/// is rethrown with the original message appended.
		/// </summary>
		public void PrintDiagram(ref PrintQueue printQueue, ref PrintQueueHolder printWriter, string headerText, string driveName, string fileName, string dateText)
		{
			try
			{
				PrintPage page = new PrintPage(ConstantPool.ReadInt32(17888), ConstantPool.ReadInt32(17892), headerText, driveName, fileName, dateText);
				List<Image> images = this.CaptureBlockImages();
				for (int i = ConstantPool.ReadInt32(17896); i < images.Count; i += ConstantPool.ReadInt32(17904))
				{
					Image image = images[i];
					page = new PrintPage(i + ConstantPool.ReadInt32(17900), images.Count, headerText, driveName, fileName, dateText);
					page.AddImage(image);
					printWriter.AddPage(printQueue, page.Page);
				}
				printWriter.Complete();
			}
			catch (Exception ex)
			{
				throw new Exception("ERROR CREATING CAPTURE LLP IMAGE" + ex.Message);
			}
		}
		public List<Image> CaptureBlockImages()
		{
			List<Image> list = new List<Image>();
			foreach (NetworkCanvas network in this.layoutGroup.Networks)
			{
				list.Add(ImageLoader.CaptureVisual(network, ConstantPool.ReadDouble(17908), ConstantPool.ReadDouble(17916)));
			}
			return list;
		}
		/// <summary>
		/// An edited item is polled straight away on its own.
		/// </summary>
		private void OnItemChanged(Item item)
		{
			List<Item> list = new List<Item>();
			list.Add(item);
			this.PollItems(item.Drive, list);
			Console.WriteLine(string.Concat(new string[]
			{
				"Item_Modified Event Fired: ",
				item.ItemName,
				" New Value: ",
				item.ItemFormattedValue,
				" Polling..."
			}));
		}
		/// <summary>
		/// This does nothing when offline or when given nulls. When online, the main window must be
		/// a MainWindow3 and must have a window entry for this drive.
		/// </summary>
		private void PollItems(Drive drive, List<Item> items)
		{
			if (drive == null || items == null)
			{
				return;
			}
			MainWindow3 mainWindow = Application.Current.MainWindow as MainWindow3;
			if (drive.IsOnline)
			{
				mainWindow.WindowManager.Windows[(DriveKey)drive].Poller.PollItems(items);
			}
		}
		private void OnInputChanged(object sender)
		{
			InputLineBlock inputBlock = sender as InputLineBlock;
			this.UpdateInputConnection(inputBlock);
		}
		private void OnBlockClicked(object sender, bool selected)
		{
			this.diagramLayout.SelectBlock(sender as BlockControlBase, (selected ? 1 : 0) == ConstantPool.ReadInt32(17948));
		}
		/// <summary>
		/// The block is first detached from any earlier line, and any signal already on the target
		/// line is removed, so that a line and a signal block are only ever paired one to one.
		/// </summary>
		private void ConnectSignal(SignalBlock valueBlock, ItemGroupControl line)
		{
			this.OnSignalDisconnected(valueBlock);
			if (line.SignalBlock != null)
			{
				this.DisconnectSignal(line.SignalBlock);
			}
			if (line.LLPInputBlock != null)
			{
				if (line.LLPInputBlock.SignalConnectionLine != null)
				{
					if (valueBlock.LLPSignalBlock != null)
					{
						// When a line can take the signal, the input block takes it over and the
						// separate signal connection line is removed.
						line.LLPInputBlock.AttachSignal(valueBlock.LLPSignalBlock, this.initialized);
						this.diagramLayout.RemoveConnection(line.LLPInputBlock.SignalConnectionLine);
					}
				}
			}
			valueBlock.Connection = this.diagramLayout.CreateConnection(valueBlock, line, ConstantPool.ReadInt32(17952) != 0);
			valueBlock.LLPInputLineBlock = line;
			valueBlock.LLPSignalBlock.UpdateItemBinding(ConstantPool.ReadInt32(17956) != 0);
			line.SignalBlock = valueBlock;
			this.diagramLayout.AddConnection(valueBlock.Connection);
		}
		/// <summary>
		/// The input is reset only when initialized is false. Disconnects that happen while that
		/// flag has the other value leave the input's setting alone.
		/// </summary>
		private void OnSignalDisconnected(SignalBlock valueBlock)
		{
			if (valueBlock.LLPInputLineBlock != null)
			{
				if (valueBlock.LLPInputLineBlock.LLPInputBlock != null && !this.initialized)
				{
					valueBlock.LLPInputLineBlock.LLPInputBlock.ResetInput();
				}
			}
			this.DisconnectSignal(valueBlock);
		}
		private void DisconnectSignal(SignalBlock valueBlock)
		{
			if (valueBlock.LLPInputLineBlock != null)
			{
				if (valueBlock.LLPInputLineBlock.LLPInputBlock != null)
				{
					// The line's back reference is cleared only when the line has an input block.
					// The block's own reference and its connection are always cleared.
					valueBlock.LLPInputLineBlock.SignalBlock = null;
				}
			}
			valueBlock.LLPInputLineBlock = null;
			valueBlock.LLPSignalBlock.UpdateItemBinding(ConstantPool.ReadInt32(17960) != 0);
			this.diagramLayout.RemoveConnection(valueBlock.Connection);
			valueBlock.Connection = null;
		}
		/// <summary>
		/// The refresh is queued on the UI thread through the Dispatcher, so this handler can be
		/// raised from any thread.
		/// </summary>
		private void m_LLPModeItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.Dispatcher.BeginInvoke(new LlpMonitorView.RefreshHandler(this.UpdateModeDisplay), new object[ConstantPool.ReadInt32(17964)]);
		}
		private void SetButtonImage(ButtonBase button, string imagePath)
		{
			Image image = ImageLoader.LoadImage(imagePath);
			if (image != null)
			{
				image.Style = (Style)Application.Current.Resources["btn_renberaImageDefaultStyle"];
				button.Content = image;
			}
		}
		private void SetButtonImages()
		{
			try
			{
				string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
				this.SetButtonImage(this.startButton, Path.Combine(baseDirectory, StringPool.ReadString(12451)));
				this.SetButtonImage(this.stopButton, Path.Combine(baseDirectory, StringPool.ReadString(12562)));
				this.SetButtonImage(this.pollCheckBox, Path.Combine(baseDirectory, StringPool.ReadString(67916)));
				this.SetButtonImage(this.pollValuesButton, Path.Combine(baseDirectory, StringPool.ReadString(2967)));
				this.SetButtonImage(this.helpButton, Path.Combine(baseDirectory, StringPool.ReadString(3339)));
				this.SetButtonImage(this.clearButton, Path.Combine(baseDirectory, StringPool.ReadString(3084)));
			}
			catch (Exception ex)
			{
				throw new Exception(StringPool.ReadString(3596) + ex.Message);
			}
		}
		private void SetToolTips()
		{
			try
			{
				this.BindToDialogText(this.pollValuesButton, FrameworkElement.ToolTipProperty, "/dialogs/default/RestoreButton/tip");
				this.BindToDialogText(this.helpButton, FrameworkElement.ToolTipProperty, "/dialogs/default/“Basic operation display”G3_B2");
				this.BindToDialogText(this.clearButton, FrameworkElement.ToolTipProperty, "/dialogs/default/PDFBUTTONTOOLTIP");
				this.BindToDialogText(this.pollCheckBox, FrameworkElement.ToolTipProperty, "/dialogs/default/WBEGUI_GENERALMESSAGE_QUICK");
				this.BindToDialogText(this.startButton, FrameworkElement.ToolTipProperty, "/dialogs/default/LLPAPP_REFRESHTOOLTIP");
				this.BindToDialogText(this.stopButton, FrameworkElement.ToolTipProperty, "/dialogs/default/IDC_BTN_OPTIONS");
			}
			catch (Exception ex)
			{
				throw new Exception("Error Creating LLP Doc UI" + ex.Message);
			}
		}
		private void BindToDialogText(FrameworkElement element, DependencyProperty property, string xPath)
		{
			MainWindow3 mainWindow = Application.Current.MainWindow as MainWindow3;
			Binding binding = new Binding();
			binding.Source = (XmlDataProvider)mainWindow.FindResource("DctDialog");
			binding.XPath = xPath;
			element.SetBinding(property, binding);
		}
		public override bool CanSaveDocument()
		{
			return ConstantPool.ReadInt32(17968) != 0;
		}
		/// <summary>
		/// Despite its name, this tears the view down. It stops polling, releases the layout,
		/// clears the canvas and unsubscribes from the mode item so that the item no longer calls
		/// back into this view.
		/// </summary>
		public override void PrintContent()
		{
			this.StopPolling();
			this.layoutGroup.Release();
			this.diagramCanvas.Children.Clear();
			if (this.m_LLPModeItem != null)
			{
				this.m_LLPModeItem.PropertyChanged -= this.m_LLPModeItem_PropertyChanged;
			}
		}
		/// <summary>
		/// Help is requested only while the view is attached to its floating window.
		/// </summary>
		public override void RefreshView()
		{
			if (base.IsAttached)
			{
				AppHost.MessageBus.RequestHelp(HelpLauncher.HelpTopicId.LlpDialog, base.floatingWindow);
			}
		}
		/// <summary>
		/// This copies the rendered canvas to the clipboard as a bitmap. The bitmap size is the
		/// canvas content bounds truncated to whole pixels.
		/// </summary>
		public override void UpdateState()
		{
			Rect descendantBounds = VisualTreeHelper.GetDescendantBounds(this.diagramCanvas);
			RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int)descendantBounds.Width, (int)descendantBounds.Height, ConstantPool.ReadDouble(17976), ConstantPool.ReadDouble(17984), PixelFormats.Default);
			renderTargetBitmap.Render(this.diagramCanvas);
			Clipboard.SetDataObject(new DataObject(DataFormats.Bitmap, renderTargetBitmap));
		}
		public override bool CanUndo()
		{
			return ConstantPool.ReadInt32(17992) != 0;
		}
		/// <summary>
		/// A checked box means polling is on, so executing the command turns it off, and otherwise
		/// turns it on.
		/// </summary>
		private void TogglePolling()
		{
			if (this.pollCheckBox.IsChecked.Value)
			{
				this.StopPolling();
			}
			else
			{
				this.StartPolling();
			}
		}
		private bool CanStart()
		{
			return (this.layoutGroup == null) ? (ConstantPool.ReadInt32(18000) != 0) : ((this.layoutGroup.IsEditable ? 1 : 0) == ConstantPool.ReadInt32(17996));
		}
		private bool CanStop()
		{
			return (this.layoutGroup == null) ? (ConstantPool.ReadInt32(18004) != 0) : this.layoutGroup.IsEditable;
		}
		/// <summary>
		/// Apart from working out CanExecute, this also keeps the check box in step with the
		/// worker, checked one way while the worker is busy and the other way when it is not. This
		/// happens only for one drive type.
		/// </summary>
		private bool CanPollValues()
		{
			bool result = ConstantPool.ReadInt32(18008) != 0;
			if ((int)this.drive.DriveProperties.Type == ConstantPool.ReadInt32(18012))
			{
				if (this.drive.IsOnline)
				{
					result = ConstantPool.ReadInt32(18016) != 0;
				}
				else
				{
					result = ConstantPool.ReadInt32(18020) != 0;
				}
				if (this.m_bgWorker != null)
				{
					if (this.m_bgWorker.IsBusy)
					{
						this.pollCheckBox.IsChecked = new bool?(ConstantPool.ReadInt32(18024) != 0);
						return result;
					}
				}
				this.pollCheckBox.IsChecked = new bool?(ConstantPool.ReadInt32(18028) != 0);
			}
			return result;
		}
		/// <summary>
		/// Only the two known mode values are swapped, and each swap is pushed to the drive at
		/// once. Any other value is left as it is, but the display is still refreshed.
		/// </summary>
		private void ToggleMode()
		{
			if (this.m_LLPModeItem != null)
			{
				if (this.m_LLPModeItem.ItemValue == ConstantPool.ReadInt32(18032).ToString())
				{
					this.m_LLPModeItem.ItemValue = ConstantPool.ReadInt32(18036).ToString();
					this.OnItemChanged(this.m_LLPModeItem);
				}
				else if (this.m_LLPModeItem.ItemValue == ConstantPool.ReadInt32(18040).ToString())
				{
					this.m_LLPModeItem.ItemValue = ConstantPool.ReadInt32(18044).ToString();
					this.OnItemChanged(this.m_LLPModeItem);
				}
				this.UpdateModeDisplay();
			}
		}
		private void ShowHelp()
		{
			AppHost.MessageBus.ShowTopic(HelpLauncher.HelpTopicId.LlpDialog, null);
		}
		private bool CanShowHelp()
		{
			return AppHost.MessageBus.ContentsFileExists;
		}
		/// <summary>
		/// Start and Stop both toggle the mode. Their CanExecute checks are what make only one of
		/// them usable at a time.
		/// </summary>
		private void ExecuteStop(object parameter)
		{
			this.ToggleMode();
		}
		private bool CanExecuteStop(object parameter)
		{
			return this.CanStop();
		}
		private void ExecuteStart(object parameter)
		{
			this.ToggleMode();
		}
		private bool CanExecuteStart(object parameter)
		{
			return this.CanStart();
		}
		private void ExecutePollValues(object parameter)
		{
			this.TogglePolling();
		}
		private bool CanExecutePollValues(object parameter)
		{
			return this.CanPollValues();
		}
		private void ExecuteHelp(object parameter)
		{
			this.ShowHelp();
		}
		private bool CanExecuteHelp(object parameter)
		{
			return this.CanShowHelp();
		}
		private delegate void RefreshHandler();
	}
}
