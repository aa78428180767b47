/*
 * Writes keys under the local machine hive through TestKeys and checks the text the registry and
 * driver harvesters build from them. xUnit makes a new instance per test and disposes it
 * afterwards, so each test gets its own product key name and its keys are removed when it ends.
 * Writing to that hive needs administrator rights.
 */
using System;
using System.Linq;
using Xunit;

namespace VellaTia.Harvesters.Tests
{
    public class RegistryTests : IDisposable
    {
        readonly TestKeys _keys = new TestKeys();
        /// <summary>
        /// The "N" format leaves out the dashes, giving 32 hex digits.
        /// </summary>
        readonly string _product = "VellaTiaTest" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            _keys.Dispose();
        }

        [Fact]
        public void RegistryHarvesterReadsStringsAndBinaryDates()
        {
            // Keys go under SOFTWARE, while the template paths leave that part out.
            using (var key = _keys.Create(@"SOFTWARE\" + _product + @"\Tool"))
            {
                key.SetValue("Version", "1.2");
                key.SetValue("Built", new byte[] { 5, 0, 3, 0, 0, 0, 0xE3, 0x07 });
            }

            var files = new RegistryHarvester().HarvestFiles(null, new[]
            {
                Templates.Of(_product + @"\Tool\Version", "VERSION"),
                Templates.Of(_product + @"\Tool\Built", "BUILT")
            }).ToList();

            // Results are read from the last entry, whose Filename is "Registry" and whose text
            // has one "NAME: value" line per template.
            Assert.Equal("VERSION: 1.2\nBUILT: 5032019\n", files.Last().Text);
            Assert.Equal("Registry", files.Last().Filename);
        }

        [Fact]
        public void RegistryHarvesterGivesNoForAValueInNoViewAndGoesOn()
        {
            _keys.Create(@"SOFTWARE\" + _product + @"\Tool").SetValue("Version", "1.2");

            var files = new RegistryHarvester().HarvestFiles(null, new[]
            {
                Templates.Of(_product + @"\Tool\Version", "BEFORE"),
                Templates.Of(_product + @"\Gone\Version", "GONE"),
                Templates.Of(_product + @"\Tool\Version", "AFTER")
            });

            // The missing key gives "no", and the template after it is still read.
            Assert.Equal("BEFORE: 1.2\nGONE: no\nAFTER: 1.2\n", files.Last().Text);
        }

        [Fact]
        public void DriverHarvesterHarvestsTheTemplatesOfTheDeviceDriver()
        {
            var printer = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Print\Printers\" + _product;
            // The device instance id ends with the serial, and the test expects the lower-case URI
            // host below to match it.
            _keys.Create(printer + @"\PnPData").SetValue("DeviceInstanceId", @"USB\VID_03F0&PID_1234\CN12AB34");
            _keys.Create(printer + @"\DsSpooler").SetValue("driverName", _product + " Driver");
            // An installed driver key whose name equals the printer's driverName.
            _keys.Create(@"SYSTEM\CurrentControlSet\Control\Print\Environments\" + _product
                + @"\Drivers\Version-3\" + _product + " Driver");
            _keys.Create(@"SOFTWARE\" + _product + @"\Tool").SetValue("Version", "1.2");
            var templates = new[] { Templates.Of(_product + @"\Tool\Version", "VERSION") };

            var file = new DriverHarvester().HarvestFiles("usb://cn12ab34", templates).Single();

            Assert.Equal("VERSION: 1.2\n", file.Text);
            Assert.Empty(new DriverHarvester().HarvestFiles("usb://OTHER99", templates));

            // The network entry is a second printer key, named with " Network", whose address
            // value the http host is compared with.
            _keys.Create(printer + @" Network\PrinterDriverData").SetValue("HPEWSIPAddress", "10.0.0.15");
            _keys.Create(printer + @" Network\DsSpooler").SetValue("driverName", _product + " Driver");

            Assert.Equal("VERSION: 1.2\n", new DriverHarvester().HarvestFiles("http://10.0.0.15", templates).Single().Text);
            Assert.Empty(new DriverHarvester().HarvestFiles("http://10.0.0.1", templates));
        }
    }
}
