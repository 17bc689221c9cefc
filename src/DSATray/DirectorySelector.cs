/*
 * Opens a folder picker that starts at the given directory only if that directory exists, and
 * returns the chosen path, or null when the dialog is not confirmed with OK.
 */
using System.IO;
using System.Windows.Forms;

namespace DSATray
{
    public class DirectorySelector
    {
        public string GetDirectory(string currentSelectedDirectory)
        {
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                if(!string.IsNullOrWhiteSpace(currentSelectedDirectory) && Directory.Exists(currentSelectedDirectory))
                {
                    fbd.SelectedPath = currentSelectedDirectory;
                }

                DialogResult result = fbd.ShowDialog();
                return result == DialogResult.OK ? fbd.SelectedPath : null;
            }
        }
    }
}
