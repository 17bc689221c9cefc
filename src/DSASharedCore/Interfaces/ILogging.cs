/*
 * Logging directory control: change it or get the default.
 */
namespace DSASharedCore.Interfaces
{
    public interface ILogging
    {
        void ChangeLogDirectory(string directory);
        string GetDefaultLoggingDirectory();
    }
}
