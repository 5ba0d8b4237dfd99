/*
 * Writes a set of drive items to a file in a chosen format and tells listeners when the attempt is
 * over. A caller builds a SaveAs with the owner window, the target, the file name and the item
 * source, then calls Save. Save first maps the requested Type to an ItemXMLParser document kind.
 * It then hands the CSV formats to CSVManager and the other accepted formats to ItemXMLParser. If
 * the main window is waiting to close and nothing is left unsaved, Save posts that close; failures
 * become error events instead of exceptions, and SaveReadyEvent fires in both cases.
 */
using System;
using CommUtils;
using GalbeVan;
using System.Windows;
using RendaNia.EventReporting;
using EventDefinitionManager = RendaNia.EventDefinitionManager;
using System.Windows.Controls;

namespace DCT
{
    public class SaveAs
    {
        public delegate void SaveReadyEventDelegate();
        public event SaveReadyEventDelegate SaveReadyEvent;

        /// <summary>
        /// True once Save has run through without a failure; read when SaveReadyEvent is raised.
        /// </summary>
        public bool Saved { get; private set; }
        /// <summary>
        /// Each document kind appears twice, once in its own format and once as CSV; Save maps both
        /// members of a pair to the same ItemXMLParser.DocumentType.
        /// </summary>
        public enum Type
        {
            UNDEFINED,
            PARAM_DPD,
            PARAM_CSV,
            FAULT_DFD,
            FAULT_CSV,
            MONITOR_DMD,
            MONITOR_CSV,
            USER_SET_PAR,
            USER_SET_CSV
        }

        private string m_fileName = String.Empty;
        private string m_applicationVersion = String.Empty;
        private Window m_ownerWindow = null;
        private ItemGroup m_rootGroup = null;
        private System.Windows.Controls.ItemCollection m_itemCollection = null;
        private ConvPairTables m_convPairTables = null;
        private SpecialDataTypeFormatManager m_SDTFManager = null;
        /// <summary>
        /// Starts as UNDEFINED, which Save rejects by throwing into its own catch, so an unset type
        /// ends as an error event with Saved false.
        /// </summary>
        private Type m_type = Type.UNDEFINED;
        private TargetInfo m_targetInfo = null;

        public SaveAs(Window ownerWindow, Type type, TargetInfo targetInfo, string fileName,
                ItemGroup rootGroup, ConvPairTables convPairTables,
                SpecialDataTypeFormatManager SDTFManager, string applicationVersion)
        {
            m_ownerWindow = ownerWindow;
            m_type = type;
            m_targetInfo = targetInfo;
            m_fileName = fileName;
            m_rootGroup = rootGroup;
            m_convPairTables = convPairTables;
            m_SDTFManager = SDTFManager;
            m_applicationVersion = applicationVersion;

        }
        public SaveAs(Window ownerWindow, Type type, TargetInfo targetInfo, string fileName,
                System.Windows.Controls.ItemCollection itemCollection)
        {
            m_ownerWindow = ownerWindow;
            m_type = type;
            m_targetInfo = targetInfo;
            m_fileName = fileName;
            m_itemCollection = itemCollection;
        }

        /// <summary>
        /// Leaves the conversion tables and format manager null and the application version empty,
        /// so an XML save from this instance passes those values on to ItemXMLParser.
        /// </summary>
        public SaveAs(Window ownerWindow, Type type, TargetInfo targetInfo, string fileName,
            ItemGroup rootGroup)
        {
            m_ownerWindow = ownerWindow;
            m_type = type;
            m_targetInfo = targetInfo;
            m_fileName = fileName;
            m_rootGroup = rootGroup;
        }

