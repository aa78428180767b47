using System;
using System.IO;

namespace VellaTia.Harvesters
{
    /// <summary>
    /// Provides LEDM harvesting capability off of data that's cached on the file system.
    /// </summary>
    public class FileLedmIo : ILedmIo
    {
        /// <summary>
        /// The root directory where cached LEDM files can be found.
        /// </summary>
        string LedmFileDir { get; set; }

        /// <summary>
        /// Constructs a new harvester that relies upon a cached snapshot of the LEDM data that was taken at a different time.
        /// </summary>
        /// <param name="ledmDir">The root directory where the cached snapshot has been taken; a path relative to this director is used to harvest LEDM elements.</param>
        /// <param name="uncShare">Optional. Indicate to prepend the root directory with an UNC share path.</param>
        public FileLedmIo(string ledmDir, string uncShare = null)
        {
            // Without a share, a leading "/" is stripped so a URI path such as "/C:/cache" becomes
            // a usable local path; with a share the directory is appended directly after
            // "\\share", so it should start with a separator.
            if (string.IsNullOrEmpty(uncShare))
                LedmFileDir = ledmDir.StartsWith("/") ? ledmDir.Substring(1) : ledmDir;
            else
                LedmFileDir = "\\\\" + uncShare + ledmDir;
        }

        /// <inheritdoc />
        public bool VerifyAddress()
        {
            return Directory.Exists(LedmFileDir);
        }

        /// <inheritdoc />
        public string GetLedmData(string ledmFilePath)
        {
            // Leading separators are trimmed because Path.Combine would otherwise treat the
            // resource path as rooted and drop LedmFileDir.
            var ledmHarvestPath = Path.Combine(LedmFileDir, ledmFilePath.TrimStart('/', '\\'));
            // Missing or unreadable files return null and do not throw, and the harvester passes
            // that null through as the text.
            if (!File.Exists(ledmHarvestPath)) return null;

            string content;
            try
            {
                content = File.ReadAllText(ledmHarvestPath);
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
            return content;
        }

        /// <inheritdoc />
        public void Dispose()
        {
        }
    }
}
