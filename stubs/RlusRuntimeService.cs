/*
 * Stand-in for the RLUS service, which can't be had here: the IRLUSRuntime operations over an
 * in-memory store, hosted by WCF on BasicHttpBinding. Started as
 *   mono Stubs.exe http://127.0.0.1:8731/rlus
 * it serves until it is stopped.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Text;
using System.Threading;
using MinoTia.HL7.ITS;
using RLUS.DataTypes;
using RLUS.DataTypes.Metadata;
using RLUS.DataTypes.Query;
using RLUS.DataTypes.Response;
using RLUS.ServiceContracts;

namespace RLUS.Service
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class RlusRuntimeService : IRLUSRuntime
    {
        /// <summary>
        /// Every version of each stored resource, oldest first, by internal id.
        /// </summary>
        private readonly Dictionary<string, List<Resource>> _resources = new Dictionary<string, List<Resource>>();

        public static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: mono Stubs.exe http://127.0.0.1:PORT/PATH");
                return;
            }
            Open(new Uri(args[0]));
            Console.WriteLine("RLUS stand-in serving at " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Hosts a new, empty service at the address.
        /// </summary>
        public static ServiceHost Open(Uri address)
        {
            ServiceHost host = new ServiceHost(new RlusRuntimeService(), address);
            host.AddServiceEndpoint(typeof(IRLUSRuntime), new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue }, "");
            host.Open();
            return host;
        }

        public string CreateResource(Resource resource)
        {
            resource.registryEntry.internalId = Guid.NewGuid().ToString();
            _resources.Add(resource.registryEntry.internalId, new List<Resource> { resource });
            return resource.registryEntry.internalId;
        }

        public string UpdateResource(Resource resource)
        {
            Versions(resource.registryEntry.internalId).Add(resource);
            return resource.registryEntry.internalId;
        }

        public string DeleteResource(string resourceId)
        {
            Versions(resourceId);
            _resources.Remove(resourceId);
            return resourceId;
        }

        public RegistryEntryList GetResourceVersions(string resourceId)
        {
            RegistryEntryList result = new RegistryEntryList();
            foreach (Resource version in Versions(resourceId))
            {
                result.Add(version.registryEntry);
            }
            return result;
        }

        public RegistryEntry GetLatestVersion(string resourceId, string targetResourceDefinition)
        {
            List<Resource> versions = Versions(resourceId);
            Resource latest = versions.FindLast(delegate(Resource r) { return r.registryEntry.registryEntryDefinitionId == targetResourceDefinition; });
            if (latest == null)
            {
                throw new FaultException("No " + targetResourceDefinition + " version of " + resourceId);
            }
            return latest.registryEntry;
        }

        public byte[] RetrieveResource(string resourceId)
        {
            List<Resource> versions = Versions(resourceId);
            return versions[versions.Count - 1].content;
        }

        public string RetrieveResourceByParam(string resourceSemantic, string querySemantic, string query)
        {
            foreach (List<Resource> versions in _resources.Values)
            {
                Resource latest = versions[versions.Count - 1];
                Slot slot = latest.registryEntry.slots.slot[querySemantic];
                if (latest.registryEntry.registryEntryDefinitionId == resourceSemantic && slot != null && slot.slotValues.Item.Contains(query))
                {
                    return Encoding.UTF8.GetString(latest.content);
                }
            }
            throw new FaultException("No " + resourceSemantic + " whose " + querySemantic + " is " + query);
        }

        /// <summary>
        /// The newest versions of the target definition that meet every where-slot, with the
        /// selected slots, at most maxResults of them.
        /// </summary>
        public RegistryEntryList LocateResourceByParam(LocateResource query)
        {
            MetadataQuery parameters = query.QueryByParameter;
            RegistryEntryList result = new RegistryEntryList();
            foreach (List<Resource> versions in _resources.Values)
            {
                RegistryEntry entry = versions[versions.Count - 1].registryEntry;
                if (result.Count < parameters.maxResults && entry.registryEntryDefinitionId == parameters.targetResourceDefinition
                    && parameters.where.slot.TrueForAll(delegate(SlotQuerySlot where) { return Meets(entry.slots.slot[where.name], where.filters); }))
                {
                    RegistryEntry found = new RegistryEntry();
                    found.internalId = entry.internalId;
                    found.registryEntryDefinitionId = entry.registryEntryDefinitionId;
                    found.creator = entry.creator;
                    found.slots.slot.AddRange(entry.slots.slot.FindAll(delegate(Slot slot) { return IsSelected(slot.name, parameters.select); }));
                    result.Add(found);
                }
            }
            return result;
        }

        private List<Resource> Versions(string resourceId)
        {
            List<Resource> versions;
            if (resourceId == null || !_resources.TryGetValue(resourceId, out versions))
            {
                throw new FaultException("Unknown resource " + resourceId);
            }
            return versions;
        }

        private static bool IsSelected(string name, SlotSelect select)
        {
            foreach (object item in select.Items)
            {
                if (item is SlotSelectAllSlots || ((SlotSelectSlot)item).name == name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A slot meets each filter that one of its queries holds for.
        /// </summary>
        private static bool Meets(Slot slot, SlotQuerySlotFilters filters)
        {
            List<object> values = slot == null ? new List<object>() : slot.slotValues.Item;
            return filters.Items.TrueForAll(delegate(Filter filter) { return filter.Value.Exists(delegate(object q) { return Holds(q, values); }); });
        }

        private static bool Holds(object query, List<object> values)
        {
            if (query is NullQuery)
            {
                return values.Count == 0;
            }
            ParticipantQuery participant = query as ParticipantQuery;
            foreach (object value in values)
            {
                II id = value as II;
                if ((query is GUIDQuery && Equals(value, ((GUIDQuery)query).Value))
                    || (query is CSQuery && Equals(value, ((CSQuery)query).code))
                    || (participant != null && id != null && id.root == participant.Item.root && id.extension == participant.Item.extension))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
