/*
 * Returns the system report file's text for any known session. The path comes from the
 * SystemReportController singleton, so the session id is only checked for existence and does not
 * select the file.
 */
using System;
using DSACore;
using DSAUtility;
using System.IO;

namespace DSARestService
{
    public class Report
    {
        private SessionsContainer _sessionsContainer => SessionsContainer.GetInstance();

        public string ReportHtml(ulong sessionId)
        {
            if (!_sessionsContainer.Sessions.ContainsKey(sessionId))
            {
                throw new ArgumentException($"unknown sessionid {sessionId}");
            }

            string reportFilePath = SystemReportController.GetInstance().ReportFilePath;
            // Check if the file exists
            if (!File.Exists(reportFilePath))
            {
                throw new System.IO.FileNotFoundException();
            }

            // Check if the file is safe to read
            FileHelper fileHelper = new FileHelper();
            // Any classification other than SafeFile, not only a missing file, stops the read.
            if (fileHelper.IsFileSafe(reportFilePath) != FileHelper.PathSafetyEnum.SafeFile)
            {
                throw new Exception($"{reportFilePath} is not a normal file");
            }

            string content = File.ReadAllText(reportFilePath);
            return content;
        }
    }
}
