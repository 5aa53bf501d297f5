/*
 * Chooses the service that browses folders and reads files, and provides the local file system
 * version of it. The factory picks an agent from Util.FileService and falls back to the file
 * system agent for any other setting. The file system agent returns dictionaries that map each
 * full path to the short name shown to the user.
 */
using System.Collections.Generic;
using System.IO;
using MinoTia.aFine.Interfaces;
using System.Windows.Controls;
using System.Windows;

namespace MinoTia.aFine.Utils
{
    public class FileServiceAgentFactory
    {
        public static IFileServiceAgent GetFileServiceAgent()
        {
            switch (Util.FileService)
            {
                case Util.FileServiceType.FileSistem:
                    return new FileSystemServiceAgent();                    
                case Util.FileServiceType.Rlus:
                    return new RlusServiceAgent();   
                default:
                    return new FileSystemServiceAgent();
            }
        }
    }

    public class FileSystemServiceAgent : IFileServiceAgent
    {
       
        #region IFileServiceAgent Members

        public Dictionary<string, string> GetDirectories(string folderFullName)
        {
            Dictionary<string, string> dirs = new Dictionary<string, string>();
            // Keys are the full paths returned by Directory, so they are unique within one call
            // and Add does not meet duplicates.
            foreach (string subdir in Directory.GetDirectories(folderFullName))
            {
                dirs.Add(subdir, new DirectoryInfo(subdir).Name);
            }
            return dirs;
        }

        public Dictionary<string, string> GetFiles(string folderFullName, string searchPattern)
        {
            Dictionary<string, string> files = new Dictionary<string, string>();
            foreach (string file in Directory.GetFiles(folderFullName,searchPattern))
            {
                files.Add(file, new FileInfo(file).Name);
            }
            return files;
        }

        /// <summary>
        /// Key and value are both the drive string, e.g. C:\ maps to C:\.
        /// </summary>
        public Dictionary<string, string> GetRoots()
        {
            Dictionary<string, string> roots = new Dictionary<string, string>();
            foreach (string drive in Directory.GetLogicalDrives())
            {
                roots.Add(drive,drive);
            }
            return roots;
        }
        /// <summary>
        /// Reads the whole file into memory in one call; read errors propagate to the caller.
        /// </summary>
        public byte[] GetFileData(string fileFullName)
        {
            return File.ReadAllBytes(fileFullName);
        }

        #endregion
    }
}
