/*
 * Lifecycle states the main view model tracks to pick views, exit codes and cancel handling.
 */
namespace BootstrapperUpdateUI.ViewModels
{
    internal enum InstallState
    {
        EverythingElse = 0,
        CancellationPending = 1,
        Cancelled = 2,
        Installing = 3,
        Uninstalling = 4,
        Finished = 5,
        Error = 6,
        OlderVersion = 7,
        Unknown = 8
    }
}
