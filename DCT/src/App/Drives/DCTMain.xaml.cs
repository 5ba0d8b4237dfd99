/*
 * Checks open drive files for unsaved edits before an update step, lets the user save or discard
 * them, and builds print documents for the window's views. ConfirmUnsavedChanges pairs each
 * closable side tab with its drive through driveWindows and gathers modified file names into the
 * shared recentFiles list. It then shows a dialog and, on confirmation, selects each tab in turn
 * and calls SaveFile so the save acts on that tab. BuildPrintDocument picks a printable content
 * type from the runtime type of its argument, writes the document and records its path in
 * PrintFiles.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Printing;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using DCT;
using GalbeVan;
using RendaNia;

namespace App.Drives
{
public partial class MainWindow3 : Window, IDriveHost, IDriveStateListener, IDriveCommandTarget
{
/// <summary>
/// Checks if all item are saved and asks if you want to save them
/// </summary>
/// <returns>the step to continue with after the check</returns>
private UpdateStep ConfirmUnsavedChanges()
{
try
{
UnsavedChangesWindow win = new UnsavedChangesWindow();
// Setting Owner ties the modal dialog to this window.
win.Owner = this;

// check if there are items not saved yet
recentFiles.Clear();
// recentFiles is cleared first so names from an earlier check do not carry over; the loop start
// and step come from the constant pool.
for (int i = ConstantPool.ReadInt32(6636); i < SideTabs.Items.Count; i += ConstantPool.ReadInt32(6656))
{
if (SideTabs.Items[i] is TabItemWithClose)
{
TabItemWithClose twc = (TabItemWithClose)SideTabs.Items[i];
Drive drive = null;
// The drive is found by matching its window's side tab against this tab, and the first match wins.
foreach (Drive drv in DriveManager.Drives)
{
if (driveWindows.Windows[(DriveKey)drv].SideTab == twc)
{
drive = drv;
break;
}
}
// A tab without a drive is allowed only for one tab mode; any other mode is treated as a broken
// tab list and throws.
if (drive == null)
{
if ((int)twc.TabMode != ConstantPool.ReadInt32(6640))
{
throw new Exception("Problem with tabitems");
}
}
// The tab mode is shifted by a pooled offset so that results 0 to 2 pick a branch; any other
// result throws.
switch ((int)twc.TabMode - ConstantPool.ReadInt32(6644))
{
case 0:
break;

case 2:
break;

case 1:
// CD files are checked by CheckIfChangesForCDContentSaved instead of being listed; unless its
// result equals the pooled value the tab is skipped, otherwise the method returns at once with a
// fixed step.
if (drive.DriveProperties.TypeOfFile == GalbeVan.DriveProperties.TypeOfFiles.CD)
{
MessageBoxResult result;
bool cancel = CheckIfChangesForCDContentSaved(twc, out result);
if (result != (MessageBoxResult)ConstantPool.ReadInt32(6648))
{
break;
}
return (UpdateStep)ConstantPool.ReadInt32(6652);
}
if (drive.DriveProperties.FileModified)
{
string name = drive.DriveProperties.FileName;
// The file name is used if set, otherwise the drive name, so unnamed drives still appear in the
// dialog.
if (string.IsNullOrEmpty(name)) name = drive.DriveName;
recentFiles.Add(name);
}
break;

default:
throw new Exception("Unknown tab item");
}
}
}
win.UnsavedItems = recentFiles;
//check if there are unsaved items
if (win.UnsavedItems.Count > ConstantPool.ReadInt32(6660))
{
// ShowDialog blocks until the window closes, and its true, false or null result picks the path
// below.
bool? result = win.ShowDialog();
if (result == null)
{
throw new Exception("Unexpected zero result");
}
if (result == false)
{
// On false, DoNotSaveItems tells discarding apart from cancelling, giving one of two steps.
if (win.DoNotSaveItems)
{
return (UpdateStep)ConstantPool.ReadInt32(6680);
}
else
{
return (UpdateStep)ConstantPool.ReadInt32(6684);
}
}
else if (result == true)
{

for (int i = ConstantPool.ReadInt32(6664); i < SideTabs.Items.Count; i += ConstantPool.ReadInt32(6672))
{
if (SideTabs.Items[i] is TabItemWithClose)
{
TabItemWithClose twc = (TabItemWithClose)SideTabs.Items[i];
//select this tabitem so the right item will open
SideTabs.SelectedItem = twc;
Drive drive = null;
foreach (Drive drv in DriveManager.Drives)
{
if (driveWindows.Windows[(DriveKey)drv].SideTab == twc)
{
drive = drv;
break;
}
}
// As in the first pass, a tab without a drive is accepted only for one tab mode; it has nothing to save.
if (drive == null)
{
if ((int)twc.TabMode != ConstantPool.ReadInt32(6640))
{
throw new Exception("Problem with tabitems");
}
continue;
}
switch ((int)twc.TabMode - ConstantPool.ReadInt32(6668))
{
case 0:
break;

case 1:
// SaveFile gets null and relies on the tab selected above to know which drive to save.
if (drive.DriveProperties.FileModified)
{
TabControl driveTC = driveWindows.Windows[(DriveKey)drive].DriveTabControl;
//save item
SaveFile(null);
//remove items from the unsaved list so no double question will be asked to the user
recentFiles.Remove(drive.DriveProperties.FileName);
}
break;

default:
throw new Exception("Unknown tab item");
}
}
}
// After every modified drive has been saved, the method returns the continue step.
return (UpdateStep)ConstantPool.ReadInt32(6676);
}
else
{
throw new Exception("Unexpected zero result");
}
}
else
{
// With no unsaved items the dialog is never shown.
return (UpdateStep)ConstantPool.ReadInt32(6688);
}
}
catch (Exception ex)
{
// Any exception, including those thrown for unexpected tabs or dialog results, is logged and
// mapped to a fixed step, so callers never see it.
ErrorLog.ReportError(new LogEntry(TextHelper.PrefixText("In AllItemsSaved an exception occurred: ") + TextHelper.FormatMessage(ex.ToString()), (LogEntry.LogSeverity)ConstantPool.ReadInt32(6692)));
return (UpdateStep)ConstantPool.ReadInt32(6696);
}
}
/// <summary>
/// Creates the print document and print ticket for the given print data
/// </summary>
/// <param name="printData"></param>
/// <returns></returns>
private PrintJobResult BuildPrintDocument(PrintOptions printData)
{
PrintJobResult printJob = null;
string fileName = string.Empty;
string comment = string.Empty;
string dcName = string.Empty;
string viewName = string.Empty;
string documentPath = string.Empty;
PrintTicket printTicket = new PrintTicket();
IList<ParameterCell> lvItems = null;
PrintableContent u = null;

// The comment text goes into the description only when PrintComment is set; otherwise it stays
// empty.
if (printData.PrintComment)
{
comment = printData.Comment;
}
dcName = printData.DriveName;
viewName = printData.ViewName;
fileName = printData.FilePath;

//get processed listview items
object source = printData;
// The argument is dispatched on its runtime type and the first matching branch wins, so
// IDataBindings is tested before IViewContent.
if (source != null)
{
if (source is MainWindow4)
{
MainWindow4 pcw = (MainWindow4)source;
MainWindow4.DisplayMode type = pcw.Type;
List<ColumnName> colList = new List<ColumnName>();
DCT.Settings.ColumnOption columnOption = null;
// NextVisibleColumn is called until it returns false, collecting each visible column name in order
// for the printed table.
while (AppSettings.AppConfig.ParameterAndValueOptions.NextVisibleColumn(out columnOption))
{
colList.Add(columnOption.Name);
}
// The search filter is saved here because printing everything clears it, and it is restored once
// the rows are copied.
string tempFormat = pcw.SearchTextBox.Text;
switch (type)
{
case MainWindow4.DisplayMode.Closed:
// With PrintAll, clearing the filter and refreshing makes ListViewItems hold every row, not just
// the matches.
if (pcw.PrintAll)
{
pcw.SearchTextBox.Text = "";
pcw.RefreshItemsView();
pcw.SelectTreeItem();
}
lvItems = pcw.ListViewItems;
break;

case MainWindow4.DisplayMode.Open:
if (pcw.PrintAll)
{
pcw.SearchTextBox.Text = "";
pcw.RefreshItemsView();
pcw.SelectTreeItem();
}
lvItems = pcw.ListViewItems;
break;
}
List<Item> itemsList = new List<Item>();
if (lvItems != null)
{
// Each row cell is turned into an Item by GetItem.
itemsList.AddRange(lvItems.Select<ParameterCell, Item>(GetItem));
}

if (pcw.PrintAll)
{
pcw.SearchTextBox.Text = tempFormat;
pcw.RefreshItemsView();
}

u = new PrintItemsData(new DCDescription(comment, dcName, fileName, viewName), itemsList, (IList<ColumnName>)colList);
documentPath = PrintDocumentWriter.CreateDocument((IPrintContent)u);
PrintFiles.Add(documentPath);
printTicket.PageOrientation = (PageOrientation)ConstantPool.ReadInt32(6700);
}
else if (source is FaultTreeWindow)
{
FaultTreeWindow ptdw = (FaultTreeWindow)source;
if (ptdw.PrintAll)
{
ptdw.SelectFirstItem();
}

DataTable dataTable = ptdw.GetParameterTable();
// The orientation of trace data follows the selected drive's communication setting, compared with
// a pooled value.
bool horizontal = (int)GetSelectedDrive().CommunicationSettings.TraceDataOrientationHorizontal == ConstantPool.ReadInt32(6704);

u = new PrintTraceData(new DCDescription(comment, dcName, fileName, viewName), dataTable, horizontal);
documentPath = PrintDocumentWriter.CreateDocument((IPrintContent)u);
PrintFiles.Add(documentPath);
printTicket.PageOrientation = (PageOrientation)ConstantPool.ReadInt32(6708);
}
else if (source is ParameterCopyView)
{
u = new PrintParameterData(new DCDescription(comment, dcName, fileName, viewName), (IList<ParameterDataWrapper>)((ParameterCopyView)source).Parameters);
documentPath = PrintDocumentWriter.CreateDocument((IPrintContent)u);
PrintFiles.Add(documentPath);
printTicket.PageOrientation = (PageOrientation)ConstantPool.ReadInt32(6712);
}
else if (source is DriveComparisonView)
{
DataTable dataTable = ((DriveComparisonView)source).ToDataTable();
bool horizontal = ConstantPool.ReadInt32(6716) != 0;

u = new PrintStreamingData(new DCDescription(comment, dcName, fileName, viewName), dataTable, horizontal);
documentPath = PrintDocumentWriter.CreateDocument((IPrintContent)u);
PrintFiles.Add(documentPath);
printTicket.PageOrientation = (PageOrientation)ConstantPool.ReadInt32(6720);
}
else if (source is IDataBindings)
{
DCDescription description = new DCDescription(comment, dcName, fileName, viewName);
u = new PrintBindingData(description, (IDataBindings)source, ConstantPool.ReadInt32(6724) != 0, new Size(ContentGrid.ActualWidth, ContentGrid.ActualHeight - ConstantPool.ReadDouble(6728)));
// For bound and view content the ticket comes from the content itself, sized from ContentGrid less
// a pooled margin, instead of a fixed orientation.
printTicket = ((IPrintable)u).GetPrintTicket();
documentPath = PrintDocumentWriter.CreateDocument((IPrintContent)u);
PrintFiles.Add(documentPath);
}
else if (source is IViewContent)
{
DCDescription description = new DCDescription(comment, dcName, fileName, viewName);
u = new PrintViewData(description, (IViewContent)source, ConstantPool.ReadInt32(6736) != 0, new Size(ContentGrid.ActualWidth, ContentGrid.ActualHeight - ConstantPool.ReadDouble(6740)));
printTicket = ((IPrintable)u).GetPrintTicket();
documentPath = PrintDocumentWriter.CreateDocument((IPrintContent)u);
PrintFiles.Add(documentPath);
}
else if (source is LlpMonitorView)
{
u = new PrintMonitorImages(new DCDescription(comment, dcName, fileName, viewName), ((LlpMonitorView)source).CaptureBlockImages());
documentPath = PrintDocumentWriter.CreateDocument((IPrintContent)u);
PrintFiles.Add(documentPath);
printTicket.PageOrientation = (PageOrientation)ConstantPool.ReadInt32(6748);
}
else
{
// Any other type throws, so PrintFiles only gains paths of documents that were created.
throw new Exception("Unknown data type");
}
// The job title joins the drive and view names, for example "Drive1: Parameters".
printJob = new PrintJobResult(documentPath, printTicket, dcName + ": " + viewName);
}
else
{
throw new Exception("Data is null");
}
return printJob;
}
}
}
