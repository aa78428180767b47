/*
 * Reads registry values named by template files and reports them as "matchName: value" lines. Each
 * template's FileName is split at its last backslash into a key path under SOFTWARE and a value
 * name. The lookup tries the Wow6432Node copy first, then the plain path under the root key, and
 * finally a native RegOpenKeyEx call with the 64-bit view flag. Binary values are decoded as dates
 * by ConvertByteKeytoDateString, and other values are read as strings. The two-argument
 * HarvestFiles runs the iterator over BaseKey eagerly and turns any exception into a null result.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using VellaTia.Common;
using HP.SSF.Common;

namespace VellaTia.Harvesters
{
	/// <inheritdoc />
	/// <summary>
	/// Registry harvester type.
	/// </summary>
    public class RegistryHarvester : IHarvester
    {
        /// <summary>
        /// Predefined handle of the local machine hive, passed to RegOpenKeyEx by the native
        /// fallback.
        /// </summary>
        static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002);

        /// <summary>
        /// Access-rights masks of the Win32 registry API. Only QueryValue and WOW64_64Key are
        /// combined below, and Read and Execute carry the same value.
        /// </summary>
        public enum RegSAM
        {
            QueryValue = 0x00000001,
            SetValue = 0x00000002,
            CreateSubKey = 0x00000004,
            EnumerateSubKeys = 0x00000008,
            Notify = 0x00000010,
            CreateLink = 0x00000020,
            WOW64_32Key = 0x00000200,
            WOW64_64Key = 0x00000100,
            WOW64_Res = 0x00000300,
            Read = 0x00020019,
            Write = 0x00020006,
            Execute = 0x00020019,
            AllAccess = 0x000F003F
        }

        /// <summary>
        /// The key handle is marshaled as an int. After a successful call, phkResult holds a handle
        /// that must be released with RegCloseKey, which each finally block below does.
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint = "RegOpenKeyEx")]
        static extern uint RegOpenKeyEx(UIntPtr hKey, string lpSubKey, uint ulOptions, int samDesired, out int phkResult);
        [DllImport("Advapi32.dll", EntryPoint = "RegCloseKey")]
        static extern uint RegCloseKey(int hKey);

        /// <summary>
        /// No CharSet is given, so strings marshal as ANSI. lpcbData carries the buffer size in
        /// bytes going in and the data size coming out.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx")]
        public static extern int RegQueryValueExString(
            int hKey,
            string lpValueName,
            int lpReserved,
            ref RegistryValueKind lpType,
            StringBuilder lpData,
            ref uint lpcbData
        );

        /// <summary>
        /// Unicode variant that fills a raw byte buffer, used only for binary values.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Unicode)]
        private static extern int RegQueryValueExByteArray(
            int hKey,
            string lpValueName,
            int lpReserved,
            ref RegistryValueKind lpType,
            [Out] byte[] lpData,
            ref uint lpcbData
        );

        /// <summary>
        /// Defaults the root to HKEY_LOCAL_MACHINE, the only hive name the native fallback can map
        /// to a handle.
        /// </summary>
        public RegistryHarvester(): this(Registry.LocalMachine)
        {
        }

        public RegistryHarvester(RegistryKey baseKey)
        {
            BaseKey = baseKey;
        }

        /// <summary>
        /// Fixed source identifier "registry".
        /// </summary>
        public string SourceName { get { return "registry"; } }

        public RegistryKey BaseKey { get; set; }

        /// <summary>
        /// Harvest registry keys
        /// </summary>
        /// <param name="productInstance">A registry key</param>
        /// <param name="templateFiles">The set of resource items to harvest from the registry target.</param>
        /// <returns>HarvestedFile instance for results</returns>
        public IEnumerable<HarvestedFile> HarvestFiles(string productInstance,
            IEnumerable<TemplateFile> templateFiles)
        {
            // Copying into a List runs the whole iterator here, so registry errors surface inside
            // this try. Any exception turns the result into null rather than an empty sequence.
            try
            {
                // Else to this harvester, the HarvestedFile template is irrelevant, the file name is the registry key
                return new List<HarvestedFile>(HarvestFiles(productInstance, templateFiles, BaseKey));
            }
            catch 
            {
                return null;
            }
        }
        public IEnumerable<HarvestedFile> HarvestFiles(string productInstance,
            IEnumerable<TemplateFile> templateFiles, RegistryKey root)
        {
            var output = new StringBuilder();
            // Each template yields its own record after all its matches are processed.
            foreach (var file in templateFiles)
            {
                // A failure on any match is logged and ends the whole sequence, so later templates
                // produce nothing.
                try
                {
                    foreach (var match in file.Matches.Matches)
                    {
                        // Extract the key name and the regkey name (had to convert back and forth a little due to regkey names w/ spaces)
                        var fileName = file.FileName;
                        // For example, FileName "Vendor\App\Version" gives subkey
                        // SOFTWARE\Vendor\App, WOW path SOFTWARE\Wow6432Node\Vendor\App and value
                        // name Version. A FileName without a backslash makes lastslash -1, and
                        // Substring then throws, which the catch below handles.
                        int lastslash = fileName.LastIndexOf('\\');
                        string wow64_subkeyName = string.Format(@"SOFTWARE\Wow6432Node\{0}", fileName.Substring(0, lastslash));
                        string subkeyName = string.Format(@"SOFTWARE\{0}", fileName.Substring(0, lastslash));
                        string regkeyName = fileName.Substring(lastslash + 1, fileName.Length - lastslash - 1);

                        // Then look for a match using 32-bit (WOW6432Node) version of the registry
                        RegistryKey rootKey = root.OpenSubKey(wow64_subkeyName);
                        // Once the Wow6432Node key opens, its result is used even when the value
                        // is missing. A null value prints as an empty string after the colon, and
                        // the other paths are not tried.
                        if (rootKey != null)
                        {
                            // Uninstall entries are always DWORD, but version info might be a string or a byte array
                            if ((rootKey.GetValue(regkeyName) != null) && (rootKey.GetValue(regkeyName).GetType().FullName.Equals("System.Byte[]")))
                            {
                                string date_string = ConvertByteKeytoDateString(rootKey.GetValue(regkeyName));
                                output.AppendFormat("{0}: {1}\n", match.Name, date_string);
                            }
                            else
                            {
                                string key_value = rootKey.GetValue(regkeyName) as string;
                                output.AppendFormat("{0}: {1}\n", match.Name, key_value);
                            }
                        }

                        // If nothing, look using the standard HKLM path
                        else
                        {
                            // Reached only when the Wow6432Node key is absent.
                            rootKey = root.OpenSubKey(subkeyName);
                            if (rootKey != null)
                            {
                                // Uninstall entries are always DWORD, but version info might be a string or a byte array
                                if ((rootKey.GetValue(regkeyName) != null) && (rootKey.GetValue(regkeyName).GetType().FullName.Equals("System.Byte[]")))
                                {
                                    string date_string = ConvertByteKeytoDateString(rootKey.GetValue(regkeyName));
                                    output.AppendFormat("{0}: {1}\n", match.Name, date_string);
                                }
                                else
                                {
                                    string key_value = rootKey.GetValue(regkeyName) as string;
                                    output.AppendFormat("{0}: {1}\n", match.Name, key_value);
                                }
                            }
                            // if nothing, go looking for the value using the direct access mechanisms that bypass the WOW nosh for a 64-bit key.
                            // This code runs on 32-bit platforms, but just does nothing since we are trying go get a 64-bit key on a 32-bit platform.
                            else
                            {
                                // Reached only when neither managed path opens under root. A null
                                // from the native lookup, such as when the key cannot be opened,
                                // prints "no".
                                string key_value = GetValueFrom64RegistryKey(root.Name, subkeyName, regkeyName);
                                if (key_value != null)
                                    output.AppendFormat("{0}: {1}\n", match.Name, key_value);
                                else
                                    output.AppendFormat("{0}: no\n", match.Name);
                            }
                        }
                        // Closes whichever managed key was opened for this match.
                        if (rootKey != null) rootKey.Close();
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.LogDebugMessage(string.Format("The registry harvester failed: {0}", ex));
                    yield break;
                }
                // RelativePath is the root key's name, e.g. HKEY_LOCAL_MACHINE.
                if (root != null)
                {
                    yield return new HarvestedFile
                    {
                        Filename = "Registry",
                        RelativePath = root.ToString(),
                        Text = output.ToString()
                    };
                }
            }
        }
       
        /// <summary>
        /// Maps the root name to a hive handle, then asks the 64-bit view for the value's kind
        /// before reading it. A Binary value is decoded as a date, and any other kind is read as
        /// text. If the key cannot be opened, the result is null.
        /// </summary>
        private string GetValueFrom64RegistryKey(string rootRegistry, string regKeyName, string regValueName)
        {
            UIntPtr hive = GetRegHiveFromString(rootRegistry);
            string key_type = GetRegKey64Type(hive, regKeyName, RegSAM.WOW64_64Key, regValueName);
            if (key_type != null)
            {
                if (key_type.Equals("Binary"))
                    return ConvertByteKeytoDateString(GetRegKey64AsByteArray(hive, regKeyName, RegSAM.WOW64_64Key, regValueName));
                else
                    return GetRegKey64AsString(hive, regKeyName, RegSAM.WOW64_64Key, regValueName);
            }
            else
                return null;
        }

        /// <summary>
        /// Takes little-endian ushorts from bytes 0-1 (day), 2-3 (month) and 6-7 (year); bytes 4-5
        /// are skipped. A null or non-byte[] value, or an array shorter than 8 bytes, throws inside
        /// the try and yields null.
        /// </summary>
        private string ConvertByteKeytoDateString(object keyValue)
        {
            try
            {
                byte[] manufacturedByteArray = (byte[])keyValue;
                byte[] manufacturedDayArray = new byte[2];
                byte[] manufacturedMonthArray = new byte[2];
                byte[] manufacturedYearArray = new byte[2];

                //bizarre, but whatever. This is how Unified Install gets the date to display, so we'll do it too
                Array.Copy(manufacturedByteArray, 0, manufacturedDayArray, 0, 2);
                Array.Copy(manufacturedByteArray, 2, manufacturedMonthArray, 0, 2);
                Array.Copy(manufacturedByteArray, 6, manufacturedYearArray, 0, 2);

                ushort year = BitConverter.ToUInt16(manufacturedYearArray, 0);
                ushort month = BitConverter.ToUInt16(manufacturedMonthArray, 0);
                ushort day = BitConverter.ToUInt16(manufacturedDayArray, 0);

                // The day is unpadded and the month padded to two digits. For example, bytes 0F 00
                // 03 00 xx xx E8 07 give day 15, month 3 and year 2024, which form "15032024"; day
                // 5 would give "5032024".
                return day.ToString() + month.ToString("D2") + year.ToString("D2");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Only the local machine hive name is recognized; any other name maps to UIntPtr.Zero.
        /// </summary>
        static UIntPtr GetRegHiveFromString(string inString)
        {
            switch (inString)
            {
                case "HKEY_LOCAL_MACHINE":
                    {
                        return HKEY_LOCAL_MACHINE;
                    }
                default:
                    return UIntPtr.Zero;
            }
        }

        /// <summary>
        /// Opens the key with query rights in the requested view and reads the value into a
        /// 1024-byte buffer only to learn its kind. The handle is closed in finally, and a failed
        /// open returns null.
        /// </summary>
        static string GetRegKey64Type(UIntPtr inHive, string inKeyName, RegSAM in32or64key, string inPropertyName)
        {
            int registryKeyNameHandle = 0;
            try
            {
                uint queryReturn = RegOpenKeyEx(inHive, inKeyName, 0, (int)RegSAM.QueryValue | (int)in32or64key, out registryKeyNameHandle);
                if (queryReturn != 0)
                    return null;
                RegistryValueKind resultKind = new RegistryValueKind();
                uint capacity = 0x400;
                StringBuilder returnedPropertyValue = new StringBuilder(0x400);
                RegQueryValueExString(registryKeyNameHandle, inPropertyName, 0, ref resultKind, returnedPropertyValue, ref capacity);
                // The RegistryValueKind enum name is returned, e.g. "Binary" for REG_BINARY, which
                // GetValueFrom64RegistryKey compares against.
                return resultKind.ToString();
            }
            finally
            {
                // A zero handle means the open never succeeded, so there is nothing to close.
                if (registryKeyNameHandle != 0)
                {
                    RegCloseKey(registryKeyNameHandle);
                }
            }
        }

        /// <summary>
        /// Uses the same open, query and close pattern, but returns the text the query wrote into
        /// the buffer.
        /// </summary>
        static string GetRegKey64AsString(UIntPtr inHive, string inKeyName, RegSAM in32or64key, string inPropertyName)
        {
            int registryKeyNameHandle = 0;
            try
            {
                uint queryReturn = RegOpenKeyEx(inHive, inKeyName, 0, (int)RegSAM.QueryValue | (int)in32or64key, out registryKeyNameHandle);
                if (queryReturn != 0)
                    return null;
                RegistryValueKind resultKind = new RegistryValueKind();
                uint capacity = 0x400;
                StringBuilder returnedPropertyValue = new StringBuilder(0x400);
                RegQueryValueExString(registryKeyNameHandle, inPropertyName, 0, ref resultKind, returnedPropertyValue, ref capacity);
                return returnedPropertyValue.ToString();
            }
            finally
            {
                if (registryKeyNameHandle != 0)
                {
                    RegCloseKey(registryKeyNameHandle);
                }
            }
        }
        /// <summary>
        /// The first query fills a 2048-byte buffer, and RegQueryValueEx sets capacity to the
        /// value's stored byte size. The second query rereads into an array of exactly that size,
        /// so the returned length matches the stored data.
        /// </summary>
        static byte[] GetRegKey64AsByteArray(UIntPtr inHive, string inKeyName, RegSAM in32or64key, string inPropertyName)
        {
            int registryKeyNameHandle = 0;
            try
            {
                uint queryReturn = RegOpenKeyEx(inHive, inKeyName, 0, (int)RegSAM.QueryValue | (int)in32or64key, out registryKeyNameHandle);
                if (queryReturn != 0)
                    return null;
                RegistryValueKind resultKind = new RegistryValueKind();
                uint capacity = 0x800;
                byte[] returnedPropertyValue = new byte[capacity];
                RegQueryValueExByteArray(registryKeyNameHandle, inPropertyName, 0, ref resultKind, returnedPropertyValue, ref capacity);
                returnedPropertyValue = new byte[capacity];
                RegQueryValueExByteArray(registryKeyNameHandle, inPropertyName, 0, ref resultKind, returnedPropertyValue, ref capacity);
                return returnedPropertyValue;
            }
            finally
            {
                if (registryKeyNameHandle != 0)
                {
                    RegCloseKey(registryKeyNameHandle);
                }
            }
        }
    }
}
