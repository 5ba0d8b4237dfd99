/*
 * Holds the four optional strings that CreateHeaderElement prints in the page header. A null or
 * empty value leaves out its line, or for ViewName its prefix.
 */
namespace PrintUtils.FlowTemplates
{
    public class HeaderData
    {
        public HeaderData()
        {

        }
        public HeaderData(string comment, string driveName, string filePath, string viewName)
        {
            Comment = comment;
            DriveName = driveName;
            FilePath = filePath;
            ViewName = viewName;
        }

        public string Comment { get; set; }
        public string DriveName { get; set; }
        public string FilePath { get; set; }
        public string ViewName { get; set; }
    }
}
