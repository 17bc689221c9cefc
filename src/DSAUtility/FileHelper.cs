using System;
using System.IO;

namespace DSAUtility
{
    /// <summary>
    /// Checks that the directories and files the programs write are what they seem: no links.
    /// </summary>
    public class FileHelper
    {
        public enum PathSafetyEnum
        {
            Unsafe = 0,
            SafeDirectory = 1,
            SafeFile = 2,
        }

        /// <summary>
        /// SafeDirectory when the path is an existing directory that is not a link (reparse point).
        /// </summary>
        public PathSafetyEnum IsDirectorySafe(string path)
        {
            try
            {
                // Null, blank and missing paths are Unsafe, as is any path that makes the checks
                // below throw.
                if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
                {
                    return PathSafetyEnum.Unsafe;
                }

                var attributes = new DirectoryInfo(path).Attributes;
                // Reparse points include symbolic links and junctions. Only the last part of the
                // path is checked, not its parents.
                return (attributes & FileAttributes.ReparsePoint) == 0 ? PathSafetyEnum.SafeDirectory : PathSafetyEnum.Unsafe;
            }
            catch
            {
                return PathSafetyEnum.Unsafe;
            }
        }

        /// <summary>
        /// SafeFile when the file's directory is safe and the file is either absent or a plain file that is not a link.
        /// </summary>
        public PathSafetyEnum IsFileSafe(string path)
        {
            try
            {
                // A relative path is resolved against the current directory before its parent is
                // checked.
                if (string.IsNullOrWhiteSpace(path) || IsDirectorySafe(Path.GetDirectoryName(Path.GetFullPath(path))) != PathSafetyEnum.SafeDirectory)
                {
                    return PathSafetyEnum.Unsafe;
                }

                // A path that names a directory is never a safe file.
                if (Directory.Exists(path))
                {
                    return PathSafetyEnum.Unsafe;
                }

                var fileInfo = new FileInfo(path);
                if (!fileInfo.Exists)
                {
                    // An absent file counts as safe so that callers may create it.
                    return PathSafetyEnum.SafeFile;
                }

                return (fileInfo.Attributes & FileAttributes.ReparsePoint) == 0 ? PathSafetyEnum.SafeFile : PathSafetyEnum.Unsafe;
            }
            catch
            {
                return PathSafetyEnum.Unsafe;
            }
        }

        /// <summary>
        /// Creates the directory if needed; true when it then is a safe directory.
        /// </summary>
        public bool CreateSafeDirectory(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    // Also creates any missing parents; a path that already exists as a link still
                    // fails the check below.
                    Directory.CreateDirectory(path);
                }

                return IsDirectorySafe(path) == PathSafetyEnum.SafeDirectory;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
