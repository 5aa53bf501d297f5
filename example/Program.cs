/*
 * Lists a folder tree as FolderTree does, through FileServiceAgentFactory and IFileServiceAgent:
 *   mono Example.exe DIR        over the file system
 *   mono Example.exe DIR URL    after storing DIR's folders and templates in the RLUS service at URL
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using MinoTia.aFine.Interfaces;
using MinoTia.aFine.Utils;
using MinoTia.DocumentManagement;
using MinoTia.HL7.ITS;
using RLUS.DataTypes.Metadata;
using RLUS.DataTypes.Response;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 1 || args.Length > 2)
        {
            Console.WriteLine("usage: mono Example.exe DIR [RLUS-URL]");
            return 1;
        }
        DirectoryInfo folder = new DirectoryInfo(args[0]);
        if (args.Length == 2)
        {
            RlusServiceAgent.Proxy = new RlusRuntimeProxyWrapper(new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue }, new EndpointAddress(args[1]));
            // A domain of its own for each run, so that the service holds one root for it.
            II domain = new II { root = "example", extension = Guid.NewGuid().ToString() };
            Util.FileServiceDMContext = new DMContext { DomainID = domain, RecordTargetList = new List<II>() };
            Store(folder, null, domain);
            Util.FileService = Util.FileServiceType.Rlus;
        }

        IFileServiceAgent agent = FileServiceAgentFactory.GetFileServiceAgent();
        Dictionary<string, string> roots = agent.GetRoots();
        Console.WriteLine("roots: " + string.Join(" ", roots.Values));
        KeyValuePair<string, string> top = args.Length == 2 ? roots.First() : new KeyValuePair<string, string>(folder.FullName, folder.Name);
        Console.WriteLine(top.Value + "/");
        List(agent, top.Key, "  ");
        return 0;
    }

    private static void List(IFileServiceAgent agent, string folder, string indent)
    {
        foreach (KeyValuePair<string, string> directory in agent.GetDirectories(folder).OrderBy(d => d.Value))
        {
            Console.WriteLine(indent + directory.Value + "/");
            List(agent, directory.Key, indent + "  ");
        }
        foreach (string pattern in new[] { "*.afm", "*.smp" })
        {
            foreach (KeyValuePair<string, string> file in agent.GetFiles(folder, pattern).OrderBy(f => f.Value))
            {
                Console.WriteLine(indent + file.Value + " (" + agent.GetFileData(file.Key).Length + " bytes)");
            }
        }
    }

    /// <summary>
    /// Stores the folder under its parent (none for the root), then its subfolders and templates,
    /// with the slots that RlusServiceAgent queries.
    /// </summary>
    private static void Store(DirectoryInfo folder, string parentId, II domain)
    {
        string id = parentId == null
            ? Create("FOLDER", null, "title", folder.Name, "recordTarget", domain)
            : Create("FOLDER", null, "title", folder.Name, "recordTarget", domain, "parentFolderId", parentId);
        foreach (DirectoryInfo directory in folder.GetDirectories())
        {
            Store(directory, id, domain);
        }
        foreach (FileInfo file in folder.GetFiles("*.afm").Concat(folder.GetFiles("*.smp")))
        {
            string classCode = file.Extension == ".afm" ? "AFINEFORMULARTEMPLATE" : "AFINESIMPTEMPLATE";
            Create("TEMPLATE", System.IO.File.ReadAllBytes(file.FullName), "title", file.Name, "recordTarget", domain,
                "folders", id, "classCode", classCode);
        }
    }

    /// <summary>
    /// Stores a resource whose slots are given as name, value pairs; gives its id.
    /// </summary>
    private static string Create(string definition, byte[] content, params object[] slots)
    {
        RegistryEntry entry = new RegistryEntry { registryEntryDefinitionId = definition };
        for (int i = 0; i < slots.Length; i += 2)
        {
            Slot slot = new Slot { name = (string)slots[i] };
            slot.slotValues.Item.Add(slots[i + 1]);
            entry.slots.slot.Add(slot);
        }
        return RlusServiceAgent.Proxy.CreateResource(new Resource { registryEntry = entry, content = content });
    }
}
