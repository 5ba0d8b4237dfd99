using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using RendaNia;

namespace DCT.Settings
{
    /// <summary>
    /// Each public read-write member is written by XmlSerializer. Members marked XmlIgnore, and the
    /// private walk position, are not persisted.
    /// </summary>
    [Serializable]
    public class ParameterValueOptions
    {
        #region ViewableItemSelection enum
        public enum ViewableItemSelection
        {
            ParametersValues = 0,
            Parameters= 1,
            Values = 2,

        };
        #endregion 
        /// <summary>
        /// viewable items default selection 
        /// </summary>
        private int m_defaultSelectionOfViewableItems;

        /// <summary>
        /// actual position in index
        /// </summary>
        private int m_actualIndex;      

        private bool _ignoreMinMaxLimits;

        private String _VCXFolderPath;

        /// <summary>
        /// table columns settings
        /// </summary>
        [XmlArray("TableColumns")]
        public List<ColumnOption> TableColumns;
        

        /// <summary>
        /// default constructor
        /// </summary>
        public ParameterValueOptions()
        {
            m_defaultSelectionOfViewableItems = Convert.ToInt32(ViewableItemSelection.ParametersValues); ;
           
            _ignoreMinMaxLimits = false;
			
            // The default folder is the user's Documents folder. A value read from saved settings
            // replaces it.
            this._VCXFolderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); 

            this.TableColumns = new List<ColumnOption>();
            
        }

        /// <summary>
        /// constructor initializing default values
        /// </summary>
        public ParameterValueOptions(bool initDefaults)
        {
            m_defaultSelectionOfViewableItems = Convert.ToInt32(ViewableItemSelection.ParametersValues); ;

            _ignoreMinMaxLimits = false;
			
            this._VCXFolderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); 

            this.TableColumns = new List<ColumnOption>();

