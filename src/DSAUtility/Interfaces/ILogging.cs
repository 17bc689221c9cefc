/*
 * Lets callers move log output to another directory or ask for the default one.
 */
namespace DSAUtility.Interfaces
{
    public interface ILogging
    {
        void ChangeLogDirectory(string directory);

        string GetDefaultLoggingDirectory();
    }
}
