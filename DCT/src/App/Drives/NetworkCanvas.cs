/*
 * Draws one numbered network of function blocks on a WPF canvas and keeps the wiring between
 * blocks in three lists: connections whose source lies inside this network, links whose source
 * lies in another network, and stubs whose drawn block lies outside it. The constructor adds the
 * comment control, block markers and each block group's controls as children. OnRender then draws
 * the header, slot lines, connection routes and link routes beneath those children on every
 * render. TryAddConnection sorts each request into one of the lists, and RemoveConnections removes
 * entries by source and slot. Blocks are numbered globally across networks, and GetGlobalIndex and
 * GetLocalIndex convert between that numbering and the 1-based position inside this network.
 */
using System;
namespace App.Drives {
 using System.ComponentModel;
 using System.Collections.Generic;
 using System.Linq;
 using System.Windows;
 using System.Windows.Controls;
 using System.Windows.Media;
 using System.Windows.Shapes;
 public class NetworkCanvas : Canvas, INotifyPropertyChanged {
  private const byte MaxBlocks = 3;
  /// <summary>
  /// Highest slot number TryAddConnection accepts, and the number of slot rows DrawSlotLines covers
  /// for each block.
  /// </summary>
  private const byte MaxSlots = 10;
  private const double ConnectionDotSize = 6d;
  private const double BlockOffsetX = 4d;
  private const double SlotSpacing = 10d;
  private const double MarginTop = 10d;
  private const double NetworkWidth = 850d;
  private const double CanvasWidth = 860d;
  private const double HeaderWidth = 850d;
  private const double HeaderHeight = 20d;
  private const double CommentWidth = 850d;
  private const double FunctionBlockHeight = 83d;
  private const double FunctionBlockWidth = 350d;
  private const double InputBlockWidth = 150d;
  private const double InputBlockOffsetX = -35d;
  private const double OutputBlockWidth = 130d;
  private const double OutputBlockOffsetX = 100d;
  private const double CommentLeft = 0d;
  private const double CommentTop = 33d;
  private const double NumberBoxWidth = 14d;
  private const double BlockSpacingX = 100d;
  private const double BlockPaddingX = 3d;
  private const double BlockSpacingY = 30d;
  private const double BlockStartX = 160d;
  private const double BlockStartY = 0d;
  private const double RowOffsetY = 33d;
  private const double LinkOffsetX = -320d;
  private const double LinkLength = 385d;
  private const double StubOffsetX = 147d;
  private const double StubLength = 10d;
  private const double ConnectionOffsetX = 190d;
  private const double ConnectionSpacingX = 30d;
  private const double ConnectionSpacingY = 30d;
  private const int NoIndex = -1;
  private const int SlotKeyFactor = 100;
  private ItemDefinition network;
  private ItemGroup2 group;
  private NetworkCommentControl commentControl;
  /// <summary>
  /// The code reads each entry's Red as the block it is drawn at, Green as the source block index
  /// and Blue as the slot; links and stubs are read the same way.
  /// </summary>
  private List<FillColor> connections = new List<FillColor>();
  /// <summary>
  /// Entries whose source block index lies outside this network; TryAddLink allows at most one per
  /// drawn block.
  /// </summary>
  private List<StrokeColor> links = new List<StrokeColor>();
  /// <summary>
  /// Entries whose drawn block lies outside this network; they still count toward a source's single
  /// use and still fill its slot row.
  /// </summary>
  private List<HighlightColor> stubs = new List<HighlightColor>();
  private string networkCommentText = string.Empty;
  /// <summary>
  /// The comment control is added first, so the markers and block controls added after it draw
  /// above it when no ZIndex is set.
  /// </summary>
  internal NetworkCanvas(ItemGroup2 group, ItemDefinition network) {
   this.group = group;
   this.network = network;
   ResourceDictionary resources = new ResourceDictionary();
   // The style lookup below uses as, so it yields null if the dictionary has no FunctionViewStyle
   // key.
   resources.Source = new Uri("/Templates/DCT_EvaluationBlock_Style.xaml", UriKind.Relative);
   this.commentControl = new NetworkCommentControl(LayoutGroup.TextProvider.Translate("Network Comment"), this);
   this.commentControl.Style = resources["FunctionViewStyle"] as Style;
   // Applying the template now builds the control's visual tree before it is sized and added.
   bool templateApplied = this.commentControl.ApplyTemplate();
   // Width and height subtract the control's own right and top margins, so control plus margin
   // spans 850 by 20.
   this.commentControl.Width = /*Width*/ 850 - (this.commentControl.Margin.Right + /*Margin Right*/ 0);
   this.commentControl.Height = /*Height*/ 20 - (this.commentControl.Margin.Top + /*Margin top*/ 0);
   // The name embeds the network number; network 3 gives Network3Comment.
   this.commentControl.Name = "Network" + Number + "Comment";
   Canvas.SetLeft(this.commentControl, /*Left*/ 0);
   Canvas.SetTop(this.commentControl, /*Top*/ 240);
   int childIndex = this.Children.Add(this.commentControl);
   AddBlockMarkers();
   AddBlockControls();
  }
  public event PropertyChangedEventHandler PropertyChanged;
  public List<GroupBlock> Blocks {
   get {
    return this.network.BlockGroups;
   }
  }
  public byte Number {
   get {
    return this.network.Number;
   }
  }
  /// <summary>
  /// GetGlobalIndex multiplies this count by the number of earlier networks, so block numbering
  /// treats every earlier network as having this same count.
  /// </summary>
  private byte NumberOfBlocks {
   get {
    return (byte)this.network.BlockGroups.Count;
   }
  }
  /// <summary>
  /// The setter has no equality check, so each assignment refreshes the comment control and raises
  /// PropertyChanged even for an unchanged value. The null check lets the setter run before
  /// commentControl is assigned.
  /// </summary>
  public string NetworkCommentTextValue {
   get {
    return this.networkCommentText;
   }
   set {
    this.networkCommentText = value;
    if (this.commentControl != null) {
     this.commentControl.UpdateComment();
    }
    if (this.PropertyChanged != null) {
     this.PropertyChanged(this, new PropertyChangedEventArgs("NetworkCommentTextValue"));
    }
   }
  }
  /// <summary>
  /// Hides Canvas.Width with new instead of overriding it, so only code holding a NetworkCanvas
  /// reference sees 850; layout and references typed as the base class still use the base property.
  /// </summary>
  public new double Width {
   get {
    return /*Width*/ 850;
   }
  }
  /// <summary>
  /// Hidden the same way as Width; the base Height used by layout is unaffected.
  /// </summary>
  public new double Height {
   get {
    return /*Height*/ 20;
   }
  }
  /// <summary>
  /// Labels are cleared first because DrawLinks sets them again for every current link, so removed
  /// links leave no stale label. This drawing goes into the element's own content, which WPF
  /// renders beneath the child controls.
  /// </summary>
  protected override void OnRender(DrawingContext dc) {
   foreach (GroupBlock blockGroup in this.network.BlockGroups) {
    blockGroup.ClearLinkLabels();
   }
   DrawHeader(dc);
   DrawBlockLines(dc);
   DrawConnections(dc);
   DrawLinks(dc);
   base.OnRender(dc);
  }
  /// <summary>
  /// Places one 13 by 13 black dot per block, centred on (blockX + 3, blockY + 5) by subtracting
  /// half the size. For network 2 with 3 blocks the loop covers global indices 4 to 6. With no
  /// blocks, the last index falls below the first, so nothing is added.
  /// </summary>
  private void AddBlockMarkers() {
   byte index = this.GetGlobalIndex((byte)1);
   for (byte last = this.GetGlobalIndex(this.NumberOfBlocks);index <= last;) {
    Ellipse marker = new Ellipse();
    marker.Fill = System.Windows.Media.Brushes.Black;
    marker.Width = 13;
    marker.Height = 13;
    int childIndex = this.Children.Add(marker);
    Canvas.SetLeft(marker, this.GetBlockX(index) + 3 - marker.Width / 2);
    Canvas.SetTop(marker, this.GetBlockY(index) + 5 - marker.Height / 2);
    index = (byte)(index + (byte)1);
   }
  }
  /// <summary>
  /// Draws a header strip as wide as the network: a 20-high outline, a light steel blue box holding
  /// the translated title in 8-point Arial with en-us formatting, and a white-smoke box just to its
  /// right.
  /// </summary>
  private void DrawHeader(DrawingContext dc) {
   Pen pen = new Pen(System.Windows.Media.Brushes.Black, /*Pen thickness*/ 1);
   Rect rect = new Rect(/*X*/ 0, /*Y*/ 0, /*Width*/ 850, /*Height*/ 20);
   dc.DrawRectangle(null, pen, rect);
   rect = new Rect(/*X*/ 10, /*Y*/ 2, /*Width*/ 16, /*Height*/ 16);
   dc.DrawRectangle(System.Windows.Media.Brushes.LightSteelBlue, pen, rect);
   dc.DrawText(new FormattedText(String.Format(LayoutGroup.TextProvider.Translate("Network {0}"), this.network.Number), System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Arial"), 8, System.Windows.Media.Brushes.Black), new Point(11, 2));
   rect = new Rect(/*X*/ 26, /*Y*/ 2, /*Width*/ 14, /*Height*/ 16);
   dc.DrawRectangle(System.Windows.Media.Brushes.WhiteSmoke, pen, rect);
  }
  /// <summary>
  /// For each block, draws a short diagonal tick from (blockX - 2, blockY + 8) up to (blockX + 16,
  /// blockY + 2), then that block's slot rows.
  /// </summary>
  private void DrawBlockLines(DrawingContext dc) {
   byte index = this.GetGlobalIndex((byte)1);
   for (byte last = this.GetGlobalIndex(this.NumberOfBlocks);index <= last;) {
    Line line = this.DrawLine(dc, this.GetBlockX(index) + 3 - 5, this.GetBlockX(index) + 16, this.GetBlockY(index) + 8, this.GetBlockY(index) + 2);
    this.DrawSlotLines(dc, index);
    index = (byte)(index + (byte)1);
   }
  }
  /// <summary>
  /// Positions each block group's function, input and output controls relative to the block origin,
  /// collects them in order and adds them reversed. Later children draw on top, so the reversal
  /// puts earlier block groups above later ones and each function block above its own inputs and
  /// outputs.
  /// </summary>
  private void AddBlockControls() {
   List<Control> controls = new List<Control>();
   foreach (GroupBlock blockGroup in this.network.BlockGroups) {
    double left = this.GetBlockX(blockGroup.BlockNumber);
    double top = this.GetBlockY(blockGroup.BlockNumber);
    controls.Add(blockGroup.FunctionBlock);
    Canvas.SetLeft(blockGroup.FunctionBlock, left + (double)3);
    Canvas.SetTop(blockGroup.FunctionBlock, top);
    byte row = (byte)0;
    foreach (InputBlock inputBlock in blockGroup.InputBlocks) {
     controls.Add(inputBlock);
     Canvas.SetLeft(inputBlock, left + (double)4);
     // The constants net to top - 7 + 70 per row, so the first input sits 7 above the block and
     // the second at top + 63.
     Canvas.SetTop(inputBlock, top + (double)3 + 70 * row + (double)10 - (double)10 - (double)10);
     row = (byte)(row + (byte)1);
    }
    row = (byte)0;
    foreach (OutputBlock outputBlock in blockGroup.OutputBlocks) {
     controls.Add(outputBlock);
     Canvas.SetLeft(outputBlock, left + (double)4);
     // Outputs step only 10 apart, starting at top + 3.
     Canvas.SetTop(outputBlock, top + (double)3 + (double)10 * row);
     row = (byte)(row + (byte)1);
    }
   }
   controls.Reverse();
   foreach (Control control in controls) {
    int childIndex = this.Children.Add(control);
   }
  }
  private void DrawSlotLines(DrawingContext dc, byte block) {
   byte row = (byte)0;
   SortedDictionary<byte,ColorBase> slots = this.GetSlots(block);
   foreach (ColorBase slot in slots.Values) {
    // Entries come sorted by slot, and row is lifted to at least slot - 1, so slots 2 and 5 land
    // on rows 1 and 4. Each row's y is blockY + 10 + 20 * row, and its line runs left from x 516
    // back to 70.
    if (row < slot.Blue - (byte)1) {
     row = (byte)(slot.Blue - (byte)1);
    }
    Pen pen = new Pen(System.Windows.Media.Brushes.LightBlue, /*Pen thickness*/ 1);
    Rect rect = new Rect(/*X*/ this.GetBlockX(block) + 70, /*Y*/ this.GetBlockY(block) + 10 + (double)20 * row + 10 - 10, /*Width*/ 376, /*Height*/ 2);
    // The network holding the drawn block is the ceiling of Red / NumberOfBlocks: Red 5 with 3
    // blocks gives 1 with remainder 2, hence network 2.
    byte networkIndex = (byte)(slot.Red / this.NumberOfBlocks);
    if (slot.Red % this.NumberOfBlocks != 0) {
     networkIndex++;
    }
    // Entries drawn at a block in another network get a black line; those drawn at a block in this
    // network get a light gray one.
    if (networkIndex != this.network.Number) {
     Line line = this.DrawLine(dc, rect.Right, rect.Right - 70 - 376, rect.Top, rect.Top);
    }
    else {
     pen = new Pen(System.Windows.Media.Brushes.LightGray, /*Pen thickness*/ 1);
     Line line = this.DrawLine(dc, pen, rect.Right, rect.Right - 70 - 376, rect.Top, rect.Top);
    }
    row = (byte)(row + (byte)1);
   }
   // Draws a plain line for each of slots 1..10 that has no entry, placing slot n at row n-1 as
   // the first loop does.
   for (byte index = (byte)0;index < MaxSlots;index = (byte)(index + (byte)1)) {
    if (!this.HasSlot(slots, (byte)(index + (byte)1))) {
     Rect rect = new Rect(/*X*/ this.GetBlockX(block) + 70, /*Y*/ this.GetBlockY(block) + 10 + (double)20 * index + 10 - 10, /*Width*/ 376, /*Height*/ 2);
     Line line = this.DrawLine(dc, rect.Right, rect.Right - 70 - 376, rect.Top, rect.Top);
    }
   }
  }
  /// <summary>
  /// Scans the values, and since GetSlots keys each entry by its Blue, this gives the same answer
  /// as looking up slotIndex as a key.
  /// </summary>
  private bool HasSlot(SortedDictionary<byte,ColorBase> slots, byte slotIndex) {
   foreach (ColorBase slot in slots.Values) {
    if (slot.Blue == slotIndex) {
     return true;
    }
   }
   return false;
  }
  /// <summary>
  /// Each connection is drawn as five chained segments, each starting at the previous one's end: a
  /// short diagonal, a rise that grows with the gap Red - Green and with the slot, a run left, a
  /// drop, and a short run right. For Red 2, Green 1, Blue 1 in network 1, the path runs (140, 85)
  /// to (241, 95), up to y 45, left to x -29, down to y 67, then right to x -20.
  /// </summary>
  private void DrawConnections(DrawingContext dc) {
   foreach (FillColor connection in this.connections) {
    Line line = this.DrawLine(dc, this.GetBlockX(connection.Red) + 70, this.GetBlockX(connection.Red) - 9 + 90 * this.GetLocalIndex(connection.Red), this.GetBlockY(connection.Red) + 15, this.GetBlockY(connection.Red) + 25);
    line = this.DrawLine(dc, line.X2, line.X2, line.Y2, line.Y2 - (connection.Red - connection.Green) * 20 - 10 - connection.Blue * (double)20);
    line = this.DrawLine(dc, line.X2, line.X2 - (double)90 - this.GetLocalIndex(connection.Red) * (double)90 - (connection.Blue - (byte)1) * 15 * (double)1, line.Y2, line.Y2);
    line = this.DrawLine(dc, line.X2, line.X2, line.Y2, line.Y2 + 10 + connection.Blue * (double)7 + 5 + (connection.Blue - (byte)1) * (double)1);
    Line endLine = this.DrawLine(dc, line.X2, line.X2 + 9 + (connection.Blue - (byte)1) * 1 * (double)2, line.Y2, line.Y2);
    // Dots are drawn once per connection, so a block with several connections gets the same dots
    // drawn repeatedly at identical positions.
    this.DrawConnectionDots(dc, connection.Red);
   }
  }
  /// <summary>
  /// Each link drops from its block by 90 for each earlier link drawn at that block. It then bends
  /// horizontally by an amount set by the source's network, the ceiling of Green / NumberOfBlocks.
  /// The label written into the block group uses the same position and reads "source | slot".
  /// </summary>
  private void DrawLinks(DrawingContext dc) {
   foreach (StrokeColor link in this.links) {
    IList<StrokeColor> blockLinks = this.GetLinks(link.Red);
    int linkIndex = blockLinks.IndexOf(link);
    byte networkIndex = (byte)(link.Green / this.NumberOfBlocks);
    if (link.Green % this.NumberOfBlocks != 0) {
     networkIndex++;
    }
    Line line = this.DrawLine(dc, this.GetBlockX(link.Red) + 70, this.GetBlockX(link.Red) + 86 - 15 * networkIndex, this.GetBlockY(link.Red) + 15, this.GetBlockY(link.Red) + 25);
    line = this.DrawLine(dc, line.X2, line.X2, line.Y2, line.Y2 + linkIndex * (double)90);
    Line endLine = this.DrawLine(dc, line.X2, line.X2 + (double)90 * networkIndex, line.Y2, line.Y2);
    GroupBlock blockGroup = this.network.FindBlockGroup(link.Red);
    if (blockGroup != null) {
     blockGroup.SetLinkLabel(linkIndex, String.Format(LayoutGroup.TextProvider.Translate("{0} | {1}"), link.Green, link.Blue));
    }
    this.DrawLinkDots(dc, link.Red, networkIndex);
   }
  }
  /// <summary>
  /// Skips the first link drawn at the block. For each later link from the given network, draws a
  /// radius-3 dot at x = blockX + 70 - 15 * network. Its y is blockY + 15, plus 10 times the
  /// position of the previous link recorded from the same network. Positions are recorded only from
  /// the second link on.
  /// </summary>
  private void DrawLinkDots(DrawingContext dc, byte block, byte networkIndex) {
   IList<StrokeColor> blockLinks = this.GetLinks(block);
   byte linkIndex = (byte)0;
   Dictionary<byte,byte> lastLinkByNetwork = new Dictionary<byte,byte>();
   if (blockLinks.Count > 0) {
    foreach (StrokeColor link in blockLinks) {
     if (linkIndex > 0) {
      byte linkNetwork = (byte)(link.Green / this.NumberOfBlocks);
      if (link.Green % this.NumberOfBlocks != 0) {
       linkNetwork++;
      }
      if (networkIndex == linkNetwork) {
       double x = this.GetBlockX(link.Red) + 70 - 15 * networkIndex;
       double y = this.GetBlockY(link.Red) + 15;
       if (lastLinkByNetwork.ContainsKey(linkNetwork)) {
        y += lastLinkByNetwork[linkNetwork] * 10;
       }
       this.DrawDot(dc, x, y, (double)3);
      }
      // Removing and then adding replaces the stored position, since Add throws on an existing
      // key.
      if (lastLinkByNetwork.ContainsKey(linkNetwork)) {
       bool removed = lastLinkByNetwork.Remove(linkNetwork);
      }
      lastLinkByNetwork.Add(linkNetwork, linkIndex);
     }
     linkIndex = (byte)(linkIndex + (byte)1);
    }
   }
  }
  /// <summary>
  /// Connections drawn at the block are keyed Green * 10000 + Blue * 100, so sorting orders them by
  /// source block and then slot: source 1 slot 3 gives 10300, and source 2 slot 1 gives 20100.
  /// </summary>
  private void DrawConnectionDots(DrawingContext dc, byte block) {
   SortedDictionary<int, FillColor> blockConnections = this.GetConnectionsByKey(block);
   double x = this.GetBlockX(block) + 70 - 90 * this.GetLocalIndex(block);
   if (blockConnections.Count > 0) {
    // A radius-4 junction dot at blockY + 15 appears when the block number lies from the first
    // source up to, but not including, the last source, or when more than one link is drawn at the
    // block.
    if (block >= Enumerable.First(blockConnections).Value.Green && block < Enumerable.Last(blockConnections).Value.Green || this.GetLinks(block).Count > 1) {
     this.DrawDot(dc, x, this.GetBlockY(block) + 15, (double)4);
    }
    // For each key, every later connection (not only the next) is walked, with previous advancing
    // through them. A radius-2 dot marks a later source at or before the block; otherwise, a
    // radius-3 dot marks the previous entry when its source lies after the block.
    foreach (int key in blockConnections.Keys) {
     IList<FillColor> following = this.GetConnectionsAfter(key, blockConnections);
     FillColor previous = blockConnections[key];
     foreach (FillColor next in following) {
      if (block <= previous.Green || block >= next.Green) {
       if (block >= next.Green) {
        this.DrawDot(dc, x, this.GetConnectionY(next), (double)2);
       }
       else if (previous.Green > block) {
        this.DrawDot(dc, x, this.GetConnectionY(previous), (double)3);
       }
      }
      previous = next;
     }
    }
   }
  }
  /// <summary>
  /// Draws in black at thickness 1, with arguments in x1, x2, y1, y2 order. The returned Line is
  /// never added to the canvas; it only carries the endpoints, so callers can start the next
  /// segment from X2 and Y2.
  /// </summary>
  private Line DrawLine(DrawingContext dc, double x1, double x2, double y1, double y2) {
   Pen pen = new Pen(System.Windows.Media.Brushes.Black, /*Pen thickness*/ 1);
   dc.DrawLine(pen, new Point(x1, y1), new Point(x2, y2));
   Line line = new Line();
   line.X1 = x1;
   line.X2 = x2;
   line.Y1 = y1;
   line.Y2 = y2;
   return line;
  }
  /// <summary>
  /// Same as the overload above but with the caller's pen; the light gray slot lines use it.
  /// </summary>
  private Line DrawLine(DrawingContext dc, Pen pen, double x1, double x2, double y1, double y2) {
   dc.DrawLine(pen, new Point(x1, y1), new Point(x2, y2));
   Line line = new Line();
   line.X1 = x1;
   line.X2 = x2;
   line.Y1 = y1;
   line.Y2 = y2;
   return line;
  }
  private void DrawDot(DrawingContext dc, double x, double y, double radius) {
   dc.DrawEllipse(System.Windows.Media.Brushes.Black, null, new Point(x, y), radius, radius);
  }
  /// <summary>
  /// Removes from all three lists every entry fed by the given source and slot, whatever block it
  /// is drawn at. No redraw is requested here.
  /// </summary>
  internal void RemoveConnections(byte blockIndex, byte slotIndex) {
   int removedConnections = this.connections.RemoveAll(item =>
    item.Green == blockIndex && item.Blue == slotIndex
   );
   int removedStubs = this.stubs.RemoveAll(item =>
    item.Green == blockIndex && item.Blue == slotIndex
   );
   int removedLinks = this.links.RemoveAll(item =>
    item.Green == blockIndex && item.Blue == slotIndex
   );
  }
  /// <summary>
  /// Returns true when the request is stored or its source slot is already taken, and false when it
  /// is rejected. Checks run in order: zeroes or a slot above 10 are rejected; a drawn block
  /// outside this network becomes a stub; an occupied slot stops there; a source outside this
  /// network becomes a link; otherwise, a source already used by a connection or stub is rejected.
  /// </summary>
  internal bool TryAddConnection(byte block, byte blockIndex, byte slotIndex) {
   if (block == 0 || blockIndex == 0 || slotIndex == 0 || slotIndex > MaxSlots) {
    return false;
   }
   if (block < this.GetGlobalIndex((byte)1) || block > this.GetGlobalIndex(this.NumberOfBlocks)) {
    return this.TryAddStub(block, blockIndex, slotIndex);
   }
   if (this.IsSlotUsed(blockIndex, slotIndex)) {
    return true;
   }
   // These bounds match GetGlobalIndex(1) and GetGlobalIndex(NumberOfBlocks) but are computed in
   // int without the byte cast; for network 2 with 3 blocks, a source outside 4 to 6 becomes a
   // link.
   if (blockIndex < this.NumberOfBlocks * (this.network.Number - (byte)1) + (byte)1 || blockIndex > this.NumberOfBlocks + this.NumberOfBlocks * (this.network.Number - (byte)1)) {
    return this.TryAddLink(block, blockIndex, slotIndex);
   }
   // Links are not counted here, so a source may feed one connection or stub in addition to any
   // links.
   if (this.CountSourceUses(blockIndex) >= (byte)1) {
    return false;
   }
   this.connections.Add(new FillColor(block, blockIndex, slotIndex));
   return true;
  }
  /// <summary>
  /// Allows a single link per drawn block, whatever its source.
  /// </summary>
  private bool TryAddLink(byte block, byte blockIndex, byte slotIndex) {
   if (this.CountLinks(block) >= (byte)1) {
    return false;
   }
   this.links.Add(new StrokeColor(block, blockIndex, slotIndex));
   return true;
  }
  /// <summary>
  /// Stubs share the one-use-per-source rule with connections.
  /// </summary>
  private bool TryAddStub(byte block, byte blockIndex, byte slotIndex) {
   if (this.CountSourceUses(blockIndex) >= (byte)1) {
    return false;
   }
   this.stubs.Add(new HighlightColor(block, blockIndex, slotIndex));
   return true;
  }
  /// <summary>
  /// Inverse of GetGlobalIndex: with 3 blocks, global 5 in network 2 gives 5 - 3 = 2. The byte cast
  /// wraps, so a global index from an earlier network yields a large value, not a negative one.
  /// </summary>
  private byte GetLocalIndex(byte globalIndex) {
   byte result = (byte)(globalIndex - (this.network.Number - (byte)1) * this.NumberOfBlocks);
   return result;
  }
  private byte GetGlobalIndex(byte localIndex) {
   byte result = (byte)(localIndex + (this.network.Number - (byte)1) * this.NumberOfBlocks);
   return result;
  }
  /// <summary>
  /// Every block shares the same x; GetBlockY alone separates them.
  /// </summary>
  private double GetBlockX(byte globalIndex) {
   return 70;
  }
  /// <summary>
  /// Blocks stack 30 apart from y 40: local 1 sits at 40 and local 3 at 100.
  /// </summary>
  private double GetBlockY(byte globalIndex) {
   return 40 + (double)30 * (this.GetLocalIndex(globalIndex) - (byte)1);
  }
  /// <summary>
  /// Uses the same key formula as GetConnectionsByKey and returns, in key order, every connection
  /// that sorts after key.
  /// </summary>
  private IList<FillColor> GetConnectionsAfter(int key, SortedDictionary<int,FillColor> blockConnections) {
   List<FillColor> result = new List<FillColor>();
   foreach (FillColor connection in blockConnections.Values) {
    if (connection.Green * 10000 + connection.Blue * 100 > key) {
     result.Add(connection);
    }
   }
   return result;
  }
  private byte CountLinks(byte block) {
   byte count = (byte)0;
   foreach (StrokeColor link in this.links) {
    if (block == link.Red) {
     count++;
    }
   }
   return count;
  }
  /// <summary>
  /// Counts a source's stubs and connections together; links are excluded.
  /// </summary>
  private byte CountSourceUses(byte blockIndex) {
   byte count = (byte)0;
   foreach (HighlightColor stub in this.stubs) {
    if (blockIndex == stub.Green) {
     count++;
    }
   }
   foreach (FillColor connection in this.connections) {
    if (blockIndex == connection.Green) {
     count++;
    }
   }
   return count;
  }
  /// <summary>
  /// A slot counts as used if any connection, link or stub has this source and slot, whatever block
  /// it is drawn at.
  /// </summary>
  private bool IsSlotUsed(byte blockIndex, byte slotIndex) {
   foreach (FillColor connection in this.connections) {
    if (connection.Green == blockIndex) {
     if (connection.Blue == slotIndex) {
      return true;
     }
    }
   }
   foreach (StrokeColor link in this.links) {
    if (link.Green == blockIndex) {
     if (link.Blue == slotIndex) {
      return true;
     }
    }
   }
   foreach (HighlightColor stub in this.stubs) {
    if (stub.Green == blockIndex) {
     if (stub.Blue == slotIndex) {
      return true;
     }
    }
   }
   return false;
  }
  private IList<StrokeColor> GetLinks(int block) {
   List<StrokeColor> result = new List<StrokeColor>();
   foreach (StrokeColor link in this.links) {
    if (block == link.Red) {
     result.Add(link);
    }
   }
   return result;
  }
  /// <summary>
  /// Applies the same rise as the second segment in DrawConnections but from blockY + 15 instead of
  /// blockY + 25, so the result lies 10 above that segment's end.
  /// </summary>
  private double GetConnectionY(FillColor connection) {
   double y = this.GetBlockY(connection.Red) + 15 - (connection.Red - connection.Green) * 20 - 10 - connection.Blue * (double)20;
   return y;
  }
  /// <summary>
  /// Keyed by slot so rows come out in ascending order. Connections are added before stubs, so on a
  /// shared slot the connection is kept. Links are left out, so their slots get a plain line from
  /// the second loop in DrawSlotLines.
  /// </summary>
  private SortedDictionary<byte,ColorBase> GetSlots(byte blockIndex) {
   SortedDictionary<byte, ColorBase> result = new SortedDictionary<byte,ColorBase>();
   foreach (FillColor connection in this.connections) {
    if (connection.Green == blockIndex) {
     if (!result.Keys.Contains(connection.Blue)) {
      result.Add(connection.Blue, connection);
     }
    }
   }
   foreach (HighlightColor stub in this.stubs) {
    if (stub.Green == blockIndex) {
     if (!result.Keys.Contains(stub.Blue)) {
      result.Add(stub.Blue, stub);
     }
    }
   }
   return result;
  }
  /// <summary>
  /// The first connection with a given source and slot is kept; later ones with the same key are
  /// skipped.
  /// </summary>
  private SortedDictionary<int,FillColor> GetConnectionsByKey(byte block) {
   SortedDictionary<int, FillColor> result = new SortedDictionary<int,FillColor>();
   foreach (FillColor connection in this.connections) {
    if (connection.Red == block) {
     if (!result.Keys.Contains(connection.Green * 10000 + connection.Blue * 100)) {
      result.Add(connection.Green * 10000 + connection.Blue * 100, connection);
     }
    }
   }
   return result;
  }
  /// <summary>
  /// Gathers everything drawn at the block: connections, then stubs, then links.
  /// </summary>
  private List<ColorBase> GetItemsForBlock(byte block) {
   List<ColorBase> result = new List<ColorBase>();
   result.AddRange(this.connections.FindAll(item => item.Red == block).Cast<ColorBase>());
   result.AddRange(this.stubs.FindAll(item => item.Red == block).Cast<ColorBase>());
   result.AddRange(this.links.FindAll(item => item.Red == block).Cast<ColorBase>());
   return result;
  }
 }
}
