/*
 * Stand-in for the RLUS client library (the RLUS.* namespaces: data types, service contract and
 * WCF proxy), which can't be had here: only the members that aFine.Utils uses. The types are
 * XmlSerializer-friendly, as the service contract sends them with the XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;
using MinoTia.HL7.ITS;
using MinoTia.HL7.RMIM;
using RLUS.DataTypes;
using RLUS.DataTypes.Enums;
using RLUS.DataTypes.Metadata;
using RLUS.DataTypes.Query;
using RLUS.DataTypes.Response;
using RLUS.ServiceContracts;

namespace RLUS.DataTypes.Enums
{
    public enum ComparatorCode { EQ }

    public enum SlotScopeCode { ALLEXPLICIT }
}

namespace RLUS.DataTypes
{
    /// <summary>
    /// The queries on one slot's values; a filter holds when one of them does.
    /// </summary>
    public abstract class Filter
    {
        [XmlElement("NullQuery", typeof(NullQuery))]
        [XmlElement("CSQuery", typeof(CSQuery))]
        [XmlElement("GUIDQuery", typeof(GUIDQuery))]
        [XmlElement("ParticipantQuery", typeof(ParticipantQuery))]
        public List<object> Value = new List<object>();
    }

    public class CSFilter : Filter { }

    public class GUIDFilter : Filter { }

    public class ParticipantFilter : Filter { }

    /// <summary>
    /// Holds for a slot that is absent or has no values.
    /// </summary>
    public class NullQuery { }

    public class CSQuery
    {
        public ComparatorCode comparator;
        public string code;
    }

    public class GUIDQuery
    {
        public ComparatorCode comparator;
        public string Value;
    }

    public class ParticipantQuery
    {
        public ComparatorCode comparator;
        public II Item;
    }
}

namespace RLUS.DataTypes.Metadata
{
    public class Slot
    {
        public string name;
        public SlotValues slotValues = new SlotValues();
    }

    public class SlotValues
    {
        [XmlElement("string", typeof(string))]
        [XmlElement("II", typeof(II))]
        [XmlElement("boolean", typeof(bool))]
        [XmlElement("dateTime", typeof(DateTime))]
        public List<object> Item = new List<object>();
    }

    public class SlotList : List<Slot>
    {
        /// <summary>
        /// The slot of that name, or null.
        /// </summary>
        public Slot this[string name]
        {
            get { return Find(delegate(Slot slot) { return slot.name == name; }); }
        }
    }

    public class RegistryEntrySlots
    {
        public SlotList slot = new SlotList();
    }

    public class RegistryEntry
    {
        public string internalId;
        public string registryEntryDefinitionId;
        public AssignedEntity creator;
        public RegistryEntrySlots slots = new RegistryEntrySlots();
    }

    public class RegistryEntryList : List<RegistryEntry> { }
}

namespace RLUS.DataTypes.Query
{
    public class LocateResource
    {
        public MetadataQuery QueryByParameter;
    }

    /// <summary>
    /// Entries of one resource definition that meet every where-slot, with the selected slots.
    /// </summary>
    public class MetadataQuery
    {
        public string targetResourceDefinition;
        public int maxResults;
        public SlotSelect select;
        public SlotQuery where;
    }

    public class SlotSelect
    {
        [XmlElement("slot", typeof(SlotSelectSlot))]
        [XmlElement("allSlots", typeof(SlotSelectAllSlots))]
        public List<object> Items = new List<object>();
    }

    public class SlotSelectSlot
    {
        public string name;
    }

    public class SlotSelectAllSlots
    {
        public SlotScopeCode scope;
    }

    public class SlotQuery
    {
        public SlotQuerySlotList slot;
    }

    public class SlotQuerySlotList : List<SlotQuerySlot> { }

    public class SlotQuerySlot
    {
        public string name;
        public SlotQuerySlotFilters filters;
    }

    public class SlotQuerySlotFilters
    {
        [XmlElement("CSFilter", typeof(CSFilter))]
        [XmlElement("GUIDFilter", typeof(GUIDFilter))]
        [XmlElement("ParticipantFilter", typeof(ParticipantFilter))]
        public List<Filter> Items = new List<Filter>();
    }
}

namespace RLUS.DataTypes.Response
{
    /// <summary>
    /// A resource's registry entry with its content.
    /// </summary>
    public class Resource
    {
        public RegistryEntry registryEntry;
        public byte[] content;
    }
}

namespace RLUS.ServiceContracts
{
    [ServiceContract]
    public interface IRLUSRuntime
    {
        [OperationContract, XmlSerializerFormat]
        string CreateResource(Resource resource);

        [OperationContract, XmlSerializerFormat]
        string UpdateResource(Resource resource);

        [OperationContract, XmlSerializerFormat]
        string DeleteResource(string resourceId);

        [OperationContract, XmlSerializerFormat]
        RegistryEntryList GetResourceVersions(string resourceId);

        [OperationContract, XmlSerializerFormat]
        RegistryEntry GetLatestVersion(string resourceId, string targetResourceDefinition);

        [OperationContract, XmlSerializerFormat]
        RegistryEntryList LocateResourceByParam(LocateResource query);

        [OperationContract, XmlSerializerFormat]
        byte[] RetrieveResource(string resourceId);

        [OperationContract, XmlSerializerFormat]
        string RetrieveResourceByParam(string resourceSemantic, string querySemantic, string query);
    }
}

namespace RLUS.Proxy
{
    public class RLUSRuntimeProxy : ClientBase<IRLUSRuntime>, IRLUSRuntime
    {
        public RLUSRuntimeProxy()
        {
        }

        public RLUSRuntimeProxy(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public string CreateResource(Resource resource) { return Call(c => c.CreateResource(resource)); }

        public string UpdateResource(Resource resource) { return Call(c => c.UpdateResource(resource)); }

        public string DeleteResource(string resourceId) { return Call(c => c.DeleteResource(resourceId)); }

        public RegistryEntryList GetResourceVersions(string resourceId) { return Call(c => c.GetResourceVersions(resourceId)); }

        public RegistryEntry GetLatestVersion(string resourceId, string targetResourceDefinition)
        {
            return Call(c => c.GetLatestVersion(resourceId, targetResourceDefinition));
        }

        public RegistryEntryList LocateResourceByParam(LocateResource query) { return Call(c => c.LocateResourceByParam(query)); }

        public byte[] RetrieveResource(string resourceId) { return Call(c => c.RetrieveResource(resourceId)); }

        public string RetrieveResourceByParam(string resourceSemantic, string querySemantic, string query)
        {
            return Call(c => c.RetrieveResourceByParam(resourceSemantic, querySemantic, query));
        }

        /// <summary>
        /// Mono's WCF lets a transport failure through as a WebException or IOException; it reaches
        /// the caller as a CommunicationException, as it does from WCF on .NET Framework.
        /// </summary>
        private T Call<T>(Func<IRLUSRuntime, T> call)
        {
            try
            {
                return call(Channel);
            }
            catch (WebException ex)
            {
                throw new CommunicationException(ex.Message, ex);
            }
            catch (IOException ex)
            {
                throw new CommunicationException(ex.Message, ex);
            }
        }
    }
}
