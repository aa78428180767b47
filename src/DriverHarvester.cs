/*
 * Finds the registry key of the Windows print driver that serves a device named by a URI, then
 * hands that key on to RegistryHarvester. The URI scheme picks which value under each installed
 * printer's key is compared with the URI host. The first printer that matches supplies its driver
 * name from DsSpooler. That name is looked up under each print environment, in its Version-3 and
 * then its Version-4 driver keys. The found key's path, minus its hive prefix, goes to
 * RegistryHarvester.HarvestFiles as the product instance, and the results are yielded in turn. A
 * failed lookup at any step ends the sequence with nothing yielded.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using VellaTia.Common;

namespace VellaTia.Harvesters
{
    /// <inheritdoc />
    /// <summary>
    /// Driver harvester
    /// </summary>
    public class DriverHarvester : IHarvester
    {
        /// <summary>
        /// Fixed source identifier "driver".
        /// </summary>
        public string SourceName { get { return "driver"; } }

        public IEnumerable<HarvestedFile> HarvestFiles(string productInstance,
            IEnumerable<TemplateFile> templateFiles)
        {
            Uri baseUri;
            try
            {
                baseUri = new Uri(productInstance);
            }
            catch (UriFormatException)
            {
                // Only a malformed URI string is absorbed here; other exceptions from the Uri
                // constructor reach whoever enumerates the sequence.
                yield break;
            }

            // Try to locate the asset from driver
            var printerKey = Registry
                .LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Print\Printers");

            // No printers, we can't do anything
            if (printerKey == null) { yield break; }

            // targetNamedPrinter keeps the matching printer's key once the search loop exits.
            RegistryKey printerSubKey = null;
            RegistryKey targetNamedPrinter = null;

            var subKeyName = string.Empty;
            var valueToLookFor = string.Empty;

            foreach (var printerName in printerKey.GetSubKeyNames())
            {
                printerSubKey = printerKey.OpenSubKey(printerName);
                subKeyName = string.Empty;
                valueToLookFor = string.Empty;

                // Case-insensitive choice of the data that identifies the device: PnP data for
                // usb, and the stored IP address for http and https.
                switch (baseUri.Scheme.ToUpperInvariant())
                {
                    case "USB":
                        subKeyName = "PnPData";
                        valueToLookFor = "DeviceInstanceId";
                        break;
                    case "HTTP":
                    case "HTTPS":
                        subKeyName = "PrinterDriverData";
                        valueToLookFor = "HPEWSIPAddress";
                        break;
                    default:
                        break;
                }

                // A printer that lacks the subkey or the value throws inside this try; the empty
                // catch skips that printer and the search goes on.
                try
                {
                    // The device instance id holds the host among other parts, while the stored
                    // IP address must be the host itself.
                    var storedValue = printerSubKey.OpenSubKey(subKeyName).GetValue(valueToLookFor).ToString().ToUpperInvariant();
                    if (subKeyName == "PnPData" ? storedValue.Contains(baseUri.Host.ToUpperInvariant())
                        : storedValue == baseUri.Host.ToUpperInvariant())
                    {
                        targetNamedPrinter = printerSubKey;
                        // The first matching printer wins, and later printers are not examined.
                        break;
                    }
                }
                catch (Exception)
                {
                }
            }

            if (targetNamedPrinter == null) { yield break; }

            var targetDriverName = string.Empty;

            try
            {
                // A missing DsSpooler key or driverName value ends the harvest.
                targetDriverName = targetNamedPrinter.OpenSubKey("DsSpooler").GetValue("driverName").ToString();
            }
            catch (Exception)
            {
                yield break;
            }

            var environmentKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Environments");

            if (environmentKey == null) { yield break; }

            RegistryKey selectedDriverKey = null;

            // Environments are tried in registry enumeration order, and the first one holding the
            // driver under Version-3, or else under Version-4, is taken.
            foreach (var environmentString in environmentKey.GetSubKeyNames())
            {
                try
                {
                    selectedDriverKey = environmentKey.OpenSubKey(
                        string.Format(@"{0}\Drivers\Version-3\{1}",
                            environmentString,
                            targetDriverName));
                    if (selectedDriverKey == null)
                    {
                        selectedDriverKey = environmentKey.OpenSubKey(
                            string.Format(@"{0}\Drivers\Version-4\{1}",
                                environmentString,
                                targetDriverName));
                    }
                    if (selectedDriverKey != null) break;
                }
                catch
                {
                    // If the Version-3 lookup throws, Version-4 is tried on its own; a second
                    // failure leaves the key null and moves on to the next environment.
                    try
                    {
                        selectedDriverKey = environmentKey.OpenSubKey(
                            string.Format(@"{0}\Drivers\Version-4\{1}",
                                environmentString,
                                targetDriverName));
                        if (selectedDriverKey != null) break;
                        continue;
                    }
                    catch
                    {
                        // selectedDriverKey will remain null;
                        continue;
                    }
                }
            }

            if (selectedDriverKey == null) { yield break; }

            // selectedDriverKey.Name begins with the hive, e.g.
            // HKEY_LOCAL_MACHINE\SYSTEM\...\Version-3\DriverX. Cutting at the first backslash
            // leaves SYSTEM\...\DriverX as the product instance.
            var newRegistryHarvester = new RegistryHarvester();

            // Extract the key name from the key name that comes from OpenSubKey
            var keyName = selectedDriverKey.Name.Substring(selectedDriverKey.Name.IndexOf(@"\", StringComparison.InvariantCulture) + 1);

            var harvestedFilesFromRegistry = newRegistryHarvester
                .HarvestFiles(keyName, templateFiles);

            // Each registry record is passed through unchanged.
            foreach (var harvestedFile in harvestedFilesFromRegistry)
            {
                yield return harvestedFile;
            }
        }
    }
}
