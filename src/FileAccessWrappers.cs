/*
 * Gives two interchangeable IFileAccessWrapper implementations, so callers can do file and
 * directory work through one interface on either the local file system or an isolated storage
 * store. FileAccessFileSystem hands each call straight to File, Directory and Path.
 * FileAccessIsolatedStorage routes the same calls to an IsolatedStorageFile, partly through
 * IsolatedStorageUtil, and every member reaches that store through the Store property. Calls with
 * no isolated storage counterpart return fixed answers instead.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;

namespace MinoTia.aFine.Utils {
  #region "IMPLEMENTATION"

  public class FileAccessFileSystem : IFileAccessWrapper {



    #region IFileAccessWrapper Members

    public bool FileExists(string filePath) {
      return File.Exists(filePath);
    }

    public bool DirectoryExists(string directoryPath) {
      return Directory.Exists(directoryPath);
    }

    public bool IsPathRooted(string path) {
      return Path.IsPathRooted(path);
    }

    public string[] GetFiles(string path) {
      return Directory.GetFiles(path);
    }

    public string[] GetFiles(string path, string searchPattern) {
      return Directory.GetFiles(path, searchPattern);
    }

    public string[] GetDirectories(string path) {
      return Directory.GetDirectories(path);
    }

    public string GetFullPath(string path) {
      return Path.GetFullPath(path);
    }

    /// <summary>
    /// Identical to GetFullPath here: the path is resolved against the current directory.
    /// </summary>
    public string GetRootedPath(string path) {
      return GetFullPath(path);
    }

    public Boolean IsReadOnly(String filePath) {
      FileAttributes _flags = File.GetAttributes(filePath);

      return ((_flags & FileAttributes.ReadOnly) == FileAttributes.ReadOnly);

    }

    /// <summary>
    /// Returns only those requested flags that are set. For example, a ReadOnly|Hidden file asked
    /// for Hidden|System gives Hidden, and zero means none.
    /// </summary>
    public FileAttributes CheckAttributes(String filePath, FileAttributes attr) {

      return File.GetAttributes(filePath) & attr;

    }

    public Stream GetStream(string filePath, FileMode fileMode) {
      return new FileStream(filePath, fileMode);
    }

    public Stream GetStream(string filePath, FileMode fileMode, FileAccess fileAccess) {
      return new FileStream(filePath, fileMode, fileAccess);
    }

    public Stream GetStream(string filePath, FileMode fileMode, FileAccess fileAccess, FileShare fileShare) {
      return new FileStream(filePath, fileMode, fileAccess, fileShare);
    }

    public void FileMove(string oldName, string newName) {
      File.Move(oldName, newName);
    }

    public void FileDelete(string filePath) {
      File.Delete(filePath);
    }

    public void FileCopy(string oldName, string newName, bool overwrite) {
      File.Copy(oldName, newName, overwrite);
    }

    public void CreateDirectory(string directoryPath) {
      Directory.CreateDirectory(directoryPath);
    }

    public void DirectoryDelete(string directoryPath) {
      Directory.Delete(directoryPath);
    }

    public void DirectoryDelete(string directoryPath, Boolean recursive) {
      Directory.Delete(directoryPath, recursive);
    }



    #endregion
  }

  public class FileAccessIsolatedStorage : IFileAccessWrapper {

    public FileAccessIsolatedStorage() : this(IsolatedStorageUtil.GetStore()) {
    }

    /// <summary>
    /// A null store is accepted; Store then fetches one on first use.
    /// </summary>
    public FileAccessIsolatedStorage(IsolatedStorageFile store) {
      _store = store;
    }

    /// <summary>
    /// Its initializer runs before either constructor body, so the value assigned by a constructor
    /// is the one kept.
    /// </summary>
    private IsolatedStorageFile _store = null;


    /// <summary>
    /// Fetches a store only while the field is still null and keeps it for every later call.
    /// </summary>
    public IsolatedStorageFile Store {
      get {
        if (_store == null) {
          _store = IsolatedStorageUtil.GetStore();
        }
        return _store;
      }
    }

    public bool FileExists(string filePath) {
      return IsolatedStorageUtil.FileExists(filePath, this.Store);
    }

    public bool DirectoryExists(string directoryPath) {
      return IsolatedStorageUtil.DirectoryExists(directoryPath, this.Store);
    }

    /// <summary>
    /// Besides paths that Path.IsPathRooted accepts, any path starting with S, SBF or F followed by
    /// a slash or backslash, with or without a leading slash, counts as rooted, e.g. "SBF\a.afm" or
    /// "/F/x".
    /// </summary>
    public bool IsPathRooted(string path) {

      return path.StartsWith("/S/") || path.StartsWith("S/") || path.StartsWith("S\\") || path.StartsWith("/SBF/") || path.StartsWith("SBF/") || path.StartsWith("SBF\\") || path.StartsWith("/F/") || path.StartsWith("F/") || path.StartsWith("F\\") || Path.IsPathRooted(path);
    }

    public string[] GetFiles(string path) {
      return GetFiles(path, "*");
    }

    public string[] GetFiles(string path, string searchPattern) {
      return Store.GetFileNames(path + "/" + searchPattern);
    }

    public string[] GetDirectories(string path) {
      return Store.GetDirectoryNames(path + "/*");
    }

    /// <summary>
    /// Isolated storage paths are returned exactly as given, without resolution.
    /// </summary>
    public string GetFullPath(string path) {
      return path;
    }

    /// <summary>
    /// Reads the store's non-public m_RootDir field by reflection and combines it with the path. If
    /// the field does not exist or holds null, the path comes back unchanged. A rooted path is
    /// returned as is by Path.Combine.
    /// </summary>
    public string GetRootedPath(string path) {

      FieldInfo _fi = Store.GetType().GetField("m_RootDir", BindingFlags.NonPublic | BindingFlags.Instance);

      String _ret = path;

      if (_fi != null) {

        Object _rootDir = _fi.GetValue(Store);

        if (_rootDir != null) {

          _ret = _rootDir.ToString();

          _ret = Path.Combine(_ret, path);

        }

      }

      return _ret;



    }

    /// <summary>
    /// No attributes are read from isolated storage: this always returns false, and CheckAttributes
    /// always reports no flags.
    /// </summary>
    public Boolean IsReadOnly(String filePath) {
      return false;
    }

    public FileAttributes CheckAttributes(String filePath, FileAttributes attr) {
      return 0;
    }

    public Stream GetStream(string filePath, FileMode fileMode) {
      return new IsolatedStorageFileStream(filePath, fileMode, Store);
    }

    public Stream GetStream(string filePath, FileMode fileMode, FileAccess fileAccess) {
      return new IsolatedStorageFileStream(filePath, fileMode, fileAccess, Store);
    }

    public Stream GetStream(string filePath, FileMode fileMode, FileAccess fileAccess, FileShare fileShare) {
      return new IsolatedStorageFileStream(filePath, fileMode, fileAccess, fileShare, Store);
    }

    public void FileMove(string oldName, string newName) {

      IsolatedStorageUtil.FileMove(oldName, newName, Store);

    }

    public void FileDelete(string filePath) {
      Store.DeleteFile(filePath);
    }

    public void FileCopy(string oldName, string newName, bool overwrite) {

      IsolatedStorageUtil.FileCopy(oldName, newName, overwrite, Store);

    }

    public void CreateDirectory(string directoryPath) {
      Store.CreateDirectory(directoryPath);
    }

    public void DirectoryDelete(string directoryPath) {
      Store.DeleteDirectory(directoryPath);
    }

    /// <summary>
    /// The recursive flag is not used; only the path is handed to IsolatedStorageUtil.DeleteAll.
    /// </summary>
    public void DirectoryDelete(string directoryPath, Boolean recursive) {
      IsolatedStorageUtil.DeleteAll(directoryPath);
    }

  }
  #endregion
}
