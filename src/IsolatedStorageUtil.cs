using System.IO.IsolatedStorage;

namespace MinoTia.aFine.Utils
{
    /// <summary>
    /// Operations on an isolated store that FileAccessIsolatedStorage builds on; paths are relative
    /// to the store.
    /// </summary>
    public static class IsolatedStorageUtil
    {
        /// <summary>
        /// The user store for this assembly.
        /// </summary>
        public static IsolatedStorageFile GetStore()
        {
            return IsolatedStorageFile.GetUserStoreForAssembly();
        }

        public static bool FileExists(string filePath, IsolatedStorageFile store)
        {
            return store.FileExists(filePath);
        }

        public static bool DirectoryExists(string directoryPath, IsolatedStorageFile store)
        {
            return store.DirectoryExists(directoryPath);
        }

        public static void FileMove(string oldName, string newName, IsolatedStorageFile store)
        {
            store.MoveFile(oldName, newName);
        }

        public static void FileCopy(string oldName, string newName, bool overwrite, IsolatedStorageFile store)
        {
            store.CopyFile(oldName, newName, overwrite);
        }

        /// <summary>
        /// Removes the folder of the user store with all its files and subfolders.
        /// </summary>
        public static void DeleteAll(string directoryPath)
        {
            DeleteAll(directoryPath, GetStore());
        }

        private static void DeleteAll(string directoryPath, IsolatedStorageFile store)
        {
            foreach (string file in store.GetFileNames(directoryPath + "/*"))
            {
                store.DeleteFile(directoryPath + "/" + file);
            }
            foreach (string directory in store.GetDirectoryNames(directoryPath + "/*"))
            {
                DeleteAll(directoryPath + "/" + directory, store);
            }
            store.DeleteDirectory(directoryPath);
        }
    }
}
