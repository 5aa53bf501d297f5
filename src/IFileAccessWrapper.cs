/*
 * Declares file and directory operations as an interface, so code holding an IFileAccessWrapper
 * reaches the disk only through whatever implementation it is given. Query operations come first,
 * followed by the methods that change disk contents.
 */
using System.IO;
using MinoTia.aFine.Utils;

namespace MinoTia.aFine.Utils
{
    public interface IFileAccessWrapper
    {
        bool FileExists(string filePath);
        bool DirectoryExists(string directoryPath);
        bool IsPathRooted(string path);
        string[] GetFiles(string path);
        string[] GetFiles(string path, string searchPattern);
        string[] GetDirectories(string path);
        string GetFullPath(string path);
        string GetRootedPath(string path);
        bool IsReadOnly(string filePath);
        /// <summary>
        /// Takes the attribute flags to test along with the path and returns a FileAttributes value
        /// rather than a bool.
        /// </summary>
        FileAttributes CheckAttributes(string filePath, FileAttributes attr);
        Stream GetStream(string filePath, FileMode fileMode);
        Stream GetStream(string filePath, FileMode fileMode, FileAccess fileAccess);
        Stream GetStream(string filePath, FileMode fileMode, FileAccess fileAccess, FileShare fileShare);
        // write only methods
        void FileMove(string oldName, string newName);        
        void FileDelete(string filePath);
        void FileCopy(string oldName, string newName, bool overwrite);
        void CreateDirectory(string directoryPath);
        void DirectoryDelete(string directoryPath);
        void DirectoryDelete(string directoryPath, bool recursive);
    }
}
