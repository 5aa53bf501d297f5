/*
 * Browses folders and templates kept in an RLUS registry for a file-service agent. Each listing
 * method builds a LocateResource query through GetLocateResource, which adds a record-target
 * filter to every query built here. The method then appends parent-folder or template-kind slots
 * and sends the query through the shared static Proxy wrapper. The returned registry entries
 * become id-to-title dictionaries or IFolder and IFile objects holding only the slots that
 * SlotFactory can extract. The DMContext captured at construction supplies the domain id and the
 * record-target list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;
using MinoTia.DocumentManagement;
using MinoTia.HL7.ITS;
using MinoTia.HL7.RMIM;
using MinoTia.Util;
using MinoTia.aFine.Interfaces;
using RLUS.DataTypes;
using RLUS.DataTypes.Enums;
using RLUS.DataTypes.Metadata;
using RLUS.DataTypes.Query;
using RLUS.Proxy;

namespace MinoTia.aFine.Utils
{
	/// <summary>
	/// The file service implementation for the RLUS service.
	/// </summary>
	public class RlusServiceAgent : IFileServiceAgent
	{
		private DMContext _context;
		/// <summary>
		/// Static, so all agent instances share one proxy wrapper and its reconnect state;
		/// assigning Proxy changes it for every instance.
		/// </summary>
		private static RlusRuntimeProxyWrapper _proxy = null;

		#region Constructors

		public RlusServiceAgent()
		{
			_context = Util.FileServiceDMContext;
		}

		#endregion

		#region Implementation of IFileServiceAgent

		/// <summary>
		/// Returns null when no context was captured. Otherwise it queries folders of the domain
		/// whose parentFolderId is null, drops received entries, and requires exactly one folder to
		/// remain.
		/// </summary>
		public Dictionary<string, string> GetRoots()
		{
			if (_context == null)
			{
				return null;
			}
			Dictionary<string, string> result = new Dictionary<string, string>();
			II rtID = _context.DomainID;
			LocateResource query = GetLocateResource("FOLDER", rtID);
			query.QueryByParameter.select.Items = GetFolderSelectSlots();
			query.QueryByParameter.where.slot.Add(GetRootFolderQuerySlot());
			RegistryEntryList entries = Proxy.LocateResourceByParam(query);
			// Filtering happens before the count check, so a received copy of a root folder does
			// not count against the single-root rule.
			ExcludeReceivedEntries(entries);

			IFolder rootFolder = null;
			int resultCount = entries.Count;

			// Any count other than one throws, so zero roots fails just as two roots do.
			if (resultCount == 1)
			{
				rootFolder = CreateFolder(entries[0]);
				rootFolder.OwnerType = RecordTargetType.Corporate;
				// Keyed by the registry internalId, with the first value of the title slot as the
				// display name; GetFolderSelectSlots requests that slot.
				result.Add(entries[0].internalId, entries[0].slots.slot["title"].slotValues.Item[0].ToString());
			}
			else
			{
				throw new Exception("MinoTia.DocumentManagement.ServiceAgent.Properties.Resources.ERROR_MULTIPLE_ROOT");
			}
			return result;
		}

		public Dictionary<string, string> GetDirectories(string folderFullName)
		{
			Dictionary<string, string> result = new Dictionary<string, string>();
			II rtID = _context.DomainID;
			LocateResource query = GetLocateResource("FOLDER", rtID);
			query.QueryByParameter.select.Items = GetFolderSelectSlots();
			// false selects the parentFolderId slot, so only direct child folders of
			// folderFullName match.
			query.QueryByParameter.where.slot.Add(GetParentFolderQuerySlot(folderFullName, false));
			RegistryEntryList entries = Proxy.LocateResourceByParam(query);
			foreach (RegistryEntry entry in entries)
			{
				result.Add(entry.internalId, entry.slots.slot["title"].slotValues.Item[0].ToString());
			}
			return result;
		}

		/// <summary>
		/// Combines three filters: the domain record target, membership in the folder through the
		/// "folders" slot, and the template kind derived from searchPattern.
		/// </summary>
		public Dictionary<string, string> GetFiles(string folderFullName, string searchPattern)
		{
			Dictionary<string, string> result = new Dictionary<string, string>();
			II rtID = _context.DomainID;
			LocateResource query = GetLocateResource("TEMPLATE", rtID);
			query.QueryByParameter.select.Items = GetFileSelectSlots();
			query.QueryByParameter.where.slot.Add(GetParentFolderQuerySlot(folderFullName, true));
			query.QueryByParameter.where.slot.Add(GetTemplateQuerySlot(searchPattern));
			StringWriter sw = new StringWriter();
			XmlSerializer serializer = new XmlSerializer(typeof(LocateResource));
			serializer.Serialize(sw, query);
			string q = sw.ToString();
			RegistryEntryList entries = Proxy.LocateResourceByParam(query);
			foreach (RegistryEntry entry in entries)
			{
				result.Add(entry.internalId, entry.slots.slot["title"].slotValues.Item[0].ToString());
			}
			return result;
		}

		public byte[] GetFileData(string fileFullName)
		{
			return Proxy.RetrieveResource(fileFullName);
		}
		
		/// <summary>
		/// The pattern chooses only which classCode to match, not a name filter. For example
		/// "x.afm" matches AFINEFORMULARTEMPLATE and "x.txt" matches AFINESIMPTEMPLATE.
		/// </summary>
		public SlotQuerySlot GetTemplateQuerySlot(string searchPattern)
		{    	
			SlotQuerySlot slot = new SlotQuerySlot();
			slot.name = "classCode" ;

			CSFilter filter = new CSFilter();
			object csChoice = null;
			if(searchPattern != "")
			{
				CSQuery csQuery = new CSQuery();
				csQuery.comparator = ComparatorCode.EQ;
				csQuery.code = searchPattern.Contains(".afm")? "AFINEFORMULARTEMPLATE": "AFINESIMPTEMPLATE";
				csChoice = csQuery;	
			}
			else
			{
				// An empty pattern sends a NullQuery in place of an equality test on classCode.
				csChoice = new NullQuery();	
			}
			filter.Value = new List<object>(new object[] { csChoice });
			StringWriter sw = new StringWriter();
			XmlSerializer serializer = new XmlSerializer(typeof(SlotQuerySlot));
			
			slot.filters = new SlotQuerySlotFilters();
			slot.filters.Items = new List<Filter>();
			slot.filters.Items.Add(filter);
		
			serializer.Serialize(sw, slot);
			string q = sw.ToString();

			return slot;	
		}
		#endregion

		#region Query

		/// <summary>
		/// Every query starts with a recordTarget equality slot, and callers append further
		/// where-slots to the same list. At most 100 results are requested, so larger folders are
		/// cut at that count.
		/// </summary>
		private static LocateResource GetLocateResource(string entryType, II recordTargetId)
		{
			LocateResource query = new LocateResource();
			query.QueryByParameter = new MetadataQuery();
			query.QueryByParameter.targetResourceDefinition = entryType;
			query.QueryByParameter.maxResults = 100;
			query.QueryByParameter.select = new SlotSelect();
			query.QueryByParameter.where = new SlotQuery();
			query.QueryByParameter.where.slot = new SlotQuerySlotList();
			query.QueryByParameter.where.slot.Add(GetRecordTargetQuerySlot(recordTargetId));
			return query;
		}

		private static SlotQuerySlot GetRecordTargetQuerySlot(II id)
		{
			SlotQuerySlot slot = new SlotQuerySlot();
			slot.name = "recordTarget";
			ParticipantQuery query = new ParticipantQuery();
			query.comparator = ComparatorCode.EQ;
			query.Item = id;
			ParticipantFilter filter = new ParticipantFilter();
			filter.Value = new List<object>(new object[] { query });
			slot.filters = new SlotQuerySlotFilters();
			slot.filters.Items = new List<Filter>();
			slot.filters.Items.Add(filter);
			return slot;
		}

		/// <summary>
		/// Corporate owners use only the domain id. Any other owner type uses the context's full
		/// record-target list, so GetFolders and GetFiles send one query per target and concatenate
		/// the results.
		/// </summary>
		private List<II> GetRecordTargets(DMContext context, RecordTargetType recordTargetType)
		{
			if (recordTargetType == RecordTargetType.Corporate)
			{
				return new List<II>(new II[] { context.DomainID });
			}
			else
			{
				return context.RecordTargetList;
			}
		}

		/// <summary>
		/// Returns five named slots. title must stay in the list because GetRoots and
		/// GetDirectories index slot["title"].
		/// </summary>
		private static List<Object> GetFolderSelectSlots()
		{
			List<Object> result = new List<object>();
			SlotSelectSlot slot = new SlotSelectSlot();
			slot.name = "title";
			result.Add(slot);

			slot = new SlotSelectSlot();
			slot.name = "hasChildren";
			result.Add(slot);
			
			slot = new SlotSelectSlot();
			slot.name = "recordTarget";
			result.Add(slot);

			slot = new SlotSelectSlot();
			slot.name = "creationTime";
			result.Add(slot);

			slot = new SlotSelectSlot();
			slot.name = "description";
			result.Add(slot);

			return result;
		}

		/// <summary>
		/// Requests all explicitly set slots so that CreateFile can copy whatever SlotFactory
		/// supports.
		/// </summary>
		private static List<Object> GetFileSelectSlots()
		{
			List<Object> result = new List<object>();
			SlotSelectAllSlots slotAll = new SlotSelectAllSlots();
			slotAll.scope = SlotScopeCode.ALLEXPLICIT;
			result.Add(slotAll);

			return result;
		}

		/// <summary>
		/// Root folders are those whose parentFolderId matches a NullQuery.
		/// </summary>
		private static SlotQuerySlot GetRootFolderQuerySlot()
		{
			SlotQuerySlot slot = new SlotQuerySlot();
			slot.name = "parentFolderId";
			NullQuery query = new NullQuery();
			GUIDFilter filter = new GUIDFilter();
			filter.Value = new List<object>(new object[] { query });
			slot.filters = new SlotQuerySlotFilters();
			slot.filters.Items = new List<Filter>(new Filter[] { filter });
			return slot;
		}

		/// <summary>
		/// Removes each entry whose creator has a non-empty roleClassCode code. The loop runs
		/// backwards so that RemoveAt does not shift entries not yet checked: removing index 1 of
		/// three entries leaves index 0 in place for the next step.
		/// </summary>
		private void ExcludeReceivedEntries(RegistryEntryList entries)
		{
			for (int i = entries.Count - 1; i >= 0; --i)
			{
				if(entries[i].creator != null
					&& entries[i].creator.roleClassCode != null
					&& !string.IsNullOrEmpty(entries[i].creator.roleClassCode.code))
				{
					entries.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Copies only slots for which SlotFactory has an extractor and ignores the rest.
		/// </summary>
		private IFolder CreateFolder(RegistryEntry entry)
		{
			IFolder folder = new Folder();
			folder.Id = entry.internalId;
			folder.ItemType = "FOLDER";
			foreach (Slot slot in entry.slots.slot)
			{
				if (SlotFactory.HasSlotExtractor(slot.name))
				{
					folder.Properties[slot.name] = SlotFactory.GetObject(slot.name, slot);
				}
			}
			return folder;
		}

		/// <summary>
		/// A definition id of "TEMPLATE" produces a Template; any other id produces a plain File.
		/// ItemType keeps that id.
		/// </summary>
		public IFile CreateFile(RegistryEntry entry)
		{
			IFile file = (entry.registryEntryDefinitionId == "TEMPLATE")? (IFile)new Template(): (IFile)new MinoTia.DocumentManagement.File();
			file.Id = entry.internalId;
			file.ItemType = entry.registryEntryDefinitionId;
			file.Creator = MinoTia.Utilities.HL7Util.GetENText(entry.creator.Item);
			// Falls back to the creator id extension when no name text can be read from the
			// creator.
			if (string.IsNullOrEmpty(file.Creator))
				file.Creator = entry.creator.id.extension;
			foreach (Slot slot in entry.slots.slot)
			{
				if (SlotFactory.HasSlotExtractor(slot.name))
				{
					file.Properties[slot.name] = SlotFactory.GetObject(slot.name, slot);
				}
			}
			return file;
		}

		/// <summary>
		/// Creates the shared wrapper with default settings on first access unless one was assigned
		/// beforehand.
		/// </summary>
		public static RlusRuntimeProxyWrapper Proxy
		{
			get
			{
				if (_proxy == null)
				{
					_proxy = new RlusRuntimeProxyWrapper();
				}
				return _proxy;
			}
			set
			{
				_proxy = value;
			}
		}

		#endregion

		/// <summary>
		/// Lists child folders first and then "ACT" files. A read-only flag on the parent is copied
		/// to each child.
		/// </summary>
		private List<IItem> GetItems(DMContext context, IFolder folder)
		{
			List<IItem> result = new List<IItem>();
			List<IFolder> folders = GetFolders(context, folder);
			List<IFile> files = GetFiles(context, folder, "ACT");
			foreach (IFolder f in folders)
			{
				result.Add(f);
				f.Parent = folder;
				if ((folder.Attributes & ItemAttributes.ReadOnly) == ItemAttributes.ReadOnly)
				{
					f.Attributes |= ItemAttributes.ReadOnly;
				}
			}
			foreach (IFile file in files)
			{
				result.Add(file);
				file.Parent = folder;
				if ((folder.Attributes & ItemAttributes.ReadOnly) == ItemAttributes.ReadOnly)
				{
					file.Attributes |= ItemAttributes.ReadOnly;
				}
			}
			return result;
		}

		/// <summary>
		/// Each child is given the parent's OwnerType, so the record-target choice in
		/// GetRecordTargets carries down the tree.
		/// </summary>
		public List<IFolder> GetFolders(DMContext context, IFolder folder)
		{
			List<IFolder> result = new List<IFolder>();
			foreach (II rtID in this.GetRecordTargets(context, folder.OwnerType))
			{
				LocateResource query = GetLocateResource("FOLDER", rtID);
				query.QueryByParameter.select.Items = GetFolderSelectSlots();
				string folderId = folder == null ? "" : folder.Id;
				query.QueryByParameter.where.slot.Add(GetParentFolderQuerySlot(folderId, false));
				RegistryEntryList entries = Proxy.LocateResourceByParam(query);
				foreach (RegistryEntry entry in entries)
				{
					IFolder childFolder = this.CreateFolder(entry);
					childFolder.Parent = folder;
					childFolder.OwnerType = folder.OwnerType;
					result.Add(childFolder);
				}
			}
			return result;
		}

		public List<IFile> GetFiles(DMContext context, IFolder folder, string itemType)
		{
			List<IFile> result = new List<IFile>();
			foreach (II rtID in this.GetRecordTargets(context, folder.OwnerType))
			{
				LocateResource query = GetLocateResource(itemType, rtID);
				query.QueryByParameter.select.Items = GetFileSelectSlots();
				query.QueryByParameter.where.slot.Add(GetParentFolderQuerySlot(folder.Id, true));
				RegistryEntryList entries = Proxy.LocateResourceByParam(query);
				foreach (RegistryEntry entry in entries)
				{
					result.Add(this.CreateFile(entry));
				}
			}
			return result;
		}

		/// <summary>
		/// A null folderId yields a NullQuery. Any other value, including an empty string, yields
		/// an equality match on that id.
		/// </summary>
		private static SlotQuerySlot GetParentFolderQuerySlot(string folderId, bool isFile)
		{
			SlotQuerySlot slot = new SlotQuerySlot();
			// Files link to folders through the "folders" slot, and folders link to their parent
			// through "parentFolderId".
			slot.name = isFile ? "folders" : "parentFolderId";
			GUIDFilter filter = new GUIDFilter();
			object choice = null;
			if (folderId != null)
			{
				GUIDQuery query = new GUIDQuery();
				query.comparator = ComparatorCode.EQ;
				query.Value = folderId;
				choice = query;
			}
			else
			{
				choice = new NullQuery();
			}
			filter.Value = new List<object>(new object[] { choice });
			slot.filters = new SlotQuerySlotFilters();
			slot.filters.Items = new List<Filter>();
			slot.filters.Items.Add(filter);
			return slot;
		}
	}
}
