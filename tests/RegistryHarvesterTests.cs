using System;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace VellaTia.Harvesters.Tests
{
    public class RegistryHarvesterTests : IDisposable
    {
        readonly string _product = "VellaTiaTest" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\" + _product, false);
        }

        [Fact]
        public void RegistryHarvesterReadsStringsAndBinaryDates()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\" + _product + @"\Tool"))
            {
                key.SetValue("Version", "1.2");
                key.SetValue("Built", new byte[] { 5, 0, 3, 0, 0, 0, 0xE3, 0x07 });
            }

            var files = new RegistryHarvester().HarvestFiles(null, new[]
            {
                Templates.Of(_product + @"\Tool\Version", "VERSION"),
                Templates.Of(_product + @"\Tool\Built", "BUILT")
            }).ToList();

            Assert.Equal("VERSION: 1.2\nBUILT: 5032019\n", files.Last().Text);
            Assert.Equal("Registry", files.Last().Filename);
        }
    }
}
