/*
 * Answers file-system questions about a path: whether it is absolute, exists, is a link, junction
 * or reparse point, has hard links, a valid handle, is UNC, accepts new entries, or grants rights
 * to the current Windows user. Each query method calls a delegate field that starts out bound to a
 * real check. Each matching Set method swaps that field for a lambda returning a fixed value for
 * any path, so later calls on the same instance never touch the disk. Nothing restores the real
 * check on an existing instance.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using DSASharedCore.Helpers;
using DSASharedCore.Interfaces;
using SymbolicLinkSupport;

namespace DSASharedCore.Controllers.Computer
{
  public class FileSystemController : IFileSystem
  {
    /// <summary>
    /// The result is true only when the input already equals its normalized full form. For example,
    /// "C:\x" gives true, while a relative "x" expands under the current directory and gives false.
    /// Path.GetFullPath throws on an empty or invalid path.
    /// </summary>
    private Func<string, bool> _isAbsolutePath =
      (directory) => Path.GetFullPath(directory) == directory;

    private Func<string, bool> _junctionPointExists = DSASharedCore.Helpers.JunctionPoint.Exists;

    private Func<string, bool> _directoryExists = Directory.Exists;

    private Func<string, bool> _directoryIsSymbolicLink =
      (path) => new DirectoryInfo(path).IsSymbolicLink();

    private Func<string, bool> _directoryHasReparsePoint =
      (path) => (new DirectoryInfo(path).Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;

    private Func<string, bool> _fileExists = File.Exists;

    private Func<string, bool> _fileIsSymbolicLink =
      (path) => new FileInfo(path).IsSymbolicLink();

    private Func<string, bool> _fileHasReparsePoint =
      (path) => (new FileInfo(path).Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;

    private Func<string, bool> _fileHasHardLinks = FileHelper.HasHardLinks;

    private Func<string, bool> _directoryHasValidHandle = FileHelper.DirectoryHasValidHandle;

    /// <summary>
    /// new Uri throws UriFormatException for a relative string such as "folder". For
    /// "\\server\share" the result is true, and for "C:\dir" it is false.
    /// </summary>
    private Func<string, bool> _isUri = directory => new Uri(directory).IsUnc;

    /// <summary>
    /// A custom delegate is declared because Func cannot carry an out parameter, and the error text
    /// is returned through one.
    /// </summary>
    private delegate bool CanCreateDirectoriesDelegate<in T1, T2>(T1 a, out T2 b);

    private CanCreateDirectoriesDelegate<string, string> _canCreateDirectories;

    private delegate bool HasAccessPermissionDelegate<in T1, in T2, T3>(T1 a, T2 b, out T3 c);

    private HasAccessPermissionDelegate<string, FileSystemRights, string> _hasAccessPermission;

    /// <summary>
    /// Binds the two out-parameter fields to the static implementations at the bottom of the class.
    /// </summary>
    public FileSystemController()
    {
      _canCreateDirectories = CanCreateDirectory;
      _hasAccessPermission = HasAccessPermission_Acl;
    }

    public bool IsAbsolutePath(string directory)
    {
      return _isAbsolutePath(directory);
    }

    public void SetIsAbsolutePath(bool value)
    {
      _isAbsolutePath = (path) => value;
    }

    public bool JunctionPointExists(string path)
    {
      return _junctionPointExists(path);
    }

    public void SetJunctionPoint(bool value)
    {
      _junctionPointExists = (path) => value;
    }

    public bool DirectoryExists(string path)
    {
      return this._directoryExists(path);
    }

    public void SetDirectoryExists(bool value)
    {
      _directoryExists = (path) => value;
    }

    public bool DirectoryIsSymbolicLink(string path)
    {
      return this._directoryIsSymbolicLink(path);
    }

    public void SetDirectoryIsSymbolicLink(bool value)
    {
      _directoryIsSymbolicLink = (path) => value;
    }

    public bool DirectoryHasReparsePoint(string path)
    {
      return this._directoryHasReparsePoint(path);
    }

    public void SetDirectoryHasReparsePoint(bool value)
    {
      _directoryHasReparsePoint = (path) => value;
    }

    public bool FileExists(string path)
    {
      return this._fileExists(path);
    }

    public void SetFileExists(bool value)
    {
      _fileExists = (path) => value;
    }

    public bool FileIsSymbolicLink(string path)
    {
      return this._fileIsSymbolicLink(path);
    }

    public void SetFileIsSymbolicLink(bool value)
    {
      _fileIsSymbolicLink = (path) => value;
    }

    public bool FileHasReparsePoint(string path)
    {
      return this._fileHasReparsePoint(path);
    }

    public void SetFileHasReparsePoint(bool value)
    {
      _fileHasReparsePoint = (path) => value;
    }

    public bool FileHasHardLinks(string path)
    {
      return this._fileHasHardLinks(path);
    }

    public void SetFileHasHardLinks(bool value)
    {
      _fileHasHardLinks = (path) => value;
    }

    public bool DirectoryHasValidHandle(string path)
    {
      return _directoryHasValidHandle(path);
    }

    public void SetDirectoryHasValidHandle(bool value)
    {
      _directoryHasValidHandle = (path) => value;
    }

    public bool IsUri(string directory)
    {
      return _isUri(directory);
    }

    public void SetIsUri(bool value)
    {
      _isUri = path => value;
    }

    public bool CanCreateDirectories(string directory, out string error)
    {
      return _canCreateDirectories(directory, out error);
    }

    public void SetCanCreateDirectories(bool value)
    {
      // The fixed replacement always reports an empty error, whether it returns true or false.
      _canCreateDirectories = (string s, out string error) =>
      {
        error = "";
        return value;
      };
    }

    public bool HasAccessPermission(string directory, FileSystemRights permissions, out string error)
    {
      return _hasAccessPermission(directory, permissions, out error);
    }

    public void SetHasAccessPermission(bool value)
    {
      _hasAccessPermission =
        (string directory, FileSystemRights permissions, out string error) =>
        {
          error = "";
          return value;
        };
    }

    private static bool CanCreateDirectory(string directory, out string error)
    {
      try
      {
        // Path.CreateDirectory also creates any missing parents, so a nonexistent target directory
        // is created by this probe and stays behind. Only the random child directory is deleted.
        Directory.CreateDirectory(Path.Combine(directory, Path.GetRandomFileName())).Delete();

        // Final test to ensure we can CREATE FILE not just create directory.
        var tempFile = Path.GetRandomFileName();
        // A directory can allow subdirectories yet refuse files, so an empty file is written as
        // well. File.Delete below runs only if the write succeeded.
        using (var sw = File.CreateText(Path.Combine(directory, tempFile)))
        {
          sw.Write("");
        }

        File.Delete(Path.Combine(directory, tempFile));

        error = "";
        return true;
      }
      catch (IOException ie)
      {
        // IOException gets its own message. Anything else, such as UnauthorizedAccessException,
        // falls to the general catch. Both branches return false and include the full exception
        // text.
        error = $"Unable to access network share {directory}. Exception: {ie}";
        return false;
      }
      catch (Exception e)
      {
        error = $"Error checking directory {directory}. Error: {e}";
        return false;
      }
    }

    private static bool HasAccessPermission_Acl(string directory, FileSystemRights permission, out string error)
    {
      try
      {
        // On success the error is null here, whereas CanCreateDirectory uses an empty string.
        error = null;
        // Explicit and inherited rules are read with SecurityIdentifier identities, so they
        // compare directly with the current user's SID and group SIDs.
        var rules = Directory.GetAccessControl(directory)
          .GetAccessRules(true, true, typeof(SecurityIdentifier));
        var currentUser = WindowsIdentity.GetCurrent(false);

        foreach (FileSystemAccessRule rule in rules)
        {
          // One rule must grant every requested bit by itself; rights are not combined across
          // rules. For example, asking for Read|Write against a rule granting only Read does not
          // match. Only Allow rules are considered.
          if ((rule.IdentityReference == currentUser.User || (currentUser.Groups != null && currentUser.Groups.Contains(rule.IdentityReference))) &&
                                             (permission & rule.FileSystemRights) == permission &&
                                             rule.AccessControlType == AccessControlType.Allow)
          {
            return true;
          }
        }
      }
      catch (Exception e)
      {
        // Returning false with a null error means no rule matched. Returning false with a message
        // means reading the ACL or the identity threw.
        error = e.Message;
      }

      return false;
    }
  }
}
