using System.Collections.Generic;

namespace MinoTia.aFine.Interfaces
{
    /// <summary>
    /// The store that FolderTree browses. Every map is keyed by the item's full name (a path or an
    /// id), with the display name as the value.
    /// </summary>
    public interface IFileServiceAgent
    {
        Dictionary<string, string> GetRoots();
        Dictionary<string, string> GetDirectories(string folderFullName);
        Dictionary<string, string> GetFiles(string folderFullName, string searchPattern);
        byte[] GetFileData(string fileFullName);
    }
}
