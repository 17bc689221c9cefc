/*
 * File-system checks used to vet paths: existence, links and reparse points, URI or absolute form,
 * handle validity and permissions. The members with an out error parameter return a message
 * alongside their boolean result.
 */
using System.Security.AccessControl;

namespace DSASharedCore.Interfaces
{
    public interface IFileSystem
    {
        bool JunctionPointExists(string path);

        bool DirectoryExists(string path);

        bool DirectoryIsSymbolicLink(string path);

        bool DirectoryHasReparsePoint(string path);

        bool FileExists(string path);

        bool FileIsSymbolicLink(string path);

        bool FileHasReparsePoint(string path);

        bool FileHasHardLinks(string path);

        bool IsUri(string directory);

        bool CanCreateDirectories(string directory, out string error);

        bool DirectoryHasValidHandle(string directory);

        bool HasAccessPermission(string directory, FileSystemRights permission, out string error);

        bool IsAbsolutePath(string directory);
    }
}
