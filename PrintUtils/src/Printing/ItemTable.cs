/*
 * Lays out one printed page of a parameter table on a WPF Canvas, using text blocks and horizontal
 * lines positioned by their margins. A caller constructs the page with its header data and calls
 * ApplyLayoutMode to fix the page geometry. That call draws the header lines, the column headers
 * (in the image modes these are left to PlaceImage) and the page number. Rows are then added with
 * AddGroupRows, AddItemRow or AddTextRow; each advances the shared currentY cursor and returns a
 * resource-read flag, returning early without drawing when the page bottom would be reached.
 * AlignColumns then pushes crowded columns to the right by measuring their text, and the finished
 * Canvas is read through the Canvas property. Sizes, offsets, flags and strings all come from
 * ResourceReader and StringPool, and the columns list alone decides which columns appear and in
 * what left-to-right order.
 */
namespace Printing
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Printing;
    using System.Security.Cryptography;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Windows.Shapes;

    /// <summary>
    /// Holds the page geometry and the running vertical cursor as fields, so its methods must be
    /// called in order on one instance: constructor, ApplyLayoutMode, row methods, then
    /// AlignColumns.
    /// </summary>
    public class ItemTable
    {
        private int pageNumber;
        private int pageCount;
        /// <summary>
        /// Running vertical position in canvas units. ApplyLayoutMode resets it to rowsTop and
        /// PlaceImage moves it below the column headers. Each row method adds a row height before
        /// its space check, so it also moves when the row is refused.
        /// </summary>
        private int currentY;
        private Canvas canvas;
        /// <summary>
        /// Page geometry fields; all stay zero until ApplyLayoutMode fills them, and DrawLine,
        /// CreateTitleBlock and the row methods all read them.
        /// </summary>
        private int left;
        private int right;
        private int columnWidth;
        private int headerTop;
        private int tableTop;
        private int rowsTop;
        private int bottom;
        /// <summary>
        /// Only the Summary and Brief branch of ApplyLayoutMode sets this; PlaceImage uses it as
        /// the image's maximum height.
        /// </summary>
        private int imageHeight;
        private FontFamily fontFamily;
        private Brush foreground;
        private Brush separatorBrush;
        /// <summary>
        /// Built fresh by AlignColumns: maps a boxed double left margin to the list of text blocks
        /// that start at that x.
        /// </summary>
        private Hashtable blocksByLeft;
        private string comment = string.Empty;
        private string version = string.Empty;
        private string memoryCard = string.Empty;
        private string compatibility = string.Empty;
        /// <summary>
        /// Every header and row loop walks this list, so its order sets column order. Each row
        /// method throws for any member it has no case for.
        /// </summary>
        protected List<ColumnHeader> columns = new List<ColumnHeader>();
        /// <summary>
        /// Standard and Detailed share one geometry, as do Summary and Brief; only the first pair
        /// draws column headers inside ApplyLayoutMode.
        /// </summary>
        public enum LayoutMode
        {
            Standard,
            Detailed,
            Summary,
            Brief
        }

        /// <summary>
        /// Member names are printed as header text through ToString. AddTextRow also switches on
        /// the numeric value minus an offset, so inserting or reordering members changes which case
        /// it picks.
        /// </summary>
        public enum ColumnHeader
        {
            Index,
            VariableText,
            Value,
            Default,
            Unit,
            Min,
            Max,
            ID,
            Color,
            Symbol,
            Color_Symbol,
            Type,
            Signal_Name,
            LeftRuler,
            RightRuler,
            TopRuler,
            BottomRuler,
            RulerDeltaX,
            RulerDeltaY,
            Help
        }

        /// <summary>
        /// キャンバスを作成するためのコンストラクタ。
        /// </summary>
        public ItemTable(int pageNumber, int pageCount, string comment, string version, string memoryCard, string compatibility)
        {
            // Every failure here is rethrown as a plain Exception carrying a pooled prefix plus
            // the original message; the original exception object is not attached.
            try
            {
                this.pageNumber = pageNumber;
                this.pageCount = pageCount;
                this.comment = comment;
                this.version = version;
                this.memoryCard = memoryCard;
                this.compatibility = compatibility;
                // The font family name is a pooled string; all text on the page shares this family
                // and the black foreground.
                this.fontFamily = new FontFamily(StringPool.GetString(1990));
                this.foreground = Brushes.Black;
                this.separatorBrush = Brushes.LightGray;
                this.canvas = new Canvas();
            }
            catch (Exception ex)
            {
                throw new Exception(StringPool.GetString(2001) + ex.Message);
            }
        }

        /// <summary>
        /// キャンバスに測定日時を印刷する前に土台を作成
        /// </summary>
        private void WriteHeaderInfo(string comment, string version, string memoryCard, string compatibility)
        {
            try
            {
                StringBuilder builder = null;
                // The comment line is guarded with Equals on the argument, so comment must be
                // non-null; a null would surface as the wrapped exception below. num is the line
                // cursor: it starts at headerTop and grows by a resource spacing after each line.
                double num = this.headerTop;

                // コメントがあれば記入する
                if (!comment.Equals(string.Empty))
                {
                    builder = new StringBuilder();
                    builder.Append(StringPool.GetString(189));
                    builder.AppendFormat(StringPool.GetString(140), new object[ResourceReader.ReadInt(576)]);
                    builder.Append(comment);
                    this.canvas.Children.Add(this.CreateTitleBlock(builder.ToString(), num));
                    builder = null;
                    // The cursor advances only when a comment line was written, so with no comment
                    // the version line moves up into its place.
                    num += ResourceReader.ReadDouble(580);
                }

                // DCT Version, CompatibilityInfo.
                builder = new StringBuilder();
                // The version line is written unconditionally, even when version is empty.
                builder.Append(StringPool.GetString(602));
                builder.AppendFormat(StringPool.GetString(140), new object[ResourceReader.ReadInt(588)]);
                builder.Append(version);
                this.canvas.Children.Add(this.CreateTitleBlock(builder.ToString(), num));
                builder = null;
                num += ResourceReader.ReadDouble(592);

                builder = new StringBuilder();
                builder.Append(StringPool.GetString(123));
                builder.AppendFormat(StringPool.GetString(625), new object[ResourceReader.ReadInt(600)]);
                builder.Append(compatibility + StringPool.GetString(143));
                // The timestamp is taken when the layout is applied, not when the canvas is
                // printed, using a pooled format string.
                builder.Append(System.DateTime.Now.ToString(StringPool.GetString(150)));
                this.canvas.Children.Add(this.CreateTitleBlock(builder.ToString(), num));
                builder = null;
                num += ResourceReader.ReadDouble(604);

                // Unlike the comment check above, IsNullOrEmpty makes a null memory card simply
                // skip this line.
                if (!string.IsNullOrEmpty(memoryCard))
                {
                    builder = new StringBuilder();
                    builder.Append(StringPool.GetString(209));
                    builder.AppendFormat(StringPool.GetString(140), new object[ResourceReader.ReadInt(612)]);
                    builder.Append(memoryCard);
                    TitleTextBlock block = this.CreateTitleBlock(builder.ToString(), num);
                    // This is the only header line given a fixed width and wrapping, so long
                    // memory card text breaks into several lines instead of running across the
                    // page.
                    block.Width = ResourceReader.ReadDouble(616);
                    block.TextWrapping = (TextWrapping)ResourceReader.ReadInt(624);
                    this.canvas.Children.Add(block);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(StringPool.GetString(238) + ex.Message);
            }
        }

        /// <summary>
        /// 汎用のTextBlockを作成するメソッド
        /// </summary>
        private TitleTextBlock CreateTitleBlock(string text, double top)
        {
            // Returning the TitleTextBlock subclass keeps header and page number text out of
            // AlignColumns. Position is given entirely by the margin from the canvas origin.
            return new TitleTextBlock()
            {
                Foreground = this.foreground,
                FontFamily = this.fontFamily,
                FontSize = ResourceReader.ReadDouble(648),
                FontWeight = FontWeights.Bold,
                Text = text,
                Margin = new Thickness((double)this.left, top, 0, 0)
            };
        }

        /// <summary>
        /// 列名を印刷するための土台を作成
        /// </summary>
        private void WriteColumnHeaders()
        {
            try
            {
                // A rule at tableTop runs above the header names; a second rule below them is
                // drawn after the loop.
                this.DrawLine(this.tableTop);
                int left = this.left;

                // 列ヘッダーの名前を印刷
                foreach (ColumnHeader column in this.columns)
                {
                    // The header text is the raw enum name, so Signal_Name prints with its
                    // underscore.
                    TextBlock block = new TextBlock()
                    {
                        Foreground = this.foreground,
                        FontFamily = this.fontFamily,
                        FontSize = ResourceReader.ReadDouble(656),
                        FontWeight = FontWeights.Bold,
                        Text = column.ToString(),
                        Margin = new Thickness((double)left, (double)(this.tableTop + ResourceReader.ReadInt(664)), 0, 0)
                    };
                    this.canvas.Children.Add(block);

                    // 次の列の位置を確定
                    switch (column)
                    {
                        case ColumnHeader.Index:
                            // Each case moves x by a fixed per-column width from resources;
                            // AlignColumns may later push a column further right if its text is
                            // wider.
                            left += ResourceReader.ReadInt(668);
                            break;

                        case ColumnHeader.VariableText:
                            left += ResourceReader.ReadInt(672);
                            break;

                        case ColumnHeader.Value:
                            left += ResourceReader.ReadInt(676);
                            break;

                        case ColumnHeader.Default:
                            left += ResourceReader.ReadInt(680);
                            break;

                        case ColumnHeader.Unit:
                            left += ResourceReader.ReadInt(684);
                            break;

                        case ColumnHeader.Min:
                            left += ResourceReader.ReadInt(688);
                            break;

                        case ColumnHeader.Max:
                            left += ResourceReader.ReadInt(692);
                            break;

                        case ColumnHeader.ID:
                            left += ResourceReader.ReadInt(696);
                            break;

                        case ColumnHeader.Color:
                            left += ResourceReader.ReadInt(700);
                            break;

                        case ColumnHeader.Symbol:
                            left += ResourceReader.ReadInt(704);
                            break;

                        case ColumnHeader.Type:
                            left += ResourceReader.ReadInt(708);
                            break;

                        case ColumnHeader.Signal_Name:
                            left += ResourceReader.ReadInt(712);
                            break;

                        default:
                            // Color_Symbol, the ruler and delta columns and Help have no width
                            // here and throw; the catch below rewraps the message with this
                            // method's prefix.
                            throw new Exception(StringPool.GetString(707));
                    }
                }
                // The lower rule sits below tableTop by an int offset, a double rounded by
                // Convert.ToInt32 and another int offset. Convert.ToInt32 rounds halves to even,
                // so 12.5 becomes 12 and 13.5 becomes 14.
                this.DrawLine(this.tableTop + ResourceReader.ReadInt(716) + System.Convert.ToInt32(ResourceReader.ReadDouble(720)) + ResourceReader.ReadInt(728));
            }
            catch (Exception ex)
            {
                throw new Exception(StringPool.GetString(837) + ex.Message);
            }
        }

        /// <summary>
        /// ページ番号を出力するメソッド。
        /// </summary>
        private void WritePageNumber(int pageNumber, int pageCount)
        {
            try
            {
                // A rule is drawn at bottom and the page text is placed just below it, outside the
                // row area that the row methods check against.
                this.DrawLine(this.bottom);
                TitleTextBlock block = new TitleTextBlock()
                {
                    Foreground = this.foreground,
                    FontFamily = this.fontFamily,
                    FontSize = ResourceReader.ReadDouble(732),
                    Text = StringPool.GetString(934) + pageNumber.ToString() + StringPool.GetString(945) + pageCount.ToString(),
                    Margin = new Thickness((double)((this.left + this.columnWidth) - ResourceReader.ReadInt(740)), (double)(this.bottom + ResourceReader.ReadInt(744)), 0, 0)
                };
                this.canvas.Children.Add(block);
            }
            catch (Exception ex)
            {
                throw new Exception(StringPool.GetString(952) + ex.Message);
            }
        }

        /// <summary>
        /// 表の中を印刷する用に表を作るために、ページに横線を表示させるメソッド。
        /// </summary>
        private void DrawLine(int y)
        {
            try
            {
                // The line spans left to right, so it must be drawn after ApplyLayoutMode; before
                // that both are zero and the line has no length.
                Line element = new Line()
                {
                    Stroke = this.foreground,
                    StrokeThickness = ResourceReader.ReadDouble(748),
                    X1 = this.left,
                    X2 = this.right,
                    Y1 = y,
                    Y2 = y,
                    HorizontalAlignment = (HorizontalAlignment)ResourceReader.ReadInt(756),
                    VerticalAlignment = (VerticalAlignment)ResourceReader.ReadInt(760)
                };
                this.canvas.Children.Add(element);
            }
            catch (Exception ex)
            {
                throw new Exception(StringPool.GetString(1035) + ex.Message);
            }
        }

        /// <summary>
        /// Draws a lighter rule, in the separator brush, shifted from y by a resource offset;
        /// AddGroupRow uses it to mark off group rows.
        /// </summary>
        private void DrawSeparator(int y)
        {
            try
            {
                // The offset is added to the local copy only; the caller's cursor is untouched.
                y += ResourceReader.ReadInt(764);
                Line element = new Line()
                {
                    Stroke = this.separatorBrush,
                    StrokeThickness = ResourceReader.ReadDouble(768),
                    X1 = this.left,
                    X2 = this.right,
                    Y1 = y,
                    Y2 = y,
                    HorizontalAlignment = (HorizontalAlignment)ResourceReader.ReadInt(776),
                    VerticalAlignment = (VerticalAlignment)ResourceReader.ReadInt(780)
                };
                this.canvas.Children.Add(element);
            }
            catch (Exception ex)
            {
                throw new Exception(StringPool.GetString(1136) + ex.Message);
            }
        }

        /// <summary>
        /// Walks up the Parent chain while the parent is not yet in printedGroups, then appends on
        /// the way back, so groups ends outermost-first with the given group last. Only the direct
        /// parent is tested at each step, so the walk stops at the first printed ancestor. For a
        /// chain A&gt;B&gt;C with A printed, passing C yields [B, C].
        /// </summary>
        private void CollectGroups(GalbeVan.ItemGroup group, ref List<GalbeVan.ItemGroup> groups, ref List<GalbeVan.ItemGroup> printedGroups)
        {
            if ((group.Parent != null) && !printedGroups.Contains((GalbeVan.ItemGroup)group.Parent))
            {
                this.CollectGroups((GalbeVan.ItemGroup)group.Parent, ref groups, ref printedGroups);
            }
            groups.Add(group);
        }

        /// <summary>
        /// アイテムグループを印刷するメソッド。
        /// </summary>
        /// <param name="group">アイテムグループ</param>
        /// <param name="remainingRows">残りの行数</param>
        /// <returns>
        ///     true:正常に終了。
        ///     false:行数が足りず、未印刷のアイテムグループがある。
        /// </returns>
        private bool AddGroupRow(GalbeVan.ItemGroup group, int remainingRows)
        {
            try
            {
                // The cursor moves down one group-row height before the space check, so a refused
                // row still consumes that space on this instance.
                this.currentY += ResourceReader.ReadInt(784) + System.Convert.ToInt32(ResourceReader.ReadDouble(788));
                // Reserves room for this row and the rows after it. For example, currentY 200, a
                // per-row height of 20 and remainingRows 3 give 260, which must stay below bottom.
                int num = this.currentY + (ResourceReader.ReadInt(796) + System.Convert.ToInt32(ResourceReader.ReadDouble(800))) * remainingRows;

                // 何行分印刷できるか
                if (num >= this.bottom)
                {
                    // Returns before any drawing, so a refused row leaves no elements on the
                    // canvas.
                    return ResourceReader.ReadInt(808) != 0;
                }

                int left = this.left;

                // 表の中身を印刷する。
                this.DrawSeparator(this.currentY);
                // Only Index and VariableText receive text and advance x; every other column adds
                // an empty cell block at the current x without moving it.
                foreach (ColumnHeader header in this.columns)
                {
                    // CellTextBlock cells are grouped and shifted by AlignColumns but never
                    // measured, so group names do not widen a column.
                    CellTextBlock block = new CellTextBlock()
                    {
                        Foreground = this.foreground,
                        FontFamily = this.fontFamily,
                        FontSize = ResourceReader.ReadDouble(812),
                        Margin = new Thickness((double)left, (double)this.currentY, 0, 0)
                    };

                    // アイテムグループ以外の情報は印刷しない。
                    switch (header)
                    {
                        // 何グループ目か。
                        case ColumnHeader.Index:
                            {
                                string str = string.Empty;
                                ((GalbeVan.Element)group).TryGetIndexText(ref str);
                                // The index text is filled by reference and prefixed with the same
                                // pooled string that AddItemRow uses.
                                block.Text = StringPool.GetString(1217) + str;
                                left += ResourceReader.ReadInt(820);
                                break;
                            }

                        case ColumnHeader.VariableText:
                            block.Text = group.GroupName;
                            left += ResourceReader.ReadInt(824);
                            break;
                    }
                    this.canvas.Children.Add(block);
                }
                // The result is a resource flag, not a computed value.
                return ResourceReader.ReadInt(828) != 0;
            }
            catch (Exception ex)
            {
                throw new Exception(StringPool.GetString(1220) + ex.Message);
            }
        }

        /// <summary>
        ///     プリントドキュメントを生成するために、データを整形する前段階で使用するメソッド。
        /// </summary>
        /// <param name="mode">今どんな作業が行われているか。</param>
        public void ApplyLayoutMode(LayoutMode mode)
        {
            // A mode outside the four cases leaves all geometry fields as they were, zero for a
            // fresh instance.
            switch (mode)
            {
                case LayoutMode.Standard:
                case LayoutMode.Detailed:
                    this.left = ResourceReader.ReadInt(832);
                    this.right = ResourceReader.ReadInt(836);
                    // Integer division: for example, left 50, right 750 and a divisor of 4 give a
                    // columnWidth of 175, and any remainder is dropped.
                    this.columnWidth = (this.right - this.left) / ResourceReader.ReadInt(840);
                    this.headerTop = ResourceReader.ReadInt(844);
                    this.tableTop = ResourceReader.ReadInt(848);
                    this.rowsTop = ResourceReader.ReadInt(852);
                    this.bottom = ResourceReader.ReadInt(856);
                    break;

                case LayoutMode.Summary:
                case LayoutMode.Brief:
                    this.left = ResourceReader.ReadInt(860);
                    this.right = ResourceReader.ReadInt(864);
                    this.columnWidth = (this.right - this.left) / ResourceReader.ReadInt(868);
                    this.headerTop = ResourceReader.ReadInt(872);
                    this.imageHeight = ResourceReader.ReadInt(876);
                    this.rowsTop = ResourceReader.ReadInt(880);
                    // The table starts below the image area. For example, rowsTop 100, imageHeight
                    // 300 and a gap of 20 put tableTop at 420, and PlaceImage later draws the
                    // headers there.
                    this.tableTop = this.rowsTop + this.imageHeight + ResourceReader.ReadInt(884);
                    this.bottom = ResourceReader.ReadInt(888);
                    break;
            }
            // Rows start at rowsTop. In the image modes PlaceImage then moves the cursor below the
            // headers.
            this.currentY = this.rowsTop;
            // The header lines use the values stored by the constructor, not arguments of this
            // call.
            this.WriteHeaderInfo(this.comment, this.version, this.memoryCard, this.compatibility);
            switch (mode)
            {
                case LayoutMode.Standard:
                case LayoutMode.Detailed:
                    this.WriteColumnHeaders();
                    break;

                case LayoutMode.Summary:
                case LayoutMode.Brief:
                    break;
            }
            // The page number is drawn for every mode, after the header content.
            this.WritePageNumber(this.pageNumber, this.pageCount);
        }

        /// <summary>
        ///     アイテムグループを印刷するメソッド。
        /// </summary>
        /// <param name="group">印刷したいアイテムグループ。</param>
        /// <param name="printedGroups">アイテムグループの親も印刷できるのであらかじめ印刷されているアイテムグループを取得する。</param>
        /// <returns>
        ///     正常終了:true
        ///     印刷に失敗:false
        /// </returns>
        public bool AddGroupRows(GalbeVan.ItemGroup group, List<GalbeVan.ItemGroup> printedGroups)
        {
            // list holds the given group and any unprinted ancestors, outermost first.
            List<GalbeVan.ItemGroup> list = new List<GalbeVan.ItemGroup>();
            this.CollectGroups(group, ref list, ref printedGroups);
            // Each call passes list.Count - i, the number of list entries from position i to the
            // end, as the rows that must still fit.
            for (int i = ResourceReader.ReadInt(892); i < list.Count; i += ResourceReader.ReadInt(900))
            {
                if (!this.AddGroupRow(list[i], list.Count - i))
                {
                    // On a refused row printedGroups is left unchanged, so a later call with the
                    // same list collects and tries this chain again.
                    return ResourceReader.ReadInt(896) != 0;
                }
            }
            // Groups are recorded as printed only after every row in the chain has been drawn.
            foreach (GalbeVan.ItemGroup group2 in list)
            {
                printedGroups.Add(group2);
            }
            return ResourceReader.ReadInt(904) != 0;
        }

        /// <summary>
        ///     アイテムを印刷するメソッド
        /// </summary>
        /// <param name="item">印刷したいアイテム。</param>
        /// <returns>正常終了:true.異常終了:false</returns>
        public bool AddItemRow(GalbeVan.Item item)
        {
            try
            {
                // 印刷する位置を取得する。
                this.currentY = this.currentY + ResourceReader.ReadInt(908) + System.Convert.ToInt32(ResourceReader.ReadDouble(912));

                // 行数があふれていないか？
                int num = this.currentY + (ResourceReader.ReadInt(920) + System.Convert.ToInt32(ResourceReader.ReadDouble(924)));
                // Only one item row is reserved here, unlike the multi-row check in AddGroupRow.
                if (num >= this.bottom)
                {
                    return ResourceReader.ReadInt(932) != 0;
                }

                int left = this.left;
                foreach (ColumnHeader header in this.columns)
                {
                    // Plain TextBlock cells are measured by AlignColumns, so item text can widen
                    // its column.
                    TextBlock block = new TextBlock()
                    {
                        Foreground = this.foreground,
                        FontFamily = this.fontFamily,
                        FontSize = ResourceReader.ReadDouble(936),
                        Margin = new Thickness((double)left, (double)this.currentY, 0, 0)
                    };
                    switch (header)
                    {
                        // グループ識別番号の場合はアイテム識別番号を印刷
                        case ColumnHeader.Index:
                            // Index shows the item's own index behind the same pooled prefix used
                            // for group rows.
                            block.Text = StringPool.GetString(1217) + item.ItemIndex;
                            left += ResourceReader.ReadInt(944);
                            break;

                        // アイテム名を印刷
                        case ColumnHeader.VariableText:
                            block.Text = item.ItemName;
                            left += ResourceReader.ReadInt(948);
                            break;

                        // アイテム値
                        case ColumnHeader.Value:
                            {
                                /*テーブルを使ったら文字列が表示されるならそちらを優先させる。*/
                                bool flag = ResourceReader.ReadInt(952) != 0;
                                // The Value column first looks for a conversion table: it takes
                                // the first child attribute whose name matches a pooled string and
                                // whose Table is non-zero, then stops looking.
                                ConversionLookup table = null;
                                // 属性を見て逐一参照していく。
                                foreach (GalbeVan.Element attribute in ((GalbeVan.Element)item).Children)
                                {
                                    // 属性はテーブルか？
                                    if (!((GalbeVan.ItemAttribute)attribute).Name.Equals(StringPool.GetString(1305)))
                                    {
                                        continue;
                                    }

                                    // 値は0以外か?
                                    if (attribute.Table == 0)
                                    {
                                        continue;
                                    }

                                    // Module and table numbers are converted to int to key the
                                    // drive's conversion table storage.
                                    int module = System.Convert.ToInt32(attribute.Module);
                                    int tableNumber = System.Convert.ToInt32(attribute.Table);
                                    if (((GalbeVan.Element)item).Drive.ConvPairTableStorage.TryGetTable(module, tableNumber, ref table))
                                    {
                                        string o = string.Empty;
                                        int value = ResourceReader.ReadInt(956);
                                        // The item value must parse as an int to be looked up. If
                                        // it does not parse, or the table has no text for it, the
                                        // cell stays empty and the fallback below applies.
                                        if (int.TryParse(item.ItemValue, out value))
                                        {
                                            if (table.TryGetText(value, ref o))
                                            {
                                                // For example, a value of 3 with table text T shows
                                                // as 3, a pooled separator, then T.
                                                block.Text = item.ItemValue + StringPool.GetString(1332) + o;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // テーブルが見つからない。
                                        block.Text = Localizer.Translate(StringPool.GetString(1339));
                                    }
                                    // The flag is set whenever a table attribute with a non-zero
                                    // table number is found, even when the value does not parse or
                                    // has no text in the table. In that case the cell is still
                                    // empty and falls back to the formatted value below.
                                    flag = ResourceReader.ReadInt(960) != 0;
                                    // テーブルを見つけ次第処理を終了させる。
                                    break;
                                }
                                // テーブルが見つからなかったらアイテム値を出力する。
                                if (!flag || string.IsNullOrEmpty(block.Text))
                                {
                                    // This fallback also covers items with no table attribute,
                                    // where the flag keeps its starting resource value.
                                    block.Text = item.ItemFormattedValue;
                                }
                                left += ResourceReader.ReadInt(964);
                                break;
                            }

                        // アイテムデフォルト値
                        case ColumnHeader.Default:
                            block.Text = item.ItemFormattedDefault;
                            left += ResourceReader.ReadInt(968);
                            break;

                        // アイテム単位
                        case ColumnHeader.Unit:
                            block.Text = item.ItemUnit;
                            left += ResourceReader.ReadInt(972);
                            break;

                        // アイテム最小値
                        case ColumnHeader.Min:
                            block.Text = item.ItemMin;
                            left += ResourceReader.ReadInt(976);
                            break;

                        // アイテム最大値
                        case ColumnHeader.Max:
                            block.Text = item.ItemMax;
                            left += ResourceReader.ReadInt(980);
                            break;

                        // アイテムのID
                        case ColumnHeader.ID:
                            {
                                // If converting the ID throws, the failure is logged and the cell
                                // is left empty, so one bad ID does not stop the row.
                                string str2 = string.Empty;
                                try
                                {
                                    str2 = item.ItemID.ToString();
                                }
                                catch (Exception exception)
                                {
                                    ErrorLog.Write(new LogEntry(Localizer.Translate(StringPool.GetString(1348)) + Localizer.TranslateText(exception.Message), (LogEntry.Severity)ResourceReader.ReadInt(984)));
                                }
                                block.Text = str2;
                                left += ResourceReader.ReadInt(988);
                                break;
                            }

                        default:
                            // Columns without a case here, from Color onward, throw with the same
                            // message as WriteColumnHeaders; the outer catch adds this method's
                            // prefix.
                            throw new Exception(StringPool.GetString(707));
                    }
                    this.canvas.Children.Add(block);
                }
                return ResourceReader.ReadInt(992) != 0;
            }
            catch (Exception ex)
            {
                throw new Exception(StringPool.GetString(1355) + ex.Message);
            }
        }

        /// <summary>
        /// メモリカードやERiCaオプションに表を作成して印刷するために使用するメソッド。
        /// </summary>
        /// <param name="signalName">Signal_Name(ERiCa用)</param>
        /// <param name="type">Type(ERiCa用)</param>
        /// <param name="color">Colorの色(ERiCa用)</param>
        /// <param name="symbol">Symbol(ERiCa用)</param>
        /// <param name="leftRuler">カーソルの縦の罫線にその値の時間、テキストボックスの枠線上の値（メモリカードインターネット表示用）</param>
        /// <param name="rightRuler">右のカーソルの縦の罫線にその値の時間。テキストボックスの枠線上の値(メモリカードインターネット表示用)</param>
        /// <param name="topRuler">上のカーソルの横の罫線の縦軸の値。テキストボックスの枠線上の値(メモリカードインターネット表示用)</param>
        /// <param name="bottomRuler">下のカーソルの横の罫線の縦軸の値。テキストボックスの枠線上の値(メモリカードインターネット表示用)</param>
        /// <param name="rulerDeltaX">カーソル間の時間。テキストボックスの枠線上の値(メモリカードインターネット表示用)</param>
        /// <param name="rulerDeltaY">カーソル間の縦軸の値(メモリカード表示用)</param>
        /// <param name="rulerDeltaY2">カーソル間の縦軸の値(メモリカード表示用)</param>
        /// <param name="cursorTitle">カーソルのタイトル(メモリカード表示用)</param>
        /// <param name="cursorTitleSuffix">カーソルタイトルの右側に文字列を表示するため。カーソル*のタイトルという形をとっており、それに[]で始まる文字列がカーソルタイトルに続けて文字列を表示することができる。(メモリカード表示用)</param>
        public bool AddTextRow(string signalName, string type, Color color, string symbol, string leftRuler, string rightRuler, string topRuler, string bottomRuler, string rulerDeltaX, string rulerDeltaY, string rulerDeltaY2, string cursorTitle, string cursorTitleSuffix)
        {
            try
            {
                // 印刷する場所を割り出す
                this.currentY = this.currentY + ResourceReader.ReadInt(996) + System.Convert.ToInt32(ResourceReader.ReadDouble(1000));

                // 行数があふれていないか？
                int num = this.currentY + (ResourceReader.ReadInt(1008) + System.Convert.ToInt32(ResourceReader.ReadDouble(1012)));
                // Only one row is reserved here, as in AddItemRow.
                if (num >= this.bottom)
                {
                    return ResourceReader.ReadInt(1020) != 0;
                }

                // 印刷する開始位置。
                int left = this.left;
                foreach (ColumnHeader header in this.columns)
                {
                    TextBlock block = new TextBlock()
                    {
                        Foreground = this.foreground,
                        FontFamily = this.fontFamily,
                        FontSize = ResourceReader.ReadDouble(1024),
                        Margin = new Thickness((double)left, (double)this.currentY, 0, 0)
                    };
                    BrushConverter converter = new BrushConverter();
                    // The case labels are the enum value minus a resource offset, so which column
                    // each label matches depends on that offset and on the ColumnHeader order.
                    switch ((int)header - ResourceReader.ReadInt(1032))
                    {
                        case 4:
                            block.Text = StringPool.GetString(78);
                            // Color.ToString yields a hex string that BrushConverter parses back
                            // into a brush, so the cell shows the color as its background behind
                            // the pooled text.
                            block.Background = (System.Windows.Media.Brush)converter.ConvertFromString(color.ToString());
                            left += ResourceReader.ReadInt(1036);
                            break;

                        case 5:
                            block.Text = symbol;
                            left += ResourceReader.ReadInt(1040);
                            break;

                        case 7:
                            block.Text = type;
                            left += ResourceReader.ReadInt(1044);
                            break;

                        case 8:
                            block.Text = signalName;
                            left += ResourceReader.ReadInt(1048);
                            break;

                        case 0:
                            block.Text = leftRuler;
                            left += ResourceReader.ReadInt(1052);
                            break;

                        case 1:
                            block.Text = rightRuler;
                            left += ResourceReader.ReadInt(1056);
                            break;

                        case 2:
                            block.Text = topRuler;
                            left += ResourceReader.ReadInt(1060);
                            break;

                        case 9:
                            // Six positions throw with their own pooled messages and anything else
                            // throws the shared message; all are rewrapped by the catch below with
                            // the same prefix as AddItemRow.
                            throw new Exception(StringPool.GetString(1428));

                        case 10:
                            throw new Exception(StringPool.GetString(1519));

                        case 13:
                            throw new Exception(StringPool.GetString(1612));

                        case 14:
                            throw new Exception(StringPool.GetString(1709));

                        case 11:
                            throw new Exception(StringPool.GetString(1806));

                        case 12:
                            throw new Exception(StringPool.GetString(1895));

                        default:
                            throw new Exception(StringPool.GetString(707));
                    }
                    this.canvas.Children.Add(block);
                }
                return ResourceReader.ReadInt(1064) != 0;
            }
            catch (Exception exception)
            {
                throw new Exception(StringPool.GetString(1355) + exception.Message);
            }
        }

        /// <summary>
        /// 印刷が終わる前にやらなければならない作業をしています。
        /// </summary>
        public void AlignColumns()
        {
            // The map is rebuilt on each call from the blocks' current margins, so this should run
            // once all rows are placed.
            this.blocksByLeft = new Hashtable();
            foreach (UIElement element in this.canvas.Children)
            {
                // Lines, images and TitleTextBlock header or page text are skipped; only table
                // cells and column header names are aligned.
                if (element is TextBlock)
                {
                    if (!(element is TitleTextBlock))
                    {
                        // Keys are boxed doubles, so blocks share a list only when their left
                        // margins are exactly equal.
                        if (!this.blocksByLeft.ContainsKey(((TextBlock)element).Margin.Left))
                        {
                            this.blocksByLeft.Add(((TextBlock)element).Margin.Left, new List<TextBlock>());
                        }
                        ((List<TextBlock>)this.blocksByLeft[((TextBlock)element).Margin.Left]).Add((TextBlock)element);
                    }
                }
            }
            ArrayList arrayList = new ArrayList();
            arrayList.AddRange(this.blocksByLeft.Keys);
            // Sorting the keys orders the columns from left to right.
            arrayList.Sort();
            for (int i = ResourceReader.ReadInt(1068); i < arrayList.Count; i += ResourceReader.ReadInt(1124))
            {
                double num2 = ResourceReader.ReadDouble(1072);
                double num3 = ResourceReader.ReadDouble(1080);
                foreach (TextBlock block in (List<TextBlock>)this.blocksByLeft[arrayList[i]])
                {
                    // The left is read from the blocks rather than the key, so a shift made to
                    // this column in the previous pass is carried forward.
                    num2 = block.Margin.Left;
                    // CellTextBlock group cells are skipped here, so only header names and item or
                    // text cells set the column's width.
                    if (!(block is CellTextBlock))
                    {
                        // Measure and Arrange must run before ActualWidth holds the rendered text
                        // width, since these blocks are never shown on screen.
                        block.Measure(new System.Windows.Size(ResourceReader.ReadDouble(1088), ResourceReader.ReadDouble(1096)));
                        block.Arrange(new Rect(block.DesiredSize));
                        if (block.ActualWidth > num3)
                        {
                            num3 = block.ActualWidth;
                        }
                    }
                }
                num3 += ResourceReader.ReadDouble(1104);
                // The comparison uses the next column's original key. For example, columns at 50,
                // 100 and 200 with a widest block of 70 plus padding 5 give 125 > 100, so the next
                // column moves to 125. On the next pass 125 plus 65 is 190, which stays below 200,
                // so nothing more moves.
                if ((i < (arrayList.Count - ResourceReader.ReadInt(1112))) && ((num2 + num3) > (double)arrayList[i + ResourceReader.ReadInt(1116)]))
                {
                    foreach (TextBlock block2 in (List<TextBlock>)this.blocksByLeft[arrayList[i + ResourceReader.ReadInt(1120)]])
                    {
                        Thickness margin = block2.Margin;
                        // Every block in the next column, group cells included, moves to the same
                        // new left, keeping that column aligned.
                        margin.Left = num2 + num3;
                        block2.Margin = margin;
                    }
                }
            }
        }

        /// <summary>
        /// ERiCa用
        /// 画像を表示したどこに表示させるかを決めるメソッド。
        /// </summary>
        /// <param name="image">ERiCa定数の画像。</param>
        public void PlaceImage(Image image)
        {
            // The image spans the full table width and is capped at imageHeight, the space
            // ApplyLayoutMode left between rowsTop and tableTop.
            image.Width = this.right - this.left;
            image.MaxHeight = this.imageHeight;
            // The image top is the current cursor, which is rowsTop when this is called right
            // after ApplyLayoutMode.
            Canvas.SetTop(image, (double)this.currentY);
            Canvas.SetLeft(image, (double)this.left);
            this.canvas.Children.Add(image);
            // The column headers are drawn at the fixed tableTop, not at the cursor, so they land
            // below the image area however tall the image turns out.
            this.WriteColumnHeaders();
            // Rows added afterwards start a resource offset below tableTop.
            this.currentY = this.tableTop + ResourceReader.ReadInt(1128);
        }

        /// <summary>
        /// Exposes the canvas holding every element this instance has drawn.
        /// </summary>
        public Canvas Canvas
        {
            get
            {
                return this.canvas;
            }
        }

        /// <summary>
        /// Marker type for header and page number text; AlignColumns skips it entirely.
        /// </summary>
        private class TitleTextBlock : TextBlock
        {
        }

        /// <summary>
        /// Marker type for group-row cells; AlignColumns moves these cells but does not measure
        /// them.
        /// </summary>
        private class CellTextBlock : TextBlock
        {
        }
    }
}
