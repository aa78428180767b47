/*
 * Runs the Connectivity, Custom, FileExists, Ledm and NetApi harvesters against temporary files,
 * folders and URIs. Each test checks the count, order, names and text of the HarvestedFile list
 * that comes back. Every test that writes files removes them in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace VellaTia.Harvesters.Tests
{
    public class HarvesterTests
    {
        [Theory]
        [InlineData("usb://PRINTER1", "USB")]
        [InlineData("http://printer2", "NW")]
        [InlineData("ftp://host", "ftp")]
        public void ConnectivityHarvesterGivesTheConnectivityOfTheScheme(string productInstance, string connectivity)
        {
            // No templates are passed, so the single result's text comes from the scheme alone; an
            // unknown scheme such as ftp is given back as is.
            var file = new ConnectivityHarvester().HarvestFiles(productInstance, null).Single();

            Assert.Equal(connectivity, file.Text);
        }

        [Fact]
        public void ConnectivityHarvesterGivesNothingForAnUnparsableInstance()
        {
            // A string that is not a URI gives an empty sequence rather than an exception.
            Assert.Empty(new ConnectivityHarvester().HarvestFiles("not a uri", null));
        }

        [Fact]
        public void CustomHarvesterReadsEachLogFileAndSkipsAMissingOne()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            try
            {
                var first = Path.Combine(dir, "first.log");
                var second = Path.Combine(dir, "second log.log");
                File.WriteAllText(first, "one");
                File.WriteAllText(second, "two");

                // The list holds a missing path and a repeated one: the missing file is skipped,
                // the repeated one is read again, and order is kept.
                var files = new CustomHarvester(new[] { first, second, Path.Combine(dir, "missing.log"), first })
                    .HarvestFiles(null, null).ToList();

                Assert.Equal(new[] { "first.log", "second log.log", "first.log" }, files.Select(f => f.Filename));
                Assert.Equal(new[] { "one", "two", "one" }, files.Select(f => f.Text));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void FileExistsHarvesterTellsWhichFilesAreUnderProgramFiles()
        {
            var name = "vellatia-" + Guid.NewGuid() + ".txt";
            // The file goes straight into the Program Files folder, so the test needs write access
            // there.
            var path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "/" + name;
            File.WriteAllText(path, "");
            try
            {
                var file = new FileExistsHarvester().HarvestFiles(null,
                    new[] { Templates.Of(name, "THERE"), Templates.Of("missing-" + name, "MISSING") }).Single();

                // All templates share one result, whose text has a "NAME: yes" or "NAME: no" line
                // per template, in template order.
                Assert.Equal("THERE: yes\nMISSING: no\n", file.Text);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void LedmHarvesterReadsResourcesOfACachedSnapshot()
        {
            // The URI path loses its leading "/", so under Linux the snapshot folder is relative to
            // the working directory.
            var folder = "ledm-" + Guid.NewGuid();
            // The folder's layout mirrors the LEDM resource paths, so /DevMgmt/X.xml is read from
            // folder/DevMgmt/X.xml.
            Directory.CreateDirectory(Path.Combine(folder, "DevMgmt"));
            try
            {
                File.WriteAllText(Path.Combine(folder, "DevMgmt", "ProductConfigDyn.xml"), "<config/>");
                File.WriteAllText(Path.Combine(folder, "DevMgmt", "ConsumableConfigDyn.xml"), "<supplies/>");
                var templates = new[] { "/DevMgmt/ProductConfigDyn.xml", "/DevMgmt/ConsumableConfigDyn.xml", "/DevMgmt/Missing.xml" }
                    .Select(name => Templates.Of(name)).ToList();

                var files = new LedmHarvester().HarvestFiles("file:///" + folder, templates).ToList();

                Assert.Equal(new[] { "ProductConfigDyn.xml", "ConsumableConfigDyn.xml", "Missing.xml" }, files.Select(f => f.Filename));
                // A missing resource still yields an entry, with null Text.
                Assert.Equal(new[] { "<config/>", "<supplies/>", null }, files.Select(f => f.Text));
                // RelativePath is the directory part of the resource path.
                Assert.Equal(Path.GetDirectoryName("/DevMgmt/ProductConfigDyn.xml"), files[0].RelativePath);
                // A scheme the harvester does not handle gives no files.
                Assert.Empty(new LedmHarvester().HarvestFiles("ftp://printer", templates));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void NetApiHarvesterGivesTheEnvironmentFacts()
        {
            var file = new NetApiHarvester().HarvestFiles(null, null).Single();

            // Contains checks each line on its own, so other lines and their order are left free.
            Assert.Contains("OS Platform: " + Environment.OSVersion.Platform + "\n", file.Text);
            Assert.Contains("CLR Version Major: " + Environment.Version.Major + "\n", file.Text);
            Assert.Contains("Processor Count: " + Environment.ProcessorCount + "\n", file.Text);
        }
    }
}
