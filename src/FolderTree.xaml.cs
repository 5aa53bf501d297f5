/*
 * Shows a WPF tree of disks, folders and files of one type, loaded lazily through an
 * IFileServiceAgent. On load it adds one node per root and, if enabled, re-expands the last
 * remembered folder, which is kept in a static field shared by every instance. Each disk and
 * folder node starts with a null placeholder child so it shows as expandable. Expanding the node
 * swaps the placeholder for its subfolders and matching files. Selecting a node remembers its
 * folder, reads a file's bytes and raises FoldersTreeItemChanged; SelectedItem returns the same
 * data on demand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using MinoTia.aFine.Interfaces;

namespace MinoTia.aFine.Utils
{
    /// <summary>
    /// Interaction logic for FolderTree.xaml
    /// </summary>
    public partial class FolderTree : UserControl
    {
        private string _searchPattern = "*.afm";
        /// <summary>
        /// Chosen once per instance when the control is created, so later changes to
        /// Util.FileService do not affect an existing tree.
        /// </summary>
        IFileServiceAgent _fileServiceAgent = FileServiceAgentFactory.GetFileServiceAgent();
        /// <summary>
        /// A null child marks a node whose contents have not been read yet; folder_Expanded checks
        /// for exactly this single null item.
        /// </summary>
        readonly object _dummyNode = null;
        internal IFileServiceAgent FileServiceAgent
        {
            get
            {
                return _fileServiceAgent;
            }
        }
        /// <summary>
        /// Static, so a folder remembered by one tree is restored by the next tree created in the
        /// same process, whichever instance set it.
        /// </summary>
        private static string _lastFolder;
        private bool _rememberLastFolder = true;
        public bool RememberLastFolder
        {
            get
            {
                return _rememberLastFolder;
            }
            set
            {
                _rememberLastFolder = value;
            }
        }
        /// <summary>
        /// Read only in OnLoaded to pick the search pattern, so it must be set before the control
        /// loads. SMP gives "*.smp", and anything else gives "*.afm".
        /// </summary>
        public FOLDER_TREE_FILE_TYPES FILE_TYPE = FOLDER_TREE_FILE_TYPES.AFM;

        public FolderTree()
        {
            this.InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            switch (FILE_TYPE)
            {
                case FOLDER_TREE_FILE_TYPES.AFM:
                    _searchPattern = "*.afm";
                    break;
                case FOLDER_TREE_FILE_TYPES.SMP:
                    _searchPattern = "*.smp";
                    break;
                default:
                    _searchPattern = "*.afm";
                    break;
            }

            Dictionary<string, string>.Enumerator rootsEnum = FileServiceAgent.GetRoots().GetEnumerator();
            TreeViewItem item;
            while (rootsEnum.MoveNext())
            {
                item = new TreeViewItem();
                item.Header = rootsEnum.Current.Value;
                item.Tag = rootsEnum.Current.Key;

                // The placeholder gives the root an expander before any of its folders are read.
                item.Items.Add(_dummyNode);
                item.Expanded += new RoutedEventHandler(folder_Expanded);
                TreeViewItemProps.SetFileType(item, TreeViewItemProps.DISK);
                _foldersTree.Items.Add(item);
            }

            // Any failure while restoring is ignored, leaving the roots in place with whatever
            // part of the path was already opened.
            try
            {
                if (_rememberLastFolder && !string.IsNullOrEmpty(_lastFolder))
                {
                    // For example, "C:\Data\Forms" splits into "C:", "Data" and "Forms". The first
                    // part plus the separator, "C:\", is compared with the root keys, and each
                    // later part is looked up by header under the node selected before it. A
                    // trailing separator leaves an empty last part that matches nothing.
                    string[] folders = _lastFolder.Split(Path.DirectorySeparatorChar);
                    rootsEnum = FileServiceAgent.GetRoots().GetEnumerator();

                    string rootToExpand = null;
                    while (rootsEnum.MoveNext())
                    {
                        if (rootsEnum.Current.Key == folders[0]+Path.DirectorySeparatorChar)
                        {
                            rootToExpand = rootsEnum.Current.Key;
                            break;
                        }
                    }
                    TreeViewItem itemToExpand = null;
                    if (!string.IsNullOrEmpty(rootToExpand))
                    {
                        for (int k = 0; k < _foldersTree.Items.Count; k++)
                        {
                            if ((_foldersTree.Items[k] as TreeViewItem).Tag.ToString() == rootToExpand)
                            {
                                itemToExpand = _foldersTree.Items[k] as TreeViewItem;
                                break;
                            }
                        }
                    }
                    if (itemToExpand!=null)
                    {
                        // Setting IsExpanded raises Expanded, which fills in the root's children
                        // before ExpandAndSelect searches them. Selecting the root makes it the
                        // node that the first search starts from.
                        itemToExpand.IsExpanded = true;
                        itemToExpand.IsSelected = true;
                        for (int j = 1; j < folders.Length; j++)
                        {
                            ExpandAndSelect(folders[j]);
                        }
                    }
                }
            }
            catch
            {
            }
        }

      

        private void folder_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)sender;
            // A node is read only on its first expansion; afterwards it no longer has the lone
            // null child, so re-expanding keeps the existing items.
            if (item.Items.Count == 1 && item.Items[0] == _dummyNode)
            {
                // The placeholder is removed before reading, so if reading fails the node stays
                // empty or partly filled and is not read again on later expansions.
                item.Items.Clear();
                try
                {
                    //create item for the sub-directory
                    Dictionary<string, string>.Enumerator dirsEnumerator = FileServiceAgent.GetDirectories(item.Tag as string).GetEnumerator();

                    TreeViewItem subitem;

                    while (dirsEnumerator.MoveNext())
                    {
                        subitem = new TreeViewItem();
                        subitem.Header = dirsEnumerator.Current.Value;
                        subitem.Tag = dirsEnumerator.Current.Key;

                        subitem.Items.Add(_dummyNode);
                        subitem.Expanded += new RoutedEventHandler(folder_Expanded);
                        TreeViewItemProps.SetFileType(subitem, TreeViewItemProps.FOLDER);
                        item.Items.Add(subitem);
                    }

                    // Files come after all subfolders and get no placeholder, so they show no
                    // expander and never load children.
                    dirsEnumerator = FileServiceAgent.GetFiles(item.Tag as string, _searchPattern).GetEnumerator();

                    TreeViewItem subFileitem;

                    while (dirsEnumerator.MoveNext())
                    {
                        subFileitem = new TreeViewItem();
                        subFileitem.Header = dirsEnumerator.Current.Value;
                        subFileitem.Tag = dirsEnumerator.Current.Key;

                        TreeViewItemProps.SetFileType(subFileitem, TreeViewItemProps.FILE);
                        item.Items.Add(subFileitem);
                    }
                }//end try
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Remembers the selected disk or folder, or the folder of the selected file. A file's whole
        /// content is read on every selection. Disks, folders and files that cannot be read are
        /// reported with null data.
        /// </summary>
        private void foldersTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            object item = _foldersTree.SelectedItem;
            if (item == null) return;
            string fileType = TreeViewItemProps.GetFileType((DependencyObject)item);
            if (_rememberLastFolder)
            {
                // For a file such as C:\A\x.afm, the remembered folder is C:\A; disks and folders
                // are remembered by their own path.
                string path = (_foldersTree.SelectedItem as TreeViewItem).Tag.ToString();
                _lastFolder = fileType == TreeViewItemProps.FILE ? Path.GetDirectoryName(path) : path;
            }

            byte[] dataSelectedTreeViewItem = null;
            if (fileType == TreeViewItemProps.FILE)
            {
                string s = ((TreeViewItem)item).Tag.ToString();
                try
                {
                    dataSelectedTreeViewItem = FileServiceAgent.GetFileData(s);
                }
                catch (Exception)
                {
                }
            }

            // The file is read whether or not anyone is subscribed; only the raise itself is
            // skipped.
            if (FoldersTreeItemChanged != null)
            {
                FoldersTreeItemChanged((new FoldersTreeItemChangedEventsArgs(item as TreeViewItem, fileType, dataSelectedTreeViewItem)));
            }
        }

        /// <summary>
        /// Reads the file again on every get and, unlike the selection handler, lets any read error
        /// reach the caller. Returns null when nothing is selected.
        /// </summary>
        public SelectedTreeViewItem SelectedItem
        {
            get
            {
                object item = _foldersTree.SelectedItem;
                if (item == null) return null;
                string fileType = TreeViewItemProps.GetFileType((DependencyObject)item);

                byte[] dataSelectedTreeViewItem = null;

                if (fileType == TreeViewItemProps.FILE)
                {
                    string s = ((TreeViewItem)item).Tag.ToString();
                    dataSelectedTreeViewItem = FileServiceAgent.GetFileData(s);
                }

                return new SelectedTreeViewItem((new FoldersTreeItemChangedEventsArgs(item as TreeViewItem, fileType, dataSelectedTreeViewItem)));
            }
        }

        /// <summary>
        /// Read-only view over one FoldersTreeItemChangedEventsArgs. Its constructor is internal,
        /// so only code in this assembly, such as SelectedItem, creates one.
        /// </summary>
        public class SelectedTreeViewItem
        {
            /// <summary>
            /// Every constructor call replaces this with its argument.
            /// </summary>
            private FolderTree.FoldersTreeItemChangedEventsArgs _args = new FoldersTreeItemChangedEventsArgs(null, null, null);

            internal SelectedTreeViewItem(FolderTree.FoldersTreeItemChangedEventsArgs args)
            {
                _args = args;
            }

            public TreeViewItem Item
            {
                get
                {
                    return _args.Item;
                }
            }

            public string FileType
            {
                get
                {
                    return _args.FileType;
                }
            }

            public byte[] Data
            {
                get
                {
                    return _args.FileData;
                }
            }
        }

        /// <summary>
        /// The constructor fixes all three values. FileType is DISK, FOLDER or FILE, or an empty
        /// string for a node that was never tagged.
        /// </summary>
        public class FoldersTreeItemChangedEventsArgs : EventArgs
        {
            private TreeViewItem _item;
            private string _fileType;
            private byte[] _data;

            public TreeViewItem Item
            {
                get
                {
                    return _item;
                }
            }

            public string FileType
            {
                get
                {
                    return _fileType;
                }
            }

            public byte[] FileData
            {
                get
                {
                    return _data;
                }
            }

            public FoldersTreeItemChangedEventsArgs(TreeViewItem item, string fileType, byte[] data)
            {
                _item = item;
                _fileType = fileType;
                _data = data;
            }
        }

        public delegate void FoldersTreeItemChangedHandler(FoldersTreeItemChangedEventsArgs eventArgs);

        public event FoldersTreeItemChangedHandler FoldersTreeItemChanged = null;

        /// <summary>
        /// expands items from the folders tree
        /// </summary>
        /// <param name="folder">the name of the folder to expand and set as selected</param>
        private void ExpandAndSelect(string folder)
        {
            try
            {
                if (_foldersTree.SelectedItem == null) return;
                // Searches only the children of the current selection and compares headers
                // exactly, case included, so "data" does not match "Data". When nothing matches,
                // the selection stays put and the next folder name is searched under the same
                // node.
                TreeViewItem itemToExpand = (TreeViewItem)_foldersTree.SelectedItem;
                for (int i = 0; i < itemToExpand.Items.Count; i++)
                {
                    if ((itemToExpand.Items[i] as TreeViewItem).Header.ToString() == folder)
                    {
                        TreeViewItem itemExpanded = (TreeViewItem)itemToExpand.Items[i];
                        itemExpanded.IsExpanded = true;
                        itemExpanded.IsSelected = true;
                        break;
                    }
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Attached string property that marks each tree node as one of the three kinds below; a node
    /// never set reads back as an empty string.
    /// </summary>
    public static class TreeViewItemProps
    {
        public const string DISK = "disk";
        public const string FOLDER = "folder";
        public const string FILE = "file";

        public static string GetFileType(DependencyObject obj)
        {
            return (string)obj.GetValue(FileTypeProperty);
        }

        public static void SetFileType(DependencyObject obj, string value)
        {
            obj.SetValue(FileTypeProperty, value);
        }

        /// <summary>
        /// Registered once, on this class, with string.Empty as the default value.
        /// </summary>
        public static readonly DependencyProperty FileTypeProperty = DependencyProperty.RegisterAttached("FileType", typeof(string), typeof(TreeViewItemProps), new UIPropertyMetadata(string.Empty));
    }
}
