/*
 * Stand-in for the document-management model (MinoTia.DocumentManagement), which can't be had
 * here: only the members that aFine.Utils uses.
 */
using System;
using System.Collections.Generic;
using MinoTia.HL7.ITS;

namespace MinoTia.DocumentManagement
{
    /// <summary>
    /// Whose records are browsed: the domain (for corporate folders) and the record targets.
    /// </summary>
    public class DMContext
    {
        public II DomainID { get; set; }
        public List<II> RecordTargetList { get; set; }
    }

    public enum RecordTargetType { Corporate, Patient }

    [Flags]
    public enum ItemAttributes { None = 0, ReadOnly = 1 }

    public interface IItem
    {
        string Id { get; set; }
        string ItemType { get; set; }
        IFolder Parent { get; set; }
        ItemAttributes Attributes { get; set; }
        Dictionary<string, object> Properties { get; }
    }

    public interface IFolder : IItem
    {
        RecordTargetType OwnerType { get; set; }
    }

    public interface IFile : IItem
    {
        string Creator { get; set; }
    }

    public abstract class Item : IItem
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public string Id { get; set; }
        public string ItemType { get; set; }
        public IFolder Parent { get; set; }
        public ItemAttributes Attributes { get; set; }
        public Dictionary<string, object> Properties { get { return _properties; } }
    }

    public class Folder : Item, IFolder
    {
        public RecordTargetType OwnerType { get; set; }
    }

    public class File : Item, IFile
    {
        public string Creator { get; set; }
    }

    public class Template : File
    {
    }
}
