using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DCT;
using GalbeVan;
using RendaNia;
using RendaNia.UIComponents;
using RendaNia.EventReporting;
using ParameterCell = DCT.ItemListObject;
using FailureDialog = RendaNia.UIComponents.FailureView;
using MainWindow3 = DCT.MainWindow;
using DownloadBuffer = GalbeVan.DLList;
using ColumnSorter = RendaNia.ListViewSorter;
using MessageBoxService = RendaNia.UIComponents.CustomMessageBox;

namespace App.Drives
{
    /// <summary>Interaktionslogik für CompareDriveUC.xaml</summary>
    public partial class DriveComparisonView : LiveUserControlBase
    {
        public class FilterSettings : ObservableBase
        {
            public bool m_noDifference;
            public bool m_parameterDifference;
            public bool m_parameterMissing;
            public bool m_parameterInvalid;

            public FilterSettings( bool initialState )
            {
                m_noDifference = initialState;
                m_parameterDifference = initialState;
                m_parameterMissing = initialState;
                m_parameterInvalid = initialState;
            }

            /// <summary>
            /// A true return means the row is filtered out. Each flag hides rows of its state, and
            /// states not listed are never hidden.
            /// </summary>
            public bool ShouldHide( ComparisonRow.DifferenceState state )
            {
                switch( state )
                {
                    case ComparisonRow.DifferenceState.NoDifferenceState:
                        return NoDifference;
                    case ComparisonRow.DifferenceState.InvalidIdState:
                        return InvalidID;
                    case ComparisonRow.DifferenceState.MissingTextState:
                        return Missing_Text;
                    case ComparisonRow.DifferenceState.DifferenceTextState:
                        return Difference_Text;
                    default:
                        return false;
                }
            }

