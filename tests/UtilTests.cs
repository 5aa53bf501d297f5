/*
 * xUnit tests that pin down the Util helpers: template path checks, assembly version bumping in a
 * file, stream copying, path resolution beside the library, culture-based resource lookup and
 * cancellable file-opening events. The assembly attribute turns off parallel test runs, so a
 * handler on the static FileOpening event is never present during another test.
 */
using System;
using System.Globalization;
using System.IO;
using MinoTia.aFine.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MinoTia.aFine.Utils.Tests
{
    public class UtilTests
    {
        /// <summary>
        /// Template with a single patient feature holding name (datatype ST, max 1) and address
        /// (datatype AD, max 5).
        /// </summary>
        private const string Template =
            "<Template xmlns='uri:hl7.org::template'><model>" +
            "<feature name='patient' max='1'><target>" +
            "<feature name='name' datatype='ST' max='1'/>" +
            "<feature name='address' datatype='AD' max='5'/>" +
            "</target></feature></model></Template>";

        [Fact]
        public void IsValidSimpPathFindsFeaturesOfTheTemplate()
        {
            // The expectations show capitalised segments matching lowercase feature names, and
            // with the flag true a List suffix passing for address (max 5) but failing for name
            // (max 1).
            Assert.True(Util.IsValidSimpPath(Template, "Patient.Name", false));
            Assert.True(Util.IsValidSimpPath(Template, "Patient.AddressList", true));
            Assert.False(Util.IsValidSimpPath(Template, "Patient.Name", true));
            // The string overload checks the feature's datatype instead.
            Assert.True(Util.IsValidSimpPath(Template, "Patient.Name", "ST"));
            Assert.False(Util.IsValidSimpPath(Template, "Patient.Name", "AD"));
            Assert.False(Util.IsValidSimpPath(Template, "Patient.Phone", false));
        }

        [Fact]
        public void IncrementAssemblyVersionBumpsBothAttributesWithCarry()
        {
            string file = Path.GetTempFileName();
            try
            {
                System.IO.File.WriteAllText(file, "[assembly: AssemblyVersion(\"2.3.4.5\")]\n[assembly: AssemblyFileVersion(\"1.0.0.9\")]\n");
                Assert.Equal("AssemblyFileVersion(\"1.0.1.0\")", Util.IncrementAssemblyVersion(file));
                Assert.Equal("[assembly: AssemblyVersion(\"2.3.4.6\")]\n[assembly: AssemblyFileVersion(\"1.0.1.0\")]\n", System.IO.File.ReadAllText(file));
            }
            finally
            {
                System.IO.File.Delete(file);
            }
            // Once the file is deleted, the call gives an empty string instead of throwing.
            Assert.Equal(string.Empty, Util.IncrementAssemblyVersion(file));
        }

        [Fact]
        public void CopyStreamCopiesFromThePositionAndGetAbsolutePathIsBesideTheLibrary()
        {
            byte[] data = new byte[10000];
            new Random(1).NextBytes(data);
            MemoryStream source = new MemoryStream(data);
            // Copying starts at position 100, so 9900 bytes arrive and the first is data[100].
            source.Position = 100;
            MemoryStream target = new MemoryStream();
            Util.CopyStream(source, target);
            Assert.Equal(data.Length - 100, target.Length);
            Assert.Equal(data[100], target.ToArray()[0]);

            string library = typeof(Util).Assembly.Location;
            // A relative name resolves against the folder of the Util assembly.
            Assert.Equal(Path.Combine(Path.GetDirectoryName(library), "data.xml"), Util.GetAbsolutePath("data.xml"));
        }

        [Fact]
        public void ResourceManagerGivesTheLibraryStringsByCulture()
        {
            AFineResourceManager manager = new AFineResourceManager(typeof(Util).Assembly);
            Assert.Equal("Error", manager.GetString("ErrorMessageBox_Caption", new CultureInfo("en-US")));
            // Per these expectations, a culture with no strings throws ArgumentException, as does
            // an unknown name.
            Assert.Throws<ArgumentException>(() => manager.GetString("ErrorMessageBox_Caption", new CultureInfo("ro-RO")));
            Assert.Throws<ArgumentException>(() => manager.GetObject("NoSuchName", new CultureInfo("en-US")));
        }

        [Fact]
        public void FileOpeningHandlersSeeTheFileAndCanCancel()
        {
            EventHandler<BaseFileEventArgs> handler = (sender, e) => e.Cancelled = e.FileName == "a.afm";
            SharpDevelopEvents.FileOpening += handler;
            try
            {
                BaseFileEventArgs args = new BaseFileEventArgs("a.afm");
                SharpDevelopEvents.OnFileOpening(args);
                Assert.True(args.Cancelled);
            }
            finally
            {
                // Unsubscribing in finally keeps the static event from holding this handler after
                // the test.
                SharpDevelopEvents.FileOpening -= handler;
            }
        }
    }
}