            this.SetTableColumnOrder(0);
            this.SeparatePAndVWithColorsOption = false;
            this.LoadWholeParameterTreeStructure = false;
            this.RUNStateLoadingEnabled = false;
            this.VCXFolderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); ;
            

        }

        /// <summary>
        /// Param and Value with different colors
        /// </summary>
        public bool SeparatePAndVWithColorsOption { set; get; }

        /// <summary>
        /// Load whole parameter structure
        /// </summary>
        public bool LoadWholeParameterTreeStructure { set; get; }

        public bool CollapseTWItemsByDefault { set; get; }

        public bool CollapseLWGroupsByDefault { set; get; }

        /// <summary>
        /// Ignore min/max limits of parameters
        /// </summary>
        public bool IgnoreMinMaxLimits 
        { 
            get
            {
                return _ignoreMinMaxLimits;
            } 
            set
            {
                _ignoreMinMaxLimits = value;
            }
        }

        /// <summary>
        /// Allow loading param values in RUN state
        /// </summary>
        [XmlIgnore]
        public bool RUNStateLoadingEnabled { set; get; }

        /// <summary>
        /// Path to save XML files to
        /// </summary>
        public string VCXFolderPath 
        {
            get
            {
                return (this._VCXFolderPath);

            }
            set
            {
                this._VCXFolderPath = value;

            }
        }

        

        /// <summary>
        /// defines viewable items on default after starting DCT
        /// </summary>
        [XmlIgnore]
        public ViewableItemSelection ViewableItems
        {
            // This property is XmlIgnore and has no setter. The saved value travels through
            // DefaultSelectionOfViewableItems, which guarantees the cast lands on a defined
            // member.
            get
            {
                return (ViewableItemSelection)this.m_defaultSelectionOfViewableItems;
            }
        }    

        /// <summary>
        /// defines viewable items on default after starting DCT
        /// </summary>
        public Int32 DefaultSelectionOfViewableItems
        {
            get
            {
                return this.m_defaultSelectionOfViewableItems;
            }
            // Values outside 0..2 are dropped silently and the previous selection stays. For
            // example, setting 5 after 2 leaves 2.
            set
            {
                if (value >= Convert.ToInt32(ViewableItemSelection.ParametersValues))
                {
                    if (value <= Convert.ToInt32(ViewableItemSelection.Values))
                    {
                        this.m_defaultSelectionOfViewableItems = value;
                    }
                }
            }
        }        

        #region Table Column methods

        
        /// <summary>
        /// Set table column order
        /// Standalone/online mode have different table order
        /// </summary>
        /// <param name="order"> 1 - OnLine mod; 0 - standalone</param>
        public void SetTableColumnOrder(Int32 order)
        { 
            // The list is cleared first so that calling this again replaces the layout instead of
            // appending a second set of 15 columns.
            if (this.TableColumns == null)
            {
                this.TableColumns = new List<ColumnOption>();
            }
            else
            {
                this.TableColumns.Clear();
            }

            // Only 1 selects the online layout; every other value, including negatives, gets the
            // standalone one. The two layouts differ only in the second flag of the Help
            // column.
            switch (order)
            {
                case 1:
                    //on Line
                    this.TableColumns.Add(new ColumnOption(true, true, 0, ColumnName.Index, DCTSettingsForm.ParamIndex));
                    this.TableColumns.Add(new ColumnOption(true, true, 1, ColumnName.VariableText, DCTSettingsForm.ParamInfo));
                    this.TableColumns.Add(new ColumnOption(true, true, 2, ColumnName.Min, DCTSettingsForm.ParamMin));
                    this.TableColumns.Add(new ColumnOption(true, true, 3, ColumnName.Max, DCTSettingsForm.ParamMax));
                    this.TableColumns.Add(new ColumnOption(true, false, 4, ColumnName.Default, DCTSettingsForm.ParamDefault));
                    this.TableColumns.Add(new ColumnOption(true, true, 5, ColumnName.ID, DCTSettingsForm.ParamScale));
                    this.TableColumns.Add(new ColumnOption(true, false, 6, ColumnName.Unit, DCTSettingsForm.ParamUnit));
                    this.TableColumns.Add(new ColumnOption(true, true, 7, ColumnName.Value, DCTSettingsForm.ParamOfflineValue));
                    this.TableColumns.Add(new ColumnOption(true, true, 8, ColumnName.Help, DCTSettingsForm.ParamOnlineValue));
                    break;
                default:
                    //standalone
                    this.TableColumns.Add(new ColumnOption(true, true, 0, ColumnName.Index, DCTSettingsForm.ParamIndex));
                    this.TableColumns.Add(new ColumnOption(true, true, 1, ColumnName.VariableText, DCTSettingsForm.ParamInfo));
                    this.TableColumns.Add(new ColumnOption(true, true, 2, ColumnName.Min, DCTSettingsForm.ParamMin));
                    this.TableColumns.Add(new ColumnOption(true, true, 3, ColumnName.Max, DCTSettingsForm.ParamMax));
                    this.TableColumns.Add(new ColumnOption(true, false, 4, ColumnName.Default, DCTSettingsForm.ParamDefault));
                    this.TableColumns.Add(new ColumnOption(true, true, 5, ColumnName.ID, DCTSettingsForm.ParamScale));
                    this.TableColumns.Add(new ColumnOption(true, false, 6, ColumnName.Unit, DCTSettingsForm.ParamUnit));
                    this.TableColumns.Add(new ColumnOption(true, true, 7, ColumnName.Value, DCTSettingsForm.ParamOfflineValue));
                    this.TableColumns.Add(new ColumnOption(true, false, 8, ColumnName.Help, DCTSettingsForm.ParamOnlineValue));
                    break;
            }

            // The columns with Index 9 to 14 are the same in both modes. They are added after the
            // switch, so the full layout always holds Index 0 to 14.
            this.TableColumns.Add(new ColumnOption(true, true, 9, ColumnName.Comment, DCTSettingsForm.ParamComment));
            this.TableColumns.Add(new ColumnOption(true, false, 10, ColumnName.AccessLevel, DCTSettingsForm.ParamAccessLevel)); 
            this.TableColumns.Add(new ColumnOption(true, false, 11, ColumnName.Unique, DCTSettingsForm.ParamUnique));
            this.TableColumns.Add(new ColumnOption(true, false, 12, ColumnName.NonVolatile, DCTSettingsForm.ParamNonVolatile));
            this.TableColumns.Add(new ColumnOption(true, false, 13, ColumnName.Dangerous, DCTSettingsForm.ParamDangerous));
            this.TableColumns.Add(new ColumnOption(true, false, 14, ColumnName.ControlActive, DCTSettingsForm.ParamControlActive));        

        }

        
        /// <summary>
        /// metod finds next visible and active column from list
        /// </summary>
        /// <param name="tableColumn">found column</param>
        /// <returns></returns>
        public Boolean NextVisibleColumn(out ColumnOption tableColumn)
        {
            //sorting table columns
            this.TableColumns.Sort(delegate(ColumnOption CO1, ColumnOption CO2)
            {
                return CO1.Index.CompareTo(CO2.Index);
            }
            );


            //go through all columns
            while (this.m_actualIndex < this.TableColumns.Count)
            {
                Boolean value = false;

                ColumnOption actualCol = this.TableColumns[this.m_actualIndex];

                // A null entry ends the walk early. The position is reset as if every column had
                // been visited.
                if (actualCol == null)
                {
                    break;
                }

                // Visibility is read from the column whose Index equals the current position. When
                // the entry at this position carries another Index, the search below finds the
                // matching one. If no column has that Index, the column counts as visible.
                if (actualCol.Index == this.m_actualIndex)
                {
                    value = !(actualCol.Visible == true);
                }
                else
                {
                    foreach (ColumnOption co in this.TableColumns)
                    {
                        if (co.Index == this.m_actualIndex)
                        {
                            value = !(co.Visible == true);
                            break;
                        }
                    }
                }

                if (!value)
                {
                    // A column is returned only when it is both visible and active. Otherwise the
                    // walk moves on to the next position within the same call.
                    if (actualCol.Active == true)
                    {
                        //return column
                        tableColumn = actualCol;

                        // and set next index
                        this.m_actualIndex = this.m_actualIndex + 1;

                        //cykle is returning with positive result
                        return true;
                    }
                }
                // and set next index
                this.m_actualIndex = this.m_actualIndex + 1;

            }
            //when cycle is going to end -> reset to default values
            this.m_actualIndex = 0;

            tableColumn = null;

            return false;
        }

        /// <summary>
        /// metod finds next visible column from list
        /// </summary>
        /// <param name="tableColumn">found column</param>
        /// <returns></returns>
        public Boolean NextColumn(out ColumnOption tableColumn)
        {
            //sorting table columns
            this.TableColumns.Sort(delegate(ColumnOption CO1, ColumnOption CO2)
            {
                return CO1.Index.CompareTo(CO2.Index);
            }
            );


            //go through all columns
            while (this.m_actualIndex < this.TableColumns.Count)
            {
                Boolean value = false;

                ColumnOption actualCol = this.TableColumns[this.m_actualIndex];

                if (actualCol == null)
                {
                    break;
                }

                // Only the entry at this position is checked for visibility, and only when its
                // Index equals the position. Otherwise the column is returned whatever its Visible
                // or Active flags.
                if (actualCol.Index == this.m_actualIndex)
                {
                    value = !(actualCol.Visible == true);
                }

                if (!value)
                {
                        //return column
                        tableColumn = actualCol;

                        // and set next index
                        this.m_actualIndex = this.m_actualIndex + 1;

                        //cykle is returning with positive result
                        return true;
                    }
                    // and set next index
                this.m_actualIndex = this.m_actualIndex + 1;

            }
            //when cycle is going to end -> reset to default values
            this.m_actualIndex = 0;

            tableColumn = null;

            return false;
        }


        /// <summary>
        /// Sets the visible value for Index column
        /// </summary>
        /// <param name="visible"></param>
        public void SetIndexVisibleValue(Boolean visible)
        {
            foreach (ColumnOption col in this.TableColumns)
            {
                // Only the first matching column is changed.
                if (col.Name == ColumnName.Index)
                {
                    col.Visible = visible;
                    break;
                }
            }
        }

        /// <summary>
        /// Sets the active value for Index column
        /// </summary>
        /// <param name="visible"></param>
        public void SetIndexActiveValue(Boolean visible)
        {
            foreach (ColumnOption col in this.TableColumns)
            {
                // The parameter is named visible but sets the Active flag. Only the first matching
                // column is affected.
                if (col.Name == ColumnName.Index)
                {
                    col.Active = visible;
                    break;
                }
            }
        }

        /// <summary>
        /// finds info for help column is visible
        /// </summary>
        /// <returns></returns>
        public Boolean IsHelpVisible()
        {
            foreach (ColumnOption Co in TableColumns)
            {
                // Returns the Active flag, not Visible, of the first Help column. It returns false
                // when no Help column exists.
                if (Co.Name == ColumnName.Help)
                {
                    return Co.Active;
                }
            }
            return false;
        }
        
        #endregion Table Column methods
    }
}
