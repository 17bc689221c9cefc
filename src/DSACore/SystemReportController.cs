/*
 * Builds a fixed-layout HTML page from a DetectionResult and gives it to the logging component to
 * save. The page has one heading and one two-column table for each top-level inventory category,
 * followed by one table of the available software. The single instance keeps no state of its own,
 * and ReportFilePath joins the logging directory with the same file name that WriteReport saves
 * under.
 */
using System.IO;
using System.Net;
using System.Text;
using DSACore.Models;
using DSAUtility;

namespace DSACore
{
    /// <summary>
    /// Writes the HTML report of the last scan to the log directory.
    /// </summary>
    public class SystemReportController : LoggingBaseClass
    {
        private const string REPORT_FILE_NAME = "SystemReport.html";

        private static readonly SystemReportController _instance = new SystemReportController();

        public static SystemReportController GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// A null logging directory gives just the bare file name.
        /// </summary>
        public string ReportFilePath => Path.Combine(DsaUtility.Logging.LogDirectory ?? "", REPORT_FILE_NAME);

        public void WriteReport(DetectionResult detectionResult)
        {
            TraceMethodStart();
            var html = new StringBuilder();
            html.AppendLine("<!DOCTYPE html>");
            html.AppendLine("<html><head><meta charset=\"utf-8\"><title>System Report</title></head><body>");
            html.AppendLine("<h1>System Report</h1>");
            // Only two levels are written: the root's children become headings and their children
            // become rows; any deeper Children are left out.
            foreach (var category in detectionResult.SystemInventory.RootNode.Children)
            {
                html.AppendLine($"<h2>{Encode(category.Name)}</h2>");
                html.AppendLine("<table>");
                foreach (var node in category.Children)
                {
                    // Every name and value goes through Encode, so text such as "<" in a device
                    // name shows as text and not as markup.
                    html.AppendLine($"<tr><th>{Encode(node.Name)}</th><td>{Encode(node.Value)}</td></tr>");
                }

                html.AppendLine("</table>");
            }

            html.AppendLine("<h2>Available Software</h2>");
            html.AppendLine("<table>");
            html.AppendLine("<tr><th>Name</th><th>Device</th><th>Installed Version</th><th>Available Version</th><th>Update</th></tr>");
            foreach (var software in detectionResult.AvailableSoftware)
            {
                html.AppendLine($"<tr><td>{Encode(software.Name)}</td><td>{Encode(software.DeviceName)}</td><td>{Encode(software.DisplayInstalledVersion)}</td>" +
                                $"<td>{Encode(software.DisplayVersion)}</td><td>{(software.IsUpdate ? "Yes" : "No")}</td></tr>");
            }

            html.AppendLine("</table>");
            html.AppendLine("</body></html>");

            DsaUtility.Logging.SaveLogFile(html.ToString(), REPORT_FILE_NAME);
            TraceMethodEnd();
        }

        private static string Encode(string value)
        {
            // Null becomes an empty string, which gives an empty cell instead of an exception.
            return WebUtility.HtmlEncode(value ?? "");
        }
    }
}
