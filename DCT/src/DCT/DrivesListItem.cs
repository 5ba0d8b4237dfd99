/*
 * Pairs a Drive with a display name, a selection flag and a tooltip for use in a list of drives.
 * Only the selection can change after construction.
 */
using System;
using GalbeVan;

namespace DCT
{
    [Serializable]
    class DrivesListItem
    {
        private bool m_selected;
        private string m_name;
        private Drive m_drive;
        private string m_info;

        public DrivesListItem(Boolean p_Selected, string p_Name, Drive p_Drive)
        {
            m_selected = false;
            m_name = String.Empty;
            m_info = String.Empty;

            m_selected = p_Selected;
            m_name = p_Name;
            m_drive = p_Drive;
            // The tooltip is copied from the drive once, so later changes to its TabTooltip do not
            // show here. A null drive throws at this line.
            m_info = p_Drive.TabTooltip;

        }

        public Boolean Selected
        {
            get { return m_selected; }
            set { m_selected = value; }
        }

        public string Name
        {
            get { return m_name; }
        }

        public string Tooltip
        {
            get { return m_info; }
        }

        public Drive DriveObject
        {
            get { return m_drive; }
        }

       
    }
}
