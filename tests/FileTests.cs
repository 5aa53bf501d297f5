/*
 * Runs one shared sequence of directory and file calls against each IFileAccessWrapper
 * implementation, then checks that FileServiceAgentFactory gives the file-system agent and that
 * this agent lists folders and templates by full path and name.
 */
using System.Collections.Generic;
using System.IO;
using MinoTia.aFine.Interfaces;
using MinoTia.aFine.Utils;
using Xunit;

namespace MinoTia.aFine.Utils.Tests
{
    public class FileTests
    {
        [Fact]
        public void FileSystemWrapperWorksOnTheDisk()
        {
            // A random name under the temp folder does not exist yet, so the run starts from an
            // empty tree.
            Exercise(new FileAccessFileSystem(), Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
        }

        [Fact]
        public void IsolatedStorageWrapperWorksInTheUserStore()
        {
            Exercise(new FileAccessIsolatedStorage(), "aFineTest");
        }

        private static void Exercise(IFileAccessWrapper files, string root)
        {
            // One call has to create both the root and sub; otherwise the write below fails.
            files.CreateDirectory(root + "/sub");
            using (StreamWriter writer = new StreamWriter(files.GetStream(root + "/sub/a.txt", FileMode.Create)))
            {
                writer.Write("hello");
            }
            files.FileCopy(root + "/sub/a.txt", root + "/sub/b.txt", false);
            // The move goes from sub up into the root, so c.txt is the only file outside sub.
            files.FileMove(root + "/sub/b.txt", root + "/c.txt");
            Assert.False(files.FileExists(root + "/sub/b.txt"));
            using (StreamReader reader = new StreamReader(files.GetStream(root + "/c.txt", FileMode.Open, FileAccess.Read)))
            {
                Assert.Equal("hello", reader.ReadToEnd());
            }
            // The copy left its source in place.
            Assert.True(files.FileExists(root + "/sub/a.txt"));
            // The root still holds sub/a.txt and c.txt here, so the delete has to take the
            // contents with it.
            files.DirectoryDelete(root, true);
            Assert.False(files.DirectoryExists(root));
        }

        [Fact]
        public void FileSystemAgentListsFoldersAndTemplates()
        {
            // FileService is static state; RlusTests.Dispose also sets it back to FileSistem.
            Util.FileService = Util.FileServiceType.FileSistem;
            IFileServiceAgent agent = FileServiceAgentFactory.GetFileServiceAgent();
            Assert.IsType<FileSystemServiceAgent>(agent);

            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            System.IO.File.WriteAllText(Path.Combine(root, "a.afm"), "form");
            System.IO.File.WriteAllText(Path.Combine(root, "b.smp"), "simp");
            try
            {
                Assert.Contains("/", agent.GetRoots().Keys);
                // Keys are full paths and values display names; files never appear among the
                // directories.
                Assert.Equal(new Dictionary<string, string> { { Path.Combine(root, "sub"), "sub" } }, agent.GetDirectories(root));
                Assert.Equal(new[] { "a.afm" }, agent.GetFiles(root, "*.afm").Values);
                Assert.Equal(new[] { "b.smp" }, agent.GetFiles(root, "*.smp").Values);
                // WriteAllText writes UTF-8 without a byte order mark, so "form" is 4 bytes.
                Assert.Equal(4, agent.GetFileData(Path.Combine(root, "a.afm")).Length);
            }
            finally
            {
                // Runs even when an assertion fails, so no temp tree is left behind.
                Directory.Delete(root, true);
            }
        }
    }
}
