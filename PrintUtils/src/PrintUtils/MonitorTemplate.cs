/*
 * Defines the page template for monitor printouts with seven fixed columns: color, symbol, type,
 * signal name, unit, min and max. The headers are added before InitializeTemplate runs with
 * Template.Monitor, and any failure is rethrown as a plain Exception whose message carries only
 * the inner exception's message.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;

using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;


namespace PrintUtils
{
    public class MonitorTemplate : DocumentTemplate
    {
        public MonitorTemplate(int currentPageNumber, int totalNumberOfPages, string comment, string driveName, string filePath,
            string viewName)
            : base(currentPageNumber, totalNumberOfPages, comment, driveName, filePath, viewName)                
        {
            try
            {
                // The headers must all be added before InitializeTemplate is called below, and
                // they are added in the order the columns take.
                m_headers.Add(ColumnHeader.Color);
                m_headers.Add(ColumnHeader.Symbol);
                m_headers.Add(ColumnHeader.Type);
                m_headers.Add(ColumnHeader.Signal_Name);
                m_headers.Add(ColumnHeader.Unit);
                m_headers.Add(ColumnHeader.Min);
                m_headers.Add(ColumnHeader.Max);

                InitializeTemplate(Template.Monitor);
            }
            catch (Exception ex)
            {
                // Only the inner message is carried over; the original exception's type and stack
                // are not.
                throw new Exception("Failed to create template for parameters. " + ex.Message);
            }
        }
    }
}