            public string TextInvalidID
            {
                get 
                {
                    return DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 6891 ) );
                }
            }
            public string TextNoDifference
            {
                get
                {
                    return DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 6944 ) );
                }
            }
            public string TextMissing
            {
                get
                {
                    return DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 6997 ) );
                }
            }
            public string TextDifferent
            {
                get
                {
                    return DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 7050 ) );
                }
            }

            public bool NoDifference
            {
                set
                {
                    m_noDifference = value;
                    RaisePropertyChangedFor( () => this.NoDifference );
                }
                get
                {
                    return m_noDifference;
                }
            }
            public bool Difference_Text
            {
                set
                {
                    m_parameterDifference = value;
                    RaisePropertyChangedFor( () => this.Difference_Text );
                }
                get
                {
                    return m_parameterDifference;
                }
            }
            public bool Missing_Text
            {
                set
                {
                    m_parameterMissing = value;
                    RaisePropertyChangedFor( () => this.Missing_Text );
                }
                get
                {
                    return m_parameterMissing;
                }
            }
            public bool InvalidID
            {
                set
                {
                    m_parameterInvalid = value;
                    RaisePropertyChangedFor( () => this.InvalidID );
                }
                get
                {
                    return m_parameterInvalid;
                }
            }
        }

        public class ComparisonRow : INotifyPropertyChanged
        {
            public enum DifferenceState
            {
                InvalidIdState = 0,
                MissingTextState = 1,
                DifferenceTextState = 2,
                NoDifferenceState = 3
            }

            #region Attributes

            private ParameterCell m_firstItem;
            private ParameterCell m_secondItem;
            private bool m_firstIsLeft;
            private FilterSettings m_filteroptions;

            #endregion
            #region Constructors

            public ComparisonRow( ParameterCell first, ParameterCell second, FilterSettings options )
            {
                m_firstItem = first;
                m_secondItem = second;
                m_filteroptions = options;
                m_firstIsLeft = false;

                // The row listens to both cells and re-raises their changes as changes of its own
                // value columns. Two-cell rows subscribe to both cells, so neither cell may be
                // null.
                m_firstItem.PropertyChanged += FirstPropertyChanged;
                m_secondItem.PropertyChanged += SecondPropertyChanged;
            }

            /// <summary>
            /// This constructor is for default comparisons, where the second cell stays null. Every
            /// member that touches the second cell must first check m_firstIsLeft.
            /// </summary>
            public ComparisonRow( ParameterCell first, FilterSettings options )
            {
                m_firstItem = first;
                m_firstIsLeft = true;
                m_firstItem.PropertyChanged += FirstPropertyChanged;
                m_filteroptions = options;
            }

            #endregion
            #region Methods

            /// <summary>
            /// The data to be written into the first drive is checked here. For a default
            /// comparison it is the first item's own default, otherwise the second item's default.
            /// If that data can't be obtained, is a special type, or is invalid for the first item,
            /// the result is a failed row; otherwise it is a row marked not failed.
            /// </summary>
            public FailureRow CreateFailureRowForFirst()
            {
                if( m_firstIsLeft )
                {
                    if( m_firstItem.Item.ISSpecialType )
                    {
                        return new FailureRow( m_firstItem.ID, m_firstItem.Item.ItemName, EventDefinitionManager.GetDefinitionText( StringPool.ReadString( 7103 ) ), true );
                    }
                    if( m_firstItem.Item.IsInvalidValue( m_firstItem.Item.UnformattedDefault ) )
                    {
                        // --> notify ui in order to update solution button
                        FirePropertyChanged( m_firstValueColumnIdentifier );
                        return new FailureRow( m_firstItem.ID, m_firstItem.Item.ItemName, EventDefinitionManager.GetDefinitionText( StringPool.ReadString( 7114 ) ), true );
                    }
                }
                else
                {
                    object defaultData = null;
                    if( !m_secondItem.Item.TryGetDefaultData( ref defaultData ) )
                    {
                        return new FailureRow( m_secondItem.ID, m_secondItem.Item.ItemName, EventDefinitionManager.GetDefinitionText( StringPool.ReadString( 7125 ) ), true );
                    }
                    // When the source cell hides its value, the marker string is what gets
                    // validated, not the real default.
                    if( m_secondItem.IsValueHidden() )
                    {
                        defaultData = StringPool.ReadString( 1223 );
                    }
                    if( m_firstItem.Item.IsInvalidValue( defaultData ) )
                    {
                        // --> notify ui in order to update solution button
                        FirePropertyChanged( m_firstValueColumnIdentifier );
                        return new FailureRow( m_firstItem.ID, m_firstItem.Item.ItemName, EventDefinitionManager.GetDefinitionText( StringPool.ReadString( 7114 ) ), true );
                    }
                }
                return new FailureRow( m_firstItem.ID, m_firstItem.Item.ItemName, EventDefinitionManager.GetDefinitionText( StringPool.ReadString( 7136 ) ), false );
            }

            /// <summary>
            /// This mirrors CreateFailureRowForFirst in the other direction, checking the first
            /// item's default against the second item. It assumes a two-cell row, since
            /// m_secondItem is used without a null check.
            /// </summary>
            public FailureRow CreateFailureRowForSecond()
            {
                object defaultData = null;
                if( !m_firstItem.Item.TryGetDefaultData( ref defaultData ) )
                {
                    return new FailureRow( m_firstItem.ID, m_firstItem.Item.ItemName, EventDefinitionManager.GetDefinitionText( StringPool.ReadString( 7125 ) ), true );
                }
                if( m_firstItem.IsValueHidden() )
                {
                    defaultData = StringPool.ReadString( 1223 );
                }
                if( m_secondItem.Item.IsInvalidValue( defaultData ) )
                {
                    // --> notify ui in order to update solution button
                    FirePropertyChanged( m_secondValueColumnIdentifier );
                    return new FailureRow( m_secondItem.ID, m_secondItem.Item.ItemName, EventDefinitionManager.GetDefinitionText( StringPool.ReadString( 7114 ) ), true );
                }
                return new FailureRow( m_secondItem.ID, m_secondItem.Item.ItemName, EventDefinitionManager.GetDefinitionText( StringPool.ReadString( 7136 ) ), false );
            }

            #endregion
            #region Properties

            public int ID
            {
                get
                {
                    // The ID comes from the first cell unless that cell is a placeholder. If the
                    // ID doesn't parse as an integer, including the marker string, the result is
                    // 0.
                    int returnValue = 0;
                    string id = string.Empty;
                    if( !( m_firstItem is EmptyParameterCell ) )
                    {
                        id = m_firstItem.ID;
                    }
                    else
                    {
                        id = m_secondItem.ID;
                    }
                    int.TryParse( id, out returnValue );
                    return returnValue;
                }
            }

            public string Type
            {
                get
                {
                    if( !( m_firstItem is EmptyParameterCell ) )
                    {
                        return m_firstItem.Type;
                    }
                    return m_secondItem.Type;
                }
            }
            
            public string Index
            {
                get
                {
                    if( !( m_firstItem is EmptyParameterCell ) )
                    {
                        return m_firstItem.Index;
                    }
                    return m_secondItem.Index;
                }
            }

            public string VariableText
            {
                get
                {
                    if( !( m_firstItem is EmptyParameterCell ) )
                    {
                        return m_firstItem.VariableText;
                    }
                    return m_secondItem.VariableText;
                }
            }

            public string Min
            {
                get
                {
                    if( !( m_firstItem is EmptyParameterCell ) )
                    {
                        return m_firstItem.Min;
                    }
                    return m_secondItem.Min;
                }
            }

            public string Max
            {
                get
                {
                    if( !( m_firstItem is EmptyParameterCell ) )
                    {
                        return m_firstItem.Max;
                    }
                    return m_secondItem.Max;
                }
            }

            public string ValueFirst
            {
                get
                {
                    return m_firstItem.Value;
                }
            }

            private string RawValueFirst
            {
                get
                {
                    if( !( m_firstItem.Item.ISSpecialType ) || m_firstItem.Item.HasSpecialFormatHandlingNumber )
                    {
                        return m_firstItem.UnformattedValue;
                    }
                    return m_firstItem.Value;
                }
            }

            private string RawValueSecond
            {
                get
                {
                    if( m_firstIsLeft )
                    {
                        if( !m_firstItem.Item.ISSpecialType || m_firstItem.Item.HasSpecialFormatHandlingNumber )
                        {
                            return m_firstItem.UnformattedDefault;
                        }
                        return m_firstItem.Default;
                    }
                    else
                    {
                        if( !( m_secondItem.Item.ISSpecialType ) || m_secondItem.Item.HasSpecialFormatHandlingNumber )
                        {
                            return m_secondItem.UnformattedValue;
                        }
                        return m_secondItem.Value;
                    }
                }
            }

            public string ValueSecond
            {
                get
                {
                    if( m_firstIsLeft )
                    {
                        return m_firstItem.Default;
                    }
                    else
                    {
                        return m_secondItem.Value;
                    }
                }
            }

            public string Default
            {
                get
                {
                    if( !( m_firstItem is EmptyParameterCell ) )
                    {
                        return m_firstItem.Default;
                    }
                    return m_secondItem.Default;
                }
            }

            public string Unit
            {
                get
                {
                    if( !( m_firstItem is EmptyParameterCell ) )
                    {
                        return m_firstItem.Unit;
                    }
                    return m_secondItem.Unit;
                }
            }

            public bool Differences
            {
                get
                {
                    // A row with a placeholder cell on either side always counts as different,
                    // whatever the values are.
                    if( m_firstItem is EmptyParameterCell || m_secondItem is EmptyParameterCell )
                    {
                        return true;
                    }
                    // Equal raw strings mean no difference. Unformatted values are compared unless
                    // the item is a special type without number handling, in which case the
                    // formatted text is compared.
                    if( RawValueFirst == RawValueSecond )
                    {
                        return false;
                    }
                    return true;
                }
            }

            public bool OtherMissing
            {
                get
                {
                    // Rows compared against defaults never report a missing counterpart. Otherwise
                    // a row with a placeholder on either side is reported missing only when its ID
                    // is not the marker string that InvalidID checks for.
                    if( m_firstIsLeft == false && (( m_firstItem is EmptyParameterCell ) || ( m_secondItem is EmptyParameterCell )) )
                    {
                        if( !InvalidID )// only true when parameter is known
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }

            public bool InvalidID
            {
                get
                {
                    if( m_firstIsLeft == false )
                    {
                        // In a drive-to-drive comparison, a cell whose ID equals the marker string
                        // makes the whole row invalid. Default comparisons never yield this state.
                        if( m_firstItem.ID == StringPool.ReadString( 1223 ) || m_secondItem.ID == StringPool.ReadString( 1223 ) )
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }

            public ParameterCell First
            {
                get
                {
                    return m_firstItem;
                }
            }

            public ParameterCell Second
            {
                get
                {
                    return m_secondItem;
                }
            }

            public string StateText
            {
                get
                {
                    if( OtherMissing )
                    {
                        return DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 6997 ) );
                    }
                    if( InvalidID )
                    {
                        return DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 6891 ) );
                    }
                    if( Differences )
                    {
                        return DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 7050 ) );
                    }
                    return DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 6944 ) );
                }
            }

            public bool Hide
            {
                get
                {
                    return m_filteroptions.ShouldHide( State );
                }
            }

            public DifferenceState State
            {
                get
                {
                    // The order of checks decides the state. Missing wins over invalid, invalid
                    // wins over different, and no difference is the fallback. StateText applies
                    // the same order, so the two must be changed together.
                    if( OtherMissing )
                    {
                        return DifferenceState.MissingTextState;
                    }
                    if( InvalidID )
                    {
                        return DifferenceState.InvalidIdState;
                    }
                    if( Differences )
                    {
                        return DifferenceState.DifferenceTextState;
                    }
                    return DifferenceState.NoDifferenceState;
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            #endregion

            private void FirePropertyChanged( string name )
            {
                if( this.PropertyChanged != null )
                {
                    this.PropertyChanged( this, new PropertyChangedEventArgs( name ) );
                    // Every cell change also raises the two result-related names, so that the
                    // state column and the filter-driven displays are refreshed together with the
                    // value column.
                    this.PropertyChanged( this, new PropertyChangedEventArgs( StringPool.ReadString( 7147 ) ) );
                    this.PropertyChanged( this, new PropertyChangedEventArgs( m_resultIdentifier ) );
                }
            }

            private void SecondPropertyChanged( object sender, PropertyChangedEventArgs e )
            {
                FirePropertyChanged( m_secondValueColumnIdentifier );
            }

            private void FirstPropertyChanged( object sender, PropertyChangedEventArgs e )
            {
                FirePropertyChanged( m_firstValueColumnIdentifier );
            }
        }

        private class LengthComparer : IComparer<string>
        {
            #region Compare

            public int Compare( string s1, string s2 )
            {
                // Strings are ordered by length only, so strings of equal length compare as equal
                // and their relative order after sorting is not fixed.
                int length = s1.Length;
                return length.CompareTo( s2.Length );
            }

            #endregion
        }

        private class TextTable
        {
            private const int ColumnSpacing = 3;

            private List<TextColumn> m_columns;
            private int m_currentLine;

            public TextTable()
            {
                m_columns = new List<TextColumn>();
            }

            public string Render()
            {
                string line = string.Empty;
                foreach( TextColumn column in m_columns )
                {
                    // Padding comes only before the first column. Each following column relies on
                    // its own header and cell padding to keep the columns apart.
                    if( m_columns.IndexOf( column ) == 0 )
                    {
                        for( int i = 0; i < ColumnSpacing; i++ )
                        {
                            line += StringPool.ReadString( 5255 );
                        }
                    }
                    line += column.Header;
                }
                return line;
            }

            public bool NextLine( out string line )
            {
                line = string.Empty;
                // The line count is taken from the first column, so all columns are expected to
                // hold the same number of cells. Indexing a shorter column throws.
                if( m_columns.Count != 0 && m_currentLine < m_columns[0].Cells.Count )
                {
                    foreach( TextColumn column in m_columns )
                    {
                        if( m_columns.IndexOf( column ) == 0 )
                        {
                            for( int i = 0; i < ColumnSpacing; i++ )
                            {
                                line += StringPool.ReadString( 5255 );
                            }
                        }
                        line += column.GetPaddedCell( m_currentLine );
                    }
                    m_currentLine += 1;
                    return true;
                }
                // Once the end is reached, the cursor resets so the same table can be enumerated
                // again.
                m_currentLine = 0;
                line = string.Empty;
                return false;
            }

            public List<TextColumn> Columns
            {
                get
                {
                    return m_columns;
                }
            }
        }

        private class TextColumn
        {
            private const int ColumnSpacing = 3;

            #region Attributes

            private List<string> m_columValues;
            private string m_stringValue = string.Empty;
            private string m_longestCode = string.Empty;

            #endregion
            #region Constructors

            public TextColumn( string stringValue, List<string> values )
            {
                m_stringValue = stringValue;
                m_columValues = values;

                List<string> sortlist = new List<string>();

                foreach( string value in values )
                {
                    sortlist.Add( value );
                }

                sortlist.Sort( new LengthComparer() );
                // The values list must not be empty, or indexing Count - 1 throws. The header is
                // padded to at least the longest cell plus three spaces. For example, a header of
                // 2 characters over cells of up to 10 characters is padded to 13.
                m_longestCode = sortlist[sortlist.Count - 1];

                if( m_stringValue.Length < ( m_longestCode.Length + ColumnSpacing ) )
                {
                    while( m_stringValue.Length < ( m_longestCode.Length + ColumnSpacing ) )
                    {
                        m_stringValue += StringPool.ReadString( 5255 );
                    }
                }
                else // add standard size between next column
                {
                    for( int i = 0; i < ColumnSpacing; i++ )
                    {
                        m_stringValue += StringPool.ReadString( 5255 );
                    }
                }
            }

            #endregion
            #region Methods

            public string GetPaddedCell( int index )
            {
                string value = m_columValues[index];

                // Cells are padded to the header width. A cell at least that wide gets a single
                // separator instead, which shifts the later columns on that line.
                if( value.Length < m_stringValue.Length )
                {
                    while( value.Length < m_stringValue.Length )
                    {
                        value += StringPool.ReadString( 5255 );
                    }
                }
                else
                {
                    value += StringPool.ReadString( 5255 );
                }
                return value;
            }

            #endregion
            #region Properties

            public string Header
            {
                get
                {
                    return m_stringValue;
                }
            }

            public List<string> Cells
            {
                get
                {
                    return m_columValues;
                }
            }

            public string LongestCell
            {
                get
                {
                    return m_longestCode;
                }
            }

            #endregion
        }

        private delegate bool? FailureDialogCallback( List<FailureRow> rows, string buttonTooltip );

        #region Attributes

        private const string m_typeColumnIdentifier = "Type";
        private const string m_indexColumnIdentifier = "Index";
        private const string m_variableTextColumnIdentifier = "VariableText";
        private const string m_idColumnIdentifier = "ID";
        private const string m_firstValueColumnIdentifier = "ValueFirst";
        private const string m_secondValueColumnIdentifier = "ValueSecond";
        private const string m_resultIdentifier = "StateText";

        private ICommand _saveReportCommand = null;
        private ICommand _copyAllToSecondCommand = null;
        private ICommand _copySelectedToSecondCommand = null;
        private ICommand _copyAllToFirstCommand = null;
        private ICommand _copySelectedToFirstCommand = null;
        private ICommand _showParamValueCommand = null;
        private ICommand _showParamCommand = null;
        private ICommand _showValueCommand = null;
        private ICommand _filterByResultCommand = null;

        // shows monitoring values
        private bool m_leftParamRemark = false;
        // shows parameters
        private bool m_rightParamRemark = false;
        private ObservableCollection<ComparisonRow> m_dataToSortObservable = null;
        private ObservableCollection<VersionListItem> m_filterObservable = null;
        ICollectionView m_view;
        FilterSettings m_filter;
        XmlDataProvider m_xmldata;
        private bool m_compareWithDefault = false;
        private Drive m_drive1 = null;
        private Drive m_fullDrive = null;
        private Drive m_drive2 = null;

        #endregion
        #region Constructors

        public DriveComparisonView( Drive drive )
            : this( drive, null )
        {
        }

        public DriveComparisonView( Drive drive1, Drive drive2 )
            : base( drive1 )
        {
            // Configured constants decide whether parameters are shown at first and whether filter
            // flags start out set. Monitoring values start out hidden.
            m_rightParamRemark = ConstantPool.ReadInt32( 1260 ) != 0;

            m_dataToSortObservable = new ObservableCollection<ComparisonRow>();
            m_filterObservable = new ObservableCollection<VersionListItem>();
            m_filter = new FilterSettings( ConstantPool.ReadInt32( 1264 ) != 0 );

            try
            {
                // The DataContext must be set before InitializeComponent so that the toolbar
                // command bindings resolve against this instance.
                DataContext = this;

                this.InitializeComponent();

                MainWindow3 main = Application.Current.MainWindow as MainWindow3;
                // The tooltips and labels set up later bind to this XML resource, so it has to be
                // loaded before AllButtonVisibility runs.
                m_xmldata = ( XmlDataProvider )main.FindResource( StringPool.ReadString( 1278 ) );

                m_drive1 = drive1;

                InitializeColumns();
                TooltipForCommand();
                AllButtonVisibility();
                InitNotification();

                // With a single drive the list starts empty, and rows come only after a comparison
                // is chosen.
                if( drive2 != null )
                {
                    CreateCompareArrayList( drive1, drive2 );
                }
                this.differenceList.ItemsSource = m_dataToSortObservable;
                this.summaryList.ItemsSource = m_filterObservable;

                m_view = ( CollectionView )CollectionViewSource.GetDefaultView( this.differenceList.ItemsSource );
                // Only one filter is attached to the shared default view, so constructing again
                // for the same collection does not stack handlers.
                if( m_view.Filter == null )
                {
                    m_view.Filter += FilterResults;
                }
            }
            catch( Exception exception )
            {
                EventStorage.AddAndReport( new DCTEvent( EventDefinitionManager.GetDefinitionText( StringPool.ReadString( 6880 ) ) + EventDefinitionManager.FormatException( exception.Message ), DCTEvent.EventType.ERROR ) );
            }
        }

        #endregion
        #region Properties

        public ICommand SaveReportCommand
        {
            get
            {
                return _saveReportCommand ?? ( _saveReportCommand = new RelayCommand( p => this.ShowSaveReportDialog(), p => this.SaveReport_Allowed() ) );
            }
        }

        public ICommand CopyAllToSecondCommand
        {
            get
            {
                return _copyAllToSecondCommand ?? ( _copyAllToSecondCommand = new RelayCommand( p => this.CopyAllToSecond(), p => this.SetAllFromFirst_Allowed() ) );
            }
        }

        public ICommand CopySelectedToSecondCommand
        {
            get
            {
                return _copySelectedToSecondCommand ?? ( _copySelectedToSecondCommand = new RelayCommand( p => this.CopySelectedToSecond(), p => this.SetSelectedFromFirst_Allowed() ) );
            }
        }

        public ICommand CopyAllToFirstCommand
        {
            get
            {
                return _copyAllToFirstCommand ?? ( _copyAllToFirstCommand = new RelayCommand( p => this.CopyAllToFirst(), p => this.SetAllFromSecond_Allowed() ) );
            }
        }

        public ICommand CopySelectedToFirstCommand
        {
            get
            {
                return _copySelectedToFirstCommand ?? ( _copySelectedToFirstCommand = new RelayCommand( p => this.CopySelectedToFirst(), p => this.SetSelectedFromSecond_Allowed() ) );
            }
        }

        public ICommand ShowParamValueCommand
        {
            get
            {
                return _showParamValueCommand ?? ( _showParamValueCommand = new RelayCommand( p => this.ShowParamValue( true, true ), p => this.ShowParamValue_Allowed( true, true ) ) );
            }
        }

        public ICommand ShowParamCommand
        {
            get
            {
                return _showParamCommand ?? ( _showParamCommand = new RelayCommand( p => this.ShowParamValue( true, false ), p => this.ShowParamValue_Allowed( true, false ) ) );
            }
        }

        public ICommand ShowValueCommand
        {
            get
            {
                return _showValueCommand ?? ( _showValueCommand = new RelayCommand( p => this.ShowParamValue( false, true ), p => this.ShowParamValue_Allowed( false, true ) ) );
            }
        }

        public ICommand FilterByResultCommand
        {
            get
            {
                return _filterByResultCommand ?? ( _filterByResultCommand = new RelayCommand( p => this.FilterByResults() ) );
            }
        }

        private ObservableCollection<ComparisonRow> SortedList
        {
            set
            {
                // The bound collection is cleared and refilled in place rather than replaced, so
                // the ItemsSource and the filtered default view set up in the constructor stay
                // attached to the same instance.
                m_dataToSortObservable.Clear();

                // Rows are ordered only by whether their Differences flag equals a configured
                // constant, so OrderBy puts rows where the comparison is false first. OrderBy is
                // stable, so rows keep the collection order within each of the two groups.
                IEnumerable<ComparisonRow> sortQuery = value.OrderBy( n => ( n.Differences ? 1 : 0 ) == ConstantPool.ReadInt32( 1256 ) );

                List<ComparisonRow> sortedlist = sortQuery.ToList();

                foreach( ComparisonRow to in sortedlist )
                {
                    m_dataToSortObservable.Add( to );
                }
            }
        }

        #endregion
        #region Methods

        private void InitializeColumns()
        {
            (( GridView )summaryList.View).Columns.Clear();
            AddColumn( StringPool.ReadString( 2409 ), string.Empty, summaryList );
            AddColumn( StringPool.ReadString( 2418 ), StringPool.ReadString( 2429 ), summaryList );
            AddColumn( StringPool.ReadString( 2482 ), StringPool.ReadString( 2505 ), summaryList );

            (( GridView )differenceList.View).Columns.Clear();
            AddColumn( m_typeColumnIdentifier, StringPool.ReadString( 2567 ), differenceList );

            DCT.Settings.ColumnOption option = null;
            while( DCT.App.Options.ParameterAndValueOptions.NextColumn( out option ) )
            {
                if( option.Name == ColumnName.Index )
                {
                    AddColumn( m_indexColumnIdentifier, StringPool.ReadString( 2631 ), differenceList );
                }
                else if( option.Name == ColumnName.VariableText )
                {
                    AddColumn( m_variableTextColumnIdentifier, StringPool.ReadString( 2709 ), differenceList );
                }
                else if( option.Name == ColumnName.ID )
                {
                    AddColumn( m_idColumnIdentifier, StringPool.ReadString( 2767 ), differenceList );
                }
            }

            AddColumn( m_firstValueColumnIdentifier, StringPool.ReadString( 2429 ), differenceList );
            AddColumn( m_secondValueColumnIdentifier, StringPool.ReadString( 2505 ), differenceList );
            AddColumn( m_resultIdentifier, StringPool.ReadString( 2883 ), differenceList );
        }

        // Create Column and Bindings for Table
        private void AddColumn( string binding, string text, ListView view )
        {
            Binding columnBinding = new Binding( binding );

            GridViewColumn column = new GridViewColumn();
            column.Header = DCT.App.Language.GetValueFromLanguageFileByID( text );
            column.DisplayMemberBinding = columnBinding;

            (( GridView )view.View).Columns.Add( column );
        }

        private void UpdateIcon( ButtonBase button, string filename )
        {
            Image img = WPFTools.LoadImageFromFile( filename );
            if( img != null )
            {
                img.Style = ( Style )Application.Current.Resources[StringPool.ReadString( 2936 )];
                button.Content = img;
            }
        }

        private void GridViewColumnAutosize( GridViewColumn column )
        {
            // Assigning the actual width and then NaN forces WPF to measure the column again, so
            // it fits its current content. If the width was already NaN, assigning NaN again would
            // do nothing.
            if( double.IsNaN( column.Width ) )
            {
                column.Width = column.ActualWidth;
            }
            column.Width = double.NaN;
        }

        private void TooltipForCommand()
        {
            try
            {
                string exe = AppDomain.CurrentDomain.BaseDirectory;

                UpdateIcon( openButton, System.IO.Path.Combine( exe, StringPool.ReadString( 2967 ) ) );
                UpdateIcon( filterButton, System.IO.Path.Combine( exe, StringPool.ReadString( 3016 ) ) );
                UpdateIcon( exportButton, System.IO.Path.Combine( exe, StringPool.ReadString( 3047 ) ) );
                UpdateIcon( refreshButton, System.IO.Path.Combine( exe, StringPool.ReadString( 3084 ) ) );
                UpdateIcon( saveReportButton, System.IO.Path.Combine( exe, StringPool.ReadString( 3115 ) ) );
                UpdateIcon( copySelectedToFirstButton, System.IO.Path.Combine( exe, StringPool.ReadString( 3170 ) ) );
                UpdateIcon( copyAllToSecondButton, System.IO.Path.Combine( exe, StringPool.ReadString( 3225 ) ) );
                UpdateIcon( copySelectedToSecondButton, System.IO.Path.Combine( exe, StringPool.ReadString( 3282 ) ) );
                UpdateIcon( copyAllToFirstButton, System.IO.Path.Combine( exe, StringPool.ReadString( 3339 ) ) );
                UpdateIcon( showParamButton, System.IO.Path.Combine( exe, StringPool.ReadString( 3388 ) ) );
                UpdateIcon( showParamValueButton, System.IO.Path.Combine( exe, StringPool.ReadString( 3463 ) ) );
                UpdateIcon( showValueButton, System.IO.Path.Combine( exe, StringPool.ReadString( 3516 ) ) );
                UpdateIcon( contextMenuButton, System.IO.Path.Combine( exe, StringPool.ReadString( 3561 ) ) );
            }
            catch( Exception exc )
            {
                throw new Exception( StringPool.ReadString( 3596 ) + exc.Message );
            }
        }

        private void AllButtonVisibility()
        {
            try
            {
                // Save report tooltip
                Binding b = new Binding();
                b.Source = m_xmldata;
                b.XPath = StringPool.ReadString( 3655 );
                BindingExpressionBase bexp = this.saveReportButton.SetBinding( FrameworkElement.ToolTipProperty, b );

                // Copy all to first tooltip
                b = new Binding();
                b.Source = m_xmldata;
                b.XPath = StringPool.ReadString( 3732 );
                bexp = this.copyAllToFirstButton.SetBinding( FrameworkElement.ToolTipProperty, b );

                // Copy all to second tooltip
                b = new Binding();
                b.Source = m_xmldata;
                b.XPath = StringPool.ReadString( 3813 );
                bexp = this.copyAllToSecondButton.SetBinding( FrameworkElement.ToolTipProperty, b );

                // Copy selected to first tooltip
                b = new Binding();
                b.Source = m_xmldata;
                b.XPath = StringPool.ReadString( 3890 );
                bexp = this.copySelectedToFirstButton.SetBinding( FrameworkElement.ToolTipProperty, b );

                // Copy selected to second tooltip
                b = new Binding();
                b.Source = m_xmldata;
                b.XPath = StringPool.ReadString( 3967 );
                bexp = this.copySelectedToSecondButton.SetBinding( FrameworkElement.ToolTipProperty, b );

                // Filter tooltip
                b = new Binding();
                b.Source = m_xmldata;
                b.XPath = StringPool.ReadString( 4044 );
                bexp = this.filterButton.SetBinding( FrameworkElement.ToolTipProperty, b );

                // Export tooltip
                b = new Binding();
                b.Source = m_xmldata;
                b.XPath = StringPool.ReadString( 4121 );
                bexp = this.exportButton.SetBinding( FrameworkElement.ToolTipProperty, b );

                // Refresh tooltip
                b = new Binding();
                b.Source = m_xmldata;
                b.XPath = StringPool.ReadString( 4198 );
                bexp = this.refreshButton.SetBinding( FrameworkElement.ToolTipProperty, b );

                // Open tooltip
                b = new Binding();
                b.Source = m_xmldata;
                b.XPath = StringPool.ReadString( 4259 );
                bexp = this.openButton.SetBinding( FrameworkElement.ToolTipProperty, b );

                // Compare button text
                b = new Binding();
                b.Source = m_xmldata;
                b.XPath = StringPool.ReadString( 4320 );
                bexp = this.compareButton.SetBinding( ContentControl.ContentProperty, b );

                // First drive label
                b = new Binding();
                b.Source = m_xmldata;
                b.XPath = StringPool.ReadString( 4397 );
                bexp = this.firstDriveLabel.SetBinding( ContentControl.ContentProperty, b );

                this.firstDriveName.Text = m_drive1.DriveName;

                // Second drive label
                b = new Binding();
                b.Source = m_xmldata;
                b.XPath = StringPool.ReadString( 4474 );
                bexp = this.secondDriveLabel.SetBinding( ContentControl.ContentProperty, b );

                // ShowParam Tooltip
                b = new Binding();
                b.Source = m_xmldata;
                b.XPath = StringPool.ReadString( 4551 );
                bexp = this.showParamButton.SetBinding( FrameworkElement.ToolTipProperty, b );

                // ShowParamValue Tooltip
                b = new Binding();
                b.Source = m_xmldata;
                b.XPath = StringPool.ReadString( 4632 );
                bexp = this.showParamValueButton.SetBinding( FrameworkElement.ToolTipProperty, b );

                // ShowValue Tooltip
                b = new Binding();
                b.Source = m_xmldata;
                b.XPath = StringPool.ReadString( 4713 );
                bexp = this.showValueButton.SetBinding( FrameworkElement.ToolTipProperty, b );

                // Result filter Tooltip
                b = new Binding();
                b.Source = m_xmldata;
                b.XPath = StringPool.ReadString( 4794 );
                bexp = this.contextMenuButton.SetBinding( FrameworkElement.ToolTipProperty, b );
            }
            catch( Exception exc )
            {
                throw new Exception( StringPool.ReadString( 4871 ) + exc.Message );
            }
        }

        /// <summary>
        /// In a default comparison, each row pairs an item with its own default, and m_drive2 is
        /// cleared so reports and copy commands treat the second side as defaults.
        /// </summary>
        private void Compare_with_Default( Drive drive )
        {
            if( drive != null )
            {
                m_fullDrive = drive;
                m_drive2 = null;
                CreateVersionTable( drive, null );
                m_compareWithDefault = true;

                List<ParameterCell> items = new List<ParameterCell>();
                CollectItems( drive, drive.RootGroup, ref items );

                SortedList = new ObservableCollection<ComparisonRow>( items.ConvertAll( item => new ComparisonRow( item, m_filter ) ) );
                if( m_dataToSortObservable.Count == 0 )
                {
                    CompareNotification();
                }
            }
        }

        /// <summary>
        /// Compares with a parameter file or user set the user picks, read into a drive of its own.
        /// </summary>
        private void Compare_with_File()
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Parameter file (.dpd)|*.dpd|User set (.par)|*.par";
            if( dialog.ShowDialog( ParentWindow ) != true )
            {
                return;
            }
            try
            {
                CreateCompareArrayList( m_drive1, DriveFileOpener.Open( dialog.FileName ) );
            }
            catch( Exception exc )
            {
                EventStorage.AddAndReport( new DCTEvent( EventDefinitionManager.GetDefinitionText( "MAIN1" ) + EventDefinitionManager.FormatException( exc.Message ), DCTEvent.EventType.ERROR ) );
            }
        }

        private void CreateCompareArrayList( Drive firstDrive, Drive secondDrive )
        {
            if( firstDrive == null || secondDrive == null )
            {
                return;
            }

            // Drives of different product types are not compared, and the previous rows stay as
            // they were, with the drives they were compared against.
            if( firstDrive.CommunicationSettings.Info.DriveModelType != secondDrive.CommunicationSettings.Info.DriveModelType )
            {
                MessageBoxResult result = MessageBoxService.Show( Application.Current.MainWindow, EventDefinitionManager.GetDefinitionText( StringPool.ReadString( 5196 ) ), EventDefinitionManager.GetDefinitionText( StringPool.ReadString( 5207 ) ), MessageBoxButton.OK, MessageBoxImage.Warning );
                return;
            }

            m_fullDrive = firstDrive;
            m_drive2 = secondDrive;

            CreateVersionTable( firstDrive, secondDrive );
            m_compareWithDefault = false;

            List<ParameterCell> firstItems = new List<ParameterCell>();
            CollectItems( firstDrive, firstDrive.RootGroup, ref firstItems );
            List<ParameterCell> secondItems = new List<ParameterCell>();
            CollectItems( secondDrive, secondDrive.RootGroup, ref secondItems );

            // items of the second drive without counterpart in the first drive
            List<ParameterCell> remaining = new List<ParameterCell>();
            foreach( ParameterCell item in secondItems )
            {
                remaining.Add( item );
            }

            ObservableCollection<ComparisonRow> rows = new ObservableCollection<ComparisonRow>();
            foreach( ParameterCell row in firstItems )
            {
                ParameterCell match = null;
                // Items whose ID is the marker string never get matched. Each one gets a
                // placeholder partner, so it shows as invalid.
                if( row.ID != StringPool.ReadString( 1223 ) )
                {
                    // Only the first second-drive item with the same ID is paired. Duplicate IDs
                    // in the second drive leave the extra items in the remaining list.
                    match = secondItems.Find( item => item.ID == row.ID );
                    if( match != null )
                    {
                        ParameterCell other = remaining.Find( item => item.ID == row.ID );
                        if( other != null )
                        {
                            remaining.Remove( other );
                        }
                    }
                    else
                    {
                        match = new EmptyParameterCell();
                    }
                }
                else
                {
                    match = new EmptyParameterCell();
                }
                rows.Add( new ComparisonRow( row, match, m_filter ) );
            }

            // Second-drive items that were never matched are appended after the first drive's
            // items, each with a placeholder on the left.
            foreach( ParameterCell item in remaining )
            {
                rows.Add( new ComparisonRow( new EmptyParameterCell(), item, m_filter ) );
            }

            SortedList = rows;
            if( m_dataToSortObservable.Count == 0 )
            {
                CompareNotification();
            }
        }

        /// <summary>
        /// The table gets a row per comparable identification entry of either drive, named by the
        /// entry's language ID, with each drive's value of that entry.
        /// </summary>
        private void CreateVersionTable( Drive drive1, Drive drive2 )
        {
            m_filterObservable.Clear();

            DriveIdentification first = drive1 == null ? null : drive1.CommunicationSettings.Info.VersionInfos;
            DriveIdentification second = drive2 == null ? null : drive2.CommunicationSettings.Info.VersionInfos;
            List<string> keys = new List<string>();
            foreach( DriveIdentification infos in new DriveIdentification[] { first, second } )
            {
                if( infos != null )
                {
                    keys.AddRange( infos.Infos.Keys.Where( key => !keys.Contains( key ) && infos.Infos[key].Comparable ).ToList() );
                }
            }
            foreach( string key in keys )
            {
                VersionListItem row = new VersionListItem();
                IdentificationValue info = first != null && first.Infos.ContainsKey( key ) ? first.Infos[key] : second.Infos[key];
                row.Name = DCT.App.Language.GetValueFromLanguageFileByID( info.LanguageID );
                row.Value = first == null ? null : first.GetInfo( key ).Value;
                row.SecondValue = second == null ? null : second.GetInfo( key ).Value;
                m_filterObservable.Add( row );
            }
        }

        void CompareNotification()
        {
            string caption = DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 5554 ) );
            string msg = DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 5607 ) );
            MessageBoxResult result = MessageBoxService.Show( Application.Current.MainWindow, msg, caption, MessageBoxButton.OK, MessageBoxImage.Warning );
        }

        // Collects the visible parameters and values of a group and its subgroups
        private void CollectItems( Drive drive, ItemGroup group, ref List<ParameterCell> items )
        {
            if( group == null )
            {
                return;
            }

            foreach( Element element in group.Children )
            {
                // Invisible groups are skipped along with all their children. Only items of the
                // kinds currently switched on are collected.
                if( element.Visible )
                {
                    if( element is ItemGroup )
                    {
                        CollectItems( drive, ( ItemGroup )element, ref items );
                    }
                    if( element is Item )
                    {
                        Item item = element as Item;
                        if( ( item.IsParameter() && m_rightParamRemark ) || ( item.IsValue() && m_leftParamRemark ) )
                        {
                            items.Add( new ParameterCell( drive, item ) );
                        }
                    }
                }
            }
        }

        private bool HasVisibleItems( ItemGroup group )
        {
            foreach( Element element in group.Children )
            {
                if( element is Item && element.Visible )
                {
                    Item item = element as Item;
                    if( item.IsParameter() || item.IsValue() )
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private List<ComparisonRow> GetSelectedRows()
        {
            List<ComparisonRow> rows = new List<ComparisonRow>();
            if( m_dataToSortObservable != null )
            {
                if( differenceList.SelectedItems.Count > 0 )
                {
                    foreach( ComparisonRow to in differenceList.SelectedItems )
                    {
                        // Only rows with two real cells, a difference, and a parameter on the
                        // first side can be copied. Hidden rows are included here if they are
                        // selected.
                        if( !( to.First is EmptyParameterCell ) && !( to.Second is EmptyParameterCell ) )
                        {
                            if( to.Differences && to.First.Item.IsParameter() ) // only valid items with differences
                            {
                                rows.Add( to );
                            }
                        }
                    }
                }
            }
            return rows;
        }

        private List<ComparisonRow> GetFilteredList()
        {
            List<ComparisonRow> rows = new List<ComparisonRow>();

            if( m_dataToSortObservable != null )
            {
                foreach( ComparisonRow to in m_dataToSortObservable )
                {
                    if( !( to.First is EmptyParameterCell ) && !( to.Second is EmptyParameterCell ) )
                    {
                        if( to.Differences && to.First.Item.IsParameter() ) // only valid items with differences
                        {
                            // Unlike the selection, this list leaves out rows that the current
                            // filter hides.
                            if( !to.Hide )
                            {
                                rows.Add( to );
                            }
                        }
                    }
                }
            }
            return rows;
        }

        private void CreateFailureResultWindowThread( List<FailureRow> list, string buttonTooltip )
        {
            if( list == null || list.Count == 0 )
            {
                return;
            }

            // The dialog has to be created on the UI thread, so calls from other threads are
            // passed through the dispatcher synchronously.
            if( this.Dispatcher.CheckAccess() )
            {
                ShowDialogCopyDownloadResults( list, buttonTooltip );
                return;
            }
            this.Dispatcher.Invoke( DispatcherPriority.Normal, new FailureDialogCallback( ShowDialogCopyDownloadResults ), list, buttonTooltip );
        }

        private FailureDialog CreateFailureResultWindow( string buttonTooltip )
        {
            FailureDialog browser = new FailureDialog(
                buttonTooltip + StringPool.ReadString( 2270 ) + DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 5660 ) ),
                string.Empty,
                DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 2767 ) ),
                DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 5713 ) ),
                DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 2883 ) ),
                DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 5750 ) ) );
            MainWindow3 main = Application.Current.MainWindow as MainWindow3;

            browser.Owner = main;
            browser.Icon = main.Icon;

            return browser;
        }

        private bool? ShowDialogCopyDownloadResults( List<FailureRow> rows, string buttonTooltip )
        {
            FailureDialog window = CreateFailureResultWindow( buttonTooltip );

            foreach( FailureRow row in rows )
            {
                window.FailureRowsData.Add( row );
            }
            return window.ShowDialog();
        }

        private void CreateDownloadThread( Drive drive, List<Item> list )
        {
            if( drive == null || list == null )
            {
                return;
            }
            MainWindow3 main = Application.Current.MainWindow as MainWindow3;
            // Any previous buffer is replaced. A download job is queued only for drives that are
            // online; otherwise the buffer is just stored.
            drive.DownloadItemsBuffer =
                new DownloadBuffer( list, ConstantPool.ReadInt32( 860 ) != 0, ConstantPool.ReadInt32( 864 ) != 0 );

            // This assumes the window manager holds a window for this drive.
            if( drive.IsOnline )
            {
                main.WindowManager.DriveWindows[drive].ParameterBrowser.ActiveDownloadSelected();
            }
        }

        private void SaveReportAsCsv( string fileName )
        {
            StreamWriter writer = null;
            try
            {
                string separator = StringPool.ReadString( 5787 );
                string content = "";

                content = content + DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 5790 ) ) + separator + DateTime.Now.ToString( StringPool.ReadString( 5827 ) ) + Environment.NewLine;
                content = content + DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 5866 ) ) + separator + m_fullDrive.DriveName + Environment.NewLine;
                content = content + DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 5919 ) ) + separator;
                if( m_drive2 != null )
                {
                    content += m_drive2.DriveName;
                }
                else
                {
                    content += DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 5972 ) );
                }
                content += Environment.NewLine;
                content += Environment.NewLine;

                GridView gvTable = this.differenceList.View as GridView;
                if( gvTable != null )
                {
                    foreach( GridViewColumn gvc in gvTable.Columns )
                    {
                        content = content + gvc.Header.ToString() + separator;
                    }
                    content += StringPool.ReadString( 6025 );

                    foreach( ComparisonRow to in m_dataToSortObservable )
                    {
                        if( !to.Hide )
                        {
                            content = content + to.Type + separator;

                            DCT.Settings.ColumnOption option = null;
                            while( DCT.App.Options.ParameterAndValueOptions.NextColumn( out option ) )
                            {
                                if( option.Name == ColumnName.Index )
                                {
                                    // The index field is written with a leading pad string, which
                                    // the data table and text exports do not add.
                                    content = content + StringPool.ReadString( 5255 ) + to.Index + separator;
                                }
                                else if( option.Name == ColumnName.VariableText )
                                {
                                    content = content + to.VariableText + separator;
                                }
                                else if( option.Name == ColumnName.ID )
                                {
                                    content = content + to.ID + separator;
                                }
                            }

                            content = content + to.ValueFirst + separator;
                            content = content + to.ValueSecond + separator;
                            content = content + to.StateText + StringPool.ReadString( 6025 );
                        }
                    }
                }

                // A configured constant decides whether the file is appended to or overwritten.
                // The file is opened only after the whole content has been built, so a failure
                // while building writes nothing.
                writer = new StreamWriter( fileName, ConstantPool.ReadInt32( 928 ) != 0 );
                writer.Write( content );
            }
            catch( Exception exc )
            {
                EventStorage.AddAndReport( new DCTEvent( EventDefinitionManager.GetDefinitionText( StringPool.ReadString( 6028 ) ) + EventDefinitionManager.FormatException( exc.Message ), DCTEvent.EventType.ERROR ) );
            }
            finally
            {
                if( writer != null )
                {
                    writer.Close();
                }
            }
        }

        public DataTable ToDataTable()
        {
            try
            {
                ICollectionView view = CollectionViewSource.GetDefaultView( this.differenceList.ItemsSource );

                DataTable dtbl = new DataTable();

                GridView grdvw = this.differenceList.View as GridView;
                if( grdvw != null )
                {
                    foreach( GridViewColumn gv in grdvw.Columns )
                    {
                        dtbl.Columns.Add( gv.Header.ToString() );
                    }

                    // The lock is taken on the collection itself. It only excludes other code that
                    // locks the same object, not changes made through binding.
                    lock( m_dataToSortObservable )
                    {
                        string typeHeader = DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 2567 ) );
                        string indexHeader = DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 2631 ) );
                        string variableTextHeader = DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 2709 ) );
                        string idHeader = DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 2767 ) );
                        string firstValueHeader = DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 2429 ) );
                        string secondValueHeader = DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 2505 ) );
                        string resultHeader = DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 2883 ) );

                        // This walks the view's items rather than the source collection, so the
                        // current header sort order is kept. Columns are matched by their
                        // translated header text, so two columns with the same translation would
                        // get the same value.
                        foreach( ComparisonRow item in differenceList.Items )
                        {
                            if( !item.Hide )
                            {
                                DataRow row = dtbl.NewRow();
                                foreach( DataColumn col in row.Table.Columns )
                                {
                                    if( col.ToString() == typeHeader )
                                    {
                                        row[col] = item.Type;
                                    }
                                    else if( col.ToString() == indexHeader )
                                    {
                                        row[col] = item.Index;
                                    }
                                    else if( col.ToString() == variableTextHeader )
                                    {
                                        row[col] = item.VariableText;
                                    }
                                    else if( col.ToString() == idHeader )
                                    {
                                        row[col] = item.ID;
                                    }
                                    else if( col.ToString() == firstValueHeader )
                                    {
                                        row[col] = item.ValueFirst;
                                    }
                                    else if( col.ToString() == secondValueHeader )
                                    {
                                        row[col] = item.ValueSecond;
                                    }
                                    else if( col.ToString() == resultHeader )
                                    {
                                        row[col] = item.StateText;
                                    }
                                }
                                dtbl.Rows.Add( row );
                            }
                        }
                    }
                }

                return dtbl;
            }
            catch( Exception exc )
            {
                throw new Exception( StringPool.ReadString( 6039 ) + exc.Message );
            }
        }

        private void SaveReport( string result )
        {
            try
            {
                List<string> firstSection = new List<string>();
                firstSection.Add( DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 5790 ) ) );
                firstSection.Add( DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 5866 ) ) );
                firstSection.Add( DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 5919 ) ) );

                List<string> secondSection = new List<string>();

                secondSection.Add( DateTime.Now.ToString( StringPool.ReadString( 5827 ) ) );
                secondSection.Add( m_fullDrive.DriveName );

                if( m_drive2 != null )
                {
                    secondSection.Add( m_drive2.DriveName );
                }
                else
                {
                    secondSection.Add( DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 5972 ) ) );
                }

                TextTable headerTable = new TextTable();
                headerTable.Columns.Add( new TextColumn( DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 5713 ) ), firstSection ) );
                headerTable.Columns.Add( new TextColumn( DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 6102 ) ), secondSection ) );

                TextTable stringTable = new TextTable();

                GridView gvTable = this.differenceList.View as GridView;
                foreach( GridViewColumn gvc in gvTable.Columns )
                {
                    List<string> bindingList = new List<string>();
                    // Each column's binding path selects the row property. Columns with no visible
                    // rows are left out of the text table.
                    string strDMBBinding = (( Binding )gvc.DisplayMemberBinding).Path.Path;

                    foreach( ComparisonRow to in m_dataToSortObservable )
                    {
                        if( !to.Hide )
                        {
                            switch( strDMBBinding )
                            {
                                case m_typeColumnIdentifier:
                                    bindingList.Add( to.Type );
                                    break;
                                case m_indexColumnIdentifier:
                                    bindingList.Add( to.Index );
                                    break;
                                case m_variableTextColumnIdentifier:
                                    bindingList.Add( to.VariableText );
                                    break;
                                case m_idColumnIdentifier:
                                    bindingList.Add( to.ID.ToString() );
                                    break;
                                case m_firstValueColumnIdentifier:
                                    bindingList.Add( to.ValueFirst );
                                    break;
                                case m_secondValueColumnIdentifier:
                                    bindingList.Add( to.ValueSecond );
                                    break;
                                case m_resultIdentifier:
                                    bindingList.Add( to.StateText );
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    if( bindingList.Count != 0 )
                    {
                        stringTable.Columns.Add( new TextColumn( gvc.Header.ToString(), bindingList ) );
                    }
                }

                StringBuilder stringBuilder = new StringBuilder();
                string stringIterator = string.Empty;

                stringBuilder.Append( Environment.NewLine );

                while( headerTable.NextLine( out stringIterator ) )
                {
                    stringBuilder.AppendLine( stringIterator );
                }

                stringBuilder.Append( Environment.NewLine );

                string stringLine = stringTable.Render();
                // The asterisk rules are as long as the rendered header line.
                stringBuilder.AppendLine( SetAsterixForLength( stringLine.Length ) + Environment.NewLine );
                stringBuilder.AppendLine( stringLine );
                stringBuilder.AppendLine( SetAsterixForLength( stringLine.Length ) + Environment.NewLine );

                while( stringTable.NextLine( out stringIterator ) )
                {
                    stringBuilder.AppendLine( stringIterator );
                }

                StreamWriter writer = new StreamWriter( result, ConstantPool.ReadInt32( 968 ) != 0 );
                writer.Write( stringBuilder.ToString() );
                writer.Close();
            }
            catch( Exception exc )
            {
                throw new Exception( StringPool.ReadString( 6139 ) + exc.Message );
            }
        }

        /// <summary>
        /// Asks for the report file: a .csv file gets the table as CSV, any other the text report.
        /// </summary>
        private void ShowSaveReportDialog()
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = "Text (.txt)|*.txt|CSV (.csv)|*.csv";
            dialog.FileName = m_fullDrive.DriveName;
            if( dialog.ShowDialog( ParentWindow ) != true )
            {
                return;
            }
            try
            {
                if( Path.GetExtension( dialog.FileName ).ToLowerInvariant() == ".csv" )
                {
                    SaveReportAsCsv( dialog.FileName );
                }
                else
                {
                    SaveReport( dialog.FileName );
                }
            }
            catch( Exception exc )
            {
                EventStorage.AddAndReport( new DCTEvent( EventDefinitionManager.FormatException( exc.Message ), DCTEvent.EventType.ERROR ) );
            }
        }

        private string SetAsterixForLength( int length )
        {
            string stringStar = string.Empty;

            for( int i = 0; i < length; i++ )
            {
                stringStar += StringPool.ReadString( 6180 );
            }

            return stringStar;
        }

        public void LoadDriveSelector()
        {
            differenceList.IsEnabled = false;
            driveSelector.Items.Clear();

            ComboBoxItem fileItem = new ComboBoxItem();
            Binding b = new Binding();
            b.Source = m_xmldata;
            b.XPath = StringPool.ReadString( 6183 );
            BindingExpressionBase bexp = fileItem.SetBinding( ContentControl.ContentProperty, b );
            int index = driveSelector.Items.Add( fileItem );

            ComboBoxItem defaultItem = new ComboBoxItem();
            b = new Binding();
            b.Source = m_xmldata;
            b.XPath = StringPool.ReadString( 6260 );
            bexp = defaultItem.SetBinding( ContentControl.ContentProperty, b );
            index = driveSelector.Items.Add( defaultItem );
            driveSelector.SelectedItem = defaultItem;

            foreach( Drive drive in (( MainWindow3 )Application.Current.MainWindow).DriveManager.Drives )
            {
                if( drive.CommunicationSettings.Info.DriveModelType != 0 )
                {
                    if( drive.RootGroup != null )
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        item.Content = drive;
                        if( drive.Equals( m_drive2 ) )
                        {
                            item.IsSelected = true;
                        }
                        index = driveSelector.Items.Add( item );
                    }
                }
            }

            compareButton.IsEnabled = true;

            // The default item was selected above unless a drive item matching m_drive2 was marked
            // selected afterwards. The list is enabled only when the selection matches the current
            // comparison.
            ComboBoxItem selected = driveSelector.SelectedItem as ComboBoxItem;
            Drive selectedDrive = selected.Content as Drive;
            if( m_drive2 != null )
            {
                if( m_drive2.Equals( selectedDrive ) )
                {
                    differenceList.IsEnabled = true;
                }
            }
            else if( m_compareWithDefault )
            {
                differenceList.IsEnabled = true;
            }
        }

        public override bool IsClosingViewOK()
        {
            return true;
        }

        public override void CloseView()
        {
        }

        public override void ViewActivated()
        {
            if( IsAttached )
            {
                DCT.App.Help.UpdatePage( ( DCT.Help.HelpManager.HelpPages )ConstantPool.ReadInt32( 1004 ) );
            }
        }

        public override void CopyViewToClipboard()
        {
            // The capture is taken at 96 dpi at the panel's current size, and it is placed on the
            // clipboard as a bitmap.
            RenderTargetBitmap bmp = new RenderTargetBitmap( (int)capturePanel.ActualWidth, (int)capturePanel.ActualHeight, 96, 96, PixelFormats.Default );
            bmp.Render( capturePanel );
            Clipboard.SetDataObject( new DataObject( DataFormats.Bitmap, bmp ) );
        }

        public override bool CopyViewToClipboard_CanExecute()
        {
            return true;
        }

        private void list_Click( object sender, RoutedEventArgs e )
        {
            GridViewColumnHeader column = ( e.OriginalSource as GridViewColumnHeader );
            if( column == null )
            {
                return;
            }

            try
            {
                ColumnSorter.SortListView( differenceList, ( ( Binding )column.Column.DisplayMemberBinding ).Path.Path );
            }
            catch( Exception )
            {
                // common error
            }
        }

        private void UserControl_Loaded( object sender, RoutedEventArgs e )
        {
            LoadDriveSelector();
        }

        private void combo_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            if( driveSelector.SelectedItem != null )
            {
                compareButton.IsEnabled = true;
            }
            else
            {
                compareButton.IsEnabled = false;
            }
        }

        private void btnCompare_Click( object sender, RoutedEventArgs e )
        {
            differenceList.IsEnabled = true;

            Drive fulldrive = m_drive1;

            // The combo box order is fixed: first the file entry, then the defaults entry, then
            // the drives, as LoadDriveSelector builds it.
            if( driveSelector.SelectedIndex == 0 )
            {
                Compare_with_File();
            }
            else if( driveSelector.SelectedIndex == 1 )
            {
                Compare_with_Default( fulldrive );
            }
            else
            {
                ComboBoxItem item = driveSelector.SelectedItem as ComboBoxItem;

                Drive drive = item.Content as Drive;
                CreateCompareArrayList( fulldrive, drive );
            }

            this.differenceList.InvalidateProperty( ItemsControl.ItemsSourceProperty );
        }

        private bool FilterResults( object obj )
        {
            if( obj != null )
            {
                ComparisonRow entry = obj as ComparisonRow;

                // The view shows a row only when the filter does not hide it. Null or non-row
                // items are excluded.
                if( entry.Hide )
                {
                    return false;
                }

                return true;
            }
            return false;
        }

        // Inform UI for NOTIFICATIONS, important for FILTERING
        private void InitNotification()
        {
            if( m_filter != null )
            {
                m_filter.PropertyChanged += FilterStateChanged;
            }
        }

        /// <summary>
        /// Any filter flag change refreshes the view, so the filter is applied again to all rows.
        /// </summary>
        private void FilterStateChanged( object sender, PropertyChangedEventArgs e )
        {
            m_view.Refresh();
        }

        private void cm_ContextMenuOpening( object sender, ContextMenuEventArgs e )
        {
            ListViewItem itm = sender as ListViewItem;

            ContextMenu cm = itm.ContextMenu;
            cm.Items.Clear();

            MenuItem item = new MenuItem();
            Binding b = new Binding();
            b.Source = m_xmldata;
            b.XPath = StringPool.ReadString( 3967 );
            BindingExpressionBase bexp = item.SetBinding( MenuItem.HeaderProperty, b );

            item.Command = this.CopySelectedToSecondCommand;

            int i = cm.Items.Add( item );

            item = new MenuItem();
            b = new Binding();
            b.Source = m_xmldata;
            b.XPath = StringPool.ReadString( 3890 );
            bexp = item.SetBinding( MenuItem.HeaderProperty, b );

            item.Command = this.CopySelectedToFirstCommand;

            int j = cm.Items.Add( item );
        }

        private bool SaveReport_Allowed()
        {
            if( this.IsInitialized )
            {
                if( differenceList.Items.Count > 0 )
                {
                    return HasVisibleRows();
                }
                return false;
            }
            return false;
        }

        private bool IsAvailableDriveUploadProgress( Drive drive )
        {
            // DCT's drives have no parameter lock, so a copy to a drive is always allowed.
            return true;
        }

        private void CopyAllToSecond()
        {
            if( IsAvailableDriveUploadProgress( m_drive2 ) == false )
            {
                return;
            }

            List<FailureRow> failureRows = new List<FailureRow>();
            List<Item> itemList = new List<Item>();

            foreach( ComparisonRow to in GetFilteredList() )
            {
                FailureRow row = to.CreateFailureRowForSecond();
                // Rows that fail validation are listed in the dialog. All others are sent to the
                // drive in a single buffer.
                if( row != null )
                {
                    if( row.Failed ) // ready to display failure rows
                    {
                        failureRows.Add( row );
                    }
                    else
                    {
                        itemList.Add( to.Second.Item );
                    }
                }
            }

            CreateDownloadThread( m_drive2, itemList );
            CreateFailureResultWindowThread( failureRows, DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 6513 ) ) );
        }

        public bool HasVisibleRows()
        {
            foreach( ComparisonRow to in m_dataToSortObservable )
            {
                if( !to.Hide )
                {
                    return true;
                }
            }
            return false;
        }

        private bool SetAllFromFirst_Allowed()
        {
            if( m_dataToSortObservable.Count > 0 )
            {
                if( !m_compareWithDefault )
                {
                    return HasVisibleRows();
                }
            }
            return false;
        }

        private void CopyAllToFirst()
        {
            if( IsAvailableDriveUploadProgress( m_fullDrive ) == false )
            {
                return;
            }

            List<FailureRow> failureRows = new List<FailureRow>();
            List<Item> itemList = new List<Item>();

            foreach( ComparisonRow to in GetFilteredList() )
            {
                FailureRow row = to.CreateFailureRowForFirst();
                if( row != null )
                {
                    if( row.Failed ) // ready to display failure rows
                    {
                        failureRows.Add( row );
                    }
                    else
                    {
                        itemList.Add( to.First.Item );
                    }
                }
            }

            CreateDownloadThread( m_fullDrive, itemList );
            CreateFailureResultWindowThread( failureRows, DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 6566 ) ) );
        }

        private bool SetAllFromSecond_Allowed()
        {
            if( m_dataToSortObservable.Count > 0 )
            {
                return HasVisibleRows();
            }
            return false;
        }

        private void CopySelectedToSecond()
        {
            if( IsAvailableDriveUploadProgress( m_drive2 ) == false )
            {
                return;
            }

            List<FailureRow> failureRows = new List<FailureRow>();
            List<Item> itemList = new List<Item>();

            foreach( ComparisonRow to in GetSelectedRows() )
            {
                FailureRow row = to.CreateFailureRowForSecond();
                if( row != null )
                {
                    if( row.Failed ) // ready to display failure rows
                    {
                        failureRows.Add( row );
                    }
                    else
                    {
                        itemList.Add( to.Second.Item );
                    }
                }
            }

            CreateDownloadThread( m_drive2, itemList );
            CreateFailureResultWindowThread( failureRows, DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 6619 ) ) );
        }

        private bool SetSelectedFromFirst_Allowed()
        {
            if( m_dataToSortObservable.Count > 0 )
            {
                if( !m_compareWithDefault )
                {
                    return HasVisibleRows();
                }
            }
            return false;
        }

        private void CopySelectedToFirst()
        {
            if( IsAvailableDriveUploadProgress( m_fullDrive ) == false )
            {
                return;
            }

            List<FailureRow> failureRows = new List<FailureRow>();
            List<Item> itemList = new List<Item>();

            foreach( ComparisonRow to in GetSelectedRows() )
            {
                FailureRow row = to.CreateFailureRowForFirst();
                if( row != null )
                {
                    if( row.Failed ) // ready to display failure rows
                    {
                        failureRows.Add( row );
                    }
                    else
                    {
                        itemList.Add( to.First.Item );
                    }
                }
            }

            CreateDownloadThread( m_fullDrive, itemList );
            CreateFailureResultWindowThread( failureRows, DCT.App.Language.GetValueFromLanguageFileByID( StringPool.ReadString( 6672 ) ) );
        }

        private bool SetSelectedFromSecond_Allowed()
        {
            if( m_dataToSortObservable.Count > 0 )
            {
                return HasVisibleRows();
            }
            return false;
        }

        /// <summary>
        /// Opens a menu with a checkable item per result state, checked while the rows of that
        /// state are hidden.
        /// </summary>
        private void FilterByResults()
        {
            ContextMenu menu = new ContextMenu();
            menu.Name = StringPool.ReadString( 6776 );
            menu.Items.Add( NewFilterItem( m_filter.TextNoDifference, "NoDifference" ) );
            menu.Items.Add( NewFilterItem( m_filter.TextDifferent, "Difference_Text" ) );
            menu.Items.Add( NewFilterItem( m_filter.TextMissing, "Missing_Text" ) );
            menu.Items.Add( NewFilterItem( m_filter.TextInvalidID, "InvalidID" ) );

            contextMenuButton.ContextMenu = menu;
            contextMenuButton.ContextMenu.IsOpen = true;
        }

        private MenuItem NewFilterItem( string header, string flag )
        {
            MenuItem item = new MenuItem();
            item.Header = header;
            item.IsCheckable = true;
            item.StaysOpenOnClick = true;
            Binding b = new Binding( flag );
            b.Source = m_filter;
            item.SetBinding( MenuItem.IsCheckedProperty, b );
            return item;
        }

        /// <summary>
        /// Switching item kinds reruns the comparison with the current selection, so the rows are
        /// rebuilt.
        /// </summary>
        void ShowParamValue( bool views, bool values )
        {
            m_leftParamRemark = values;
            m_rightParamRemark = views;
            btnCompare_Click( this, null );
        }

        private bool ShowParamValue_Allowed( bool views, bool values )
        {
            if( m_drive1.RootGroup == null )
            {
                return false;
            }
            // The command is available only if it would change the current pair of flags.
            if( m_leftParamRemark == values )
            {
                return m_rightParamRemark != views;
            }
            return true;
        }

        private bool CompareFilterOptionsSet()
        {
            if( m_filter != null )
            {
                if( m_filter.Difference_Text || m_filter.InvalidID || m_filter.NoDifference || m_filter.Missing_Text )
                {
                    return true;
                }
            }
            return false;
        }

        private void bExpander_Expanded( object sender, RoutedEventArgs e )
        {
            if( summaryList != null )
            {
                foreach( GridViewColumn column in ( ( GridView )summaryList.View ).Columns )
                {
                    GridViewColumnAutosize( column );
                }
            }
        }

        #endregion
    }
}
