/*
 * Defines the page template for parameter printouts, with columns chosen by the caller. Each
 * ColumnName is mapped by name onto a ColumnHeader and added in list order before
 * InitializeTemplate runs with Template.Parameter. Any failure, including a name that has no
 * matching header, is rethrown as a plain Exception carrying only the inner message.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;

using System.Windows.Documents;
using System.Windows;
using System.Windows.Controls;
using RendaNia;

namespace PrintUtils
{
    public class ParameterTemplate : DocumentTemplate
    {
        public ParameterTemplate(List<ColumnName> columns, int currentPageNumber, int totalNumberOfPages, string comment, string driveName, string filePath,
            string viewName)
            : base(currentPageNumber, totalNumberOfPages, comment, driveName, filePath, viewName)
        {
            try
            {
                ColumnHeader temp;

                foreach(ColumnName name in columns)
                {
                    // Enum.Parse matches by member name and throws when a ColumnName has no
                    // ColumnHeader of the same name; the catch below then wraps that error.
                    temp = (ColumnHeader)System.Enum.Parse(typeof(ColumnHeader), name.ToString());
                    m_headers.Add(temp);
                }   

                InitializeTemplate(Template.Parameter);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to create template for parameters. Reason: " + ex.Message );
            }
        }
    }
}