        public void Save()
        {
            try
            {

                // Only maps the type to a document kind; the actual writer is chosen by the second
                // switch below. Example: FAULT_CSV gives FAULT here and is then written by
                // CSVManager.
                ItemXMLParser.DocumentType docType = ItemXMLParser.DocumentType.UNDEFINED;
                switch (m_type)
                {
                    case Type.UNDEFINED:
                        throw new Exception("Document type is undefined.");
                    case Type.PARAM_DPD:
                        docType = ItemXMLParser.DocumentType.PARAM;
                        break;
                    case Type.PARAM_CSV:
                        docType = ItemXMLParser.DocumentType.PARAM;
                        break;
                    case Type.USER_SET_PAR:
                        docType = ItemXMLParser.DocumentType.USER_SET;
                        break;
                    case Type.USER_SET_CSV:
                        docType = ItemXMLParser.DocumentType.USER_SET;
                        break;
                    case Type.FAULT_DFD:
                        docType = ItemXMLParser.DocumentType.FAULT;
                        break;
                    case Type.FAULT_CSV:
                        docType = ItemXMLParser.DocumentType.FAULT;
                        break;
                    case Type.MONITOR_DMD:
                        docType = ItemXMLParser.DocumentType.MONITOR;
                        break;
                    case Type.MONITOR_CSV:
                        docType = ItemXMLParser.DocumentType.MONITOR;
                        break;
                    default:
                        throw new Exception("Unidetified document type detected.");
                }

                // Chooses the writer. The three CSV kinds go to CSVManager, which receives the raw
                // Type. PARAM_DPD, FAULT_DFD and USER_SET_PAR fall to the default branch and go
                // through ItemXMLParser.
                ItemXMLParser xmlParser = null;
                switch (m_type)
                {
                    case Type.PARAM_CSV:
                    case Type.FAULT_CSV:
                    case Type.USER_SET_CSV:
                        CSVManager csvMan = new CSVManager();
                        csvMan.SaveToCSV(m_targetInfo, m_type, m_fileName, m_rootGroup);
                        break;
                    case Type.MONITOR_CSV:
                    case Type.MONITOR_DMD:
                        throw new Exception("Monitor data saving not implemented yet here.");
                    default:
                        xmlParser = new ItemXMLParser(ItemXMLParser.Mode.WRITE, m_targetInfo, docType, m_applicationVersion);
                        // Parse in WRITE mode runs before WriteXML, so the parser holds the items
                        // taken from m_rootGroup when the file is written.
                        xmlParser.Parse(m_rootGroup, m_convPairTables, m_SDTFManager, null);
                        xmlParser.WriteXML(m_fileName);
                        break;

                }

                if (m_ownerWindow != null)
                {
                    // This check runs after the file is already written, so a non-MainWindow owner
                    // still leaves the file on disk but lands in the catch with Saved false.
                    if (!(m_ownerWindow is MainWindow))
                        throw new Exception("Unexpected owner window. Should be MainWindow.");

                    // The close goes ahead here only when the main window is already closing and
                    // no unsaved items remain; it is posted to the dispatcher, and the handled
                    // flag is set ahead of Close in the same callback.
                    if (((MainWindow)m_ownerWindow).MainIsClosing && ((MainWindow)m_ownerWindow).UnsavedItems.Count == 0)
                    {
                        ((MainWindow)m_ownerWindow).Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new DelegateThreadFinished(delegate ()
                        {
                            ((MainWindow)m_ownerWindow).UnsavedItemsHandled = true;
                            ((MainWindow)m_ownerWindow).Close();
                        }));
                    }
                }

                // Reached only when both the write and the owner-window check succeed.
                Saved = true;
            }
            catch (Exception err)
            {
                // Any failure, including an UNDEFINED type, becomes an error event built from the
                // SAVE1 definition text and the exception message; the exception does not leave
                // Save.
                EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText("SAVE1") + EventDefinitionManager.FormatException(err.Message), DCTEvent.EventType.ERROR));
            }
            // Raised on success and on failure alike; Saved tells which.
            if (SaveReadyEvent != null)
            {
                SaveReadyEvent();
            }
        }
    }
}
