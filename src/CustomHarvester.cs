using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HP.SSF.Common;
using VellaTia.Common;

namespace VellaTia.Harvesters
{
    /// <summary>
    /// CustomHarvest subsystem for HarvestCard operation
    /// Harvest strings from files with path provided by log file paths chosen by user
    /// </summary>
    public class CustomHarvester : IHarvester
    {
        /// <summary>
        /// Constructor of CustomHarvester
        /// </summary>
        /// <param name="logFilepaths">Log file paths chosen by user</param>
        public CustomHarvester(IEnumerable<string> logFilepaths)
        {
            Files = logFilepaths;
        }

        public string ProductInstance { get; set; }

        public IEnumerable<string> Files { get; set; }

        /// <summary>
        /// Harvest files from file list
        /// </summary>
        /// <returns>IEnumerable of the harvested files</returns>
        public IEnumerable<HarvestedFile> HarvestFiles(string productInstance,
            IEnumerable<TemplateFile> templateFiles)
        {
            if (templateFiles != null && templateFiles.Any())
            {
                // With a non-empty template list the user's paths are merged with themselves,
                // which leaves the list unchanged; the template contents are not added.
                CombineFiles(Files);
            } 
            foreach (var filename in Files)
            {
                // A null entry or an access error ends the whole enumeration with break, so later
                // paths in the list are never read; a missing file is skipped.
                if (filename == null) break;
                // Each path must be an absolute path or URI; a relative path makes the Uri
                // constructor throw out of the iterator.
                var uri = new Uri(filename);
                string contents;

                var fileInfo = new FileInfo(uri.LocalPath);
                if (!fileInfo.Exists)
                {
                    continue;
                }

                try
                {
                    contents = File.ReadAllText(uri.LocalPath);
                }
                catch (UnauthorizedAccessException ex)
                {
                    DebugLog.LogDebugMessage(string.Format("Unable to access file '{0}': {1}", uri.LocalPath, ex));
                    break;
                }

                yield return new HarvestedFile
                {
                    Filename = fileInfo.Name,
                    Text = contents
                };
            }
        }


        /// <summary>
        /// Appends entries not already present, keeping the existing order; when Files is null or
        /// empty the new list replaces it outright.
        /// </summary>
        private void CombineFiles(IEnumerable<string> filesToAdd)
        {
            if (Files == null || !Files.Any()) { Files = filesToAdd; return; }

            var temp = Files.ToList();

            foreach (var file in filesToAdd)
            {
                if (!temp.Contains(file)) { temp.Add(file); }
            }

            Files = temp.ToArray();
        }
    }
}
