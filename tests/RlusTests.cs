/*
 * Each test gets a new in-memory RLUS service on a free loopback port, with RlusServiceAgent.Proxy
 * and Util.FileServiceDMContext pointed at it and a fixed set of folders and templates stored in
 * it. xUnit builds a new instance for each test and disposes it afterwards, so every test starts
 * from the same store and the static settings are reset. The tests cover browsing through
 * IFileServiceAgent, how entries become folders and files, each call of the proxy wrapper, and one
 * retry after a dropped connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Threading;
using MinoTia.aFine.Interfaces;
using MinoTia.DocumentManagement;
using MinoTia.HL7.ITS;
using MinoTia.HL7.RMIM;
using RLUS.DataTypes.Metadata;
using RLUS.DataTypes.Query;
using RLUS.DataTypes.Response;
using RLUS.Service;
using Xunit;

namespace MinoTia.aFine.Utils.Tests
{
    /// <summary>
    /// The RLUS jobs against the service stand-in, hosted on a loopback port with a root folder
    /// (and a received one), a subfolder, a patient folder and two templates.
    /// </summary>
    public class RlusTests : IDisposable
    {
        /// <summary>
        /// The context's DomainID; the corporate folders and both templates name it in their
        /// recordTarget slot.
        /// </summary>
        private static readonly II Domain = new II { root = "1.2.3", extension = "domain" };
        /// <summary>
        /// The only entry of the context's RecordTargetList; only Chart names it.
        /// </summary>
        private static readonly II Patient = new II { root = "1.2.3", extension = "patient" };
        private readonly ServiceHost _host;
        /// <summary>
        /// Field initializers run before the constructor, so the port is known when the host opens.
        /// </summary>
        private readonly int _port = FreePort();
        private readonly RlusRuntimeProxyWrapper _proxy;
        private readonly string _root, _sub, _form, _simp;

        public RlusTests()
        {
            // Open builds a new RlusRuntimeService, so no entries carry over from another test.
            _host = RlusRuntimeService.Open(new Uri("http://127.0.0.1:" + _port + "/rlus"));
            _proxy = Connect(_port);
            RlusServiceAgent.Proxy = _proxy;
            Util.FileServiceDMContext = new DMContext { DomainID = Domain, RecordTargetList = new List<II> { Patient } };

            AssignedEntity author = Creator("author", null, "Ann", "Lee");
            _root = Create("FOLDER", author, null, "title", "Root", "recordTarget", Domain);
            // Received, like Root, has no parentFolderId, but its creator has role code RCV;
            // GetRoots is expected to give only Root.
            Create("FOLDER", Creator("sender", "RCV"), null, "title", "Received", "recordTarget", Domain);
            _sub = Create("FOLDER", author, null, "title", "Sub", "recordTarget", Domain, "parentFolderId", _root);
            // Chart is under Root but targets Patient, so it is found only when the folder's owner
            // is a patient.
            Create("FOLDER", author, null, "title", "Chart", "recordTarget", Patient, "parentFolderId", _root);
            // Both templates sit in Sub through the folders slot and differ only by classCode.
            _form = Create("TEMPLATE", author, Encoding.UTF8.GetBytes("<form/>"), "title", "form.afm", "recordTarget", Domain,
                "folders", _sub, "classCode", "AFINEFORMULARTEMPLATE");
            // u2 has no name parts, so the file's Creator falls back to the id.
            _simp = Create("TEMPLATE", Creator("u2", null), Encoding.UTF8.GetBytes("<simp/>"), "title", "data.smp", "recordTarget", Domain,
                "folders", _sub, "classCode", "AFINESIMPTEMPLATE");
        }

        public void Dispose()
        {
            // Abort drops the host at once rather than waiting for open calls.
            _host.Abort();
            RlusServiceAgent.Proxy = null;
            Util.FileServiceDMContext = null;
            Util.FileService = Util.FileServiceType.FileSistem;
        }

        [Fact]
        public void AgentBrowsesTheServiceAsFolderTreeDoes()
        {
            Util.FileService = Util.FileServiceType.Rlus;
            IFileServiceAgent agent = FileServiceAgentFactory.GetFileServiceAgent();
            Assert.IsType<RlusServiceAgent>(agent);

            Assert.Equal(new Dictionary<string, string> { { _root, "Root" } }, agent.GetRoots());
            Assert.Equal(new Dictionary<string, string> { { _sub, "Sub" } }, agent.GetDirectories(_root));
            Assert.Equal(new Dictionary<string, string> { { _form, "form.afm" } }, agent.GetFiles(_sub, "*.afm"));
            Assert.Equal(new Dictionary<string, string> { { _simp, "data.smp" } }, agent.GetFiles(_sub, "*.smp"));
            Assert.Equal("<form/>", Encoding.UTF8.GetString(agent.GetFileData(_form)));

            // A second domain folder without a parent makes the single-root lookup throw a plain
            // Exception; deleting it restores the store.
            string second = Create("FOLDER", null, null, "title", "Second", "recordTarget", Domain);
            Assert.Throws<Exception>(() => agent.GetRoots());
            _proxy.DeleteResource(second);

            // With no DM context, GetRoots gives null rather than an empty map.
            Util.FileServiceDMContext = null;
            Assert.Null(new RlusServiceAgent().GetRoots());
        }

        [Fact]
        public void AgentGivesFoldersAndFilesOfTheOwnersRecordTargets()
        {
            RlusServiceAgent agent = new RlusServiceAgent();
            DMContext context = Util.FileServiceDMContext;
            // A hand-made folder with only Id and OwnerType; each returned folder takes this very
            // object as its Parent.
            Folder root = new Folder { Id = _root, OwnerType = RecordTargetType.Corporate };

            IFolder sub = Assert.Single(agent.GetFolders(context, root));
            Assert.Equal(_sub, sub.Id);
            Assert.Equal("FOLDER", sub.ItemType);
            Assert.Same(root, sub.Parent);
            Assert.Equal(RecordTargetType.Corporate, sub.OwnerType);
            Assert.Equal("Sub", sub.Properties["title"]);
            // The recordTarget property keeps the II as the service sent it.
            Assert.Equal("domain", ((II)sub.Properties["recordTarget"]).extension);

            // The owner type picks the record target that is queried: Domain for Corporate, the
            // context's Patient for Patient, so Chart replaces Sub.
            root.OwnerType = RecordTargetType.Patient;
            Assert.Equal("Chart", Assert.Single(agent.GetFolders(context, root)).Properties["title"]);

            List<IFile> files = agent.GetFiles(context, sub, "TEMPLATE");
            Assert.Equal(2, files.Count);
            IFile form = files.Find(f => f.Id == _form), simp = files.Find(f => f.Id == _simp);
            Assert.IsType<Template>(form);
            Assert.Equal("TEMPLATE", form.ItemType);
            // The creator's name parts "Ann" and "Lee" are joined by a space.
            Assert.Equal("Ann Lee", form.Creator);
            Assert.Equal("u2", simp.Creator);
            Assert.Equal("data.smp", simp.Properties["title"]);
            // Only slots that SlotFactory has an extractor for become properties, and classCode is
            // not among them.
            Assert.False(simp.Properties.ContainsKey("classCode"));
        }

        [Fact]
        public void WrapperMakesEachCallOfTheService()
        {
            // Gives the content, as UTF-8 text, of the TEMPLATE whose classCode slot holds the
            // value.
            Assert.Equal("<simp/>", _proxy.RetrieveResourceByParam("TEMPLATE", "classCode", "AFINESIMPTEMPLATE"));
            // An empty where matches all four folders (Root, Received, Sub, Chart); maxResults
            // cuts the list to 3. The empty select copies no slots.
            LocateResource query = new LocateResource { QueryByParameter = new MetadataQuery { targetResourceDefinition = "FOLDER",
                maxResults = 3, select = new SlotSelect(), where = new SlotQuery { slot = new SlotQuerySlotList() } } };
            Assert.Equal(3, _proxy.LocateResourceByParam(query).Count);

            // The entry arrives deserialized over HTTP, so the edit below changes the stored entry
            // only through UpdateResource.
            Resource update = new Resource { registryEntry = _proxy.GetLatestVersion(_form, "TEMPLATE"), content = new byte[] { 1, 2 } };
            update.registryEntry.slots.slot["title"].slotValues.Item[0] = "renamed.afm";
            Assert.Equal(_form, _proxy.UpdateResource(update));
            // The created version plus the update.
            Assert.Equal(2, _proxy.GetResourceVersions(_form).Count);
            Assert.Equal("renamed.afm", _proxy.GetLatestVersion(_form, "TEMPLATE").slots.slot["title"].slotValues.Item[0]);
            Assert.Equal(new byte[] { 1, 2 }, _proxy.RetrieveResource(_form));

            Assert.Equal(_form, _proxy.DeleteResource(_form));
            object proxyBefore = _proxy.Proxy;
            // The service's fault for an unknown id is an ordinary reply, so the wrapper keeps the
            // same proxy.
            Assert.Throws<FaultException>(() => _proxy.RetrieveResource(_form));
            Assert.Same(proxyBefore, _proxy.Proxy);
        }

        [Fact]
        public void WrapperRetriesOnceOnAFreshProxyAfterACommunicationFailure()
        {
            // Port 0 lets the system choose a free port for the relay.
            TcpListener relay = new TcpListener(IPAddress.Loopback, 0);
            relay.Start();
            // A background thread does not keep the test process alive after the run.
            new Thread(() => Relay(relay, _port)) { IsBackground = true }.Start();
            RlusRuntimeProxyWrapper wrapper = Connect(((IPEndPoint)relay.LocalEndpoint).Port);
            object proxyBefore = wrapper.Proxy;

            // Relay drops the first connection, so the first attempt fails. The call still
            // succeeds, and the wrapper now holds a different proxy object.
            Assert.Equal("<form/>", Encoding.UTF8.GetString(wrapper.RetrieveResource(_form)));
            Assert.NotSame(proxyBefore, wrapper.Proxy);
            relay.Stop();
        }

        /// <summary>
        /// Drops the first connection, then forwards each one to the service.
        /// </summary>
        private static void Relay(TcpListener relay, int port)
        {
            // The first connection is closed unread.
            relay.AcceptTcpClient().Close();
            while (true)
            {
                // Each later client gets its own connection to the service, with one pump for each
                // direction.
                TcpClient client = relay.AcceptTcpClient(), service = new TcpClient("127.0.0.1", port);
                Pump(client.GetStream(), service.GetStream());
                Pump(service.GetStream(), client.GetStream());
            }
        }

        private static void Pump(Stream from, Stream to)
        {
            new Thread(() =>
            {
                try { from.CopyTo(to); } catch (IOException) { }
                // Closing the target when the source ends passes the end of the stream on, so the
                // other side sees the connection close.
                to.Close();
            }) { IsBackground = true }.Start();
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static RlusRuntimeProxyWrapper Connect(int port)
        {
            return new RlusRuntimeProxyWrapper(new BasicHttpBinding(), new EndpointAddress("http://127.0.0.1:" + port + "/rlus"));
        }

        /// <summary>
        /// A null role code leaves roleClassCode null, and no name parts leave Item null.
        /// </summary>
        private static AssignedEntity Creator(string id, string roleClassCode, params string[] name)
        {
            return new AssignedEntity
            {
                id = new II { root = "1.2.3", extension = id },
                roleClassCode = roleClassCode == null ? null : new CE { code = roleClassCode },
                Item = name.Length == 0 ? null : new EN { Text = new List<string>(name) },
            };
        }

        /// <summary>
        /// Stores a resource whose slots are given as name, value pairs.
        /// </summary>
        private string Create(string definition, AssignedEntity creator, byte[] content, params object[] slots)
        {
            RegistryEntry entry = new RegistryEntry { registryEntryDefinitionId = definition, creator = creator };
            // Slots come as name, value pairs: an even index holds the name and the next index its
            // single value.
            for (int i = 0; i < slots.Length; i += 2)
            {
                Slot slot = new Slot { name = (string)slots[i] };
                slot.slotValues.Item.Add(slots[i + 1]);
                entry.slots.slot.Add(slot);
            }
            return _proxy.CreateResource(new Resource { registryEntry = entry, content = content });
        }
    }
}
