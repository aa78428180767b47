/*
 * Builds one HarvestedFile named Environment from the running process's environment, with one
 * "label: value" line per item. It reports the operating system version string, service pack,
 * platform and version parts, the runtime's version parts, and the processor count. Neither
 * argument is read, so the output is the same for any product instance.
 */
using System;
using System.Collections.Generic;
using VellaTia.Common;

namespace VellaTia.Harvesters
{
    /// <summary>
    /// NetAPI harvester
    /// NetAPI will gather operating system or environment data into key-value pairs
    /// </summary>
    public class NetApiHarvester : IHarvester
    {
        /// <summary>
        /// Fixed source identifier "netapi".
        /// </summary>
        public string SourceName { get { return "netapi"; } }

        /// <summary>
        /// Harvest file from list
        /// </summary>
        /// <returns>IEnumerable of harvestedFiles harvested</returns>
        public IEnumerable<HarvestedFile> HarvestFiles(string productInstance,
            IEnumerable<TemplateFile> templateFiles)
        {
            var baseOs = Environment.OSVersion;
            var clrVersion = Environment.Version;
            
            // Fifteen lines, each ending in \n. System.Version reports an undefined Build or
            // Revision as -1, and the split MajorRevision and MinorRevision as -1 too, so those
            // lines can read -1.
            var text = string.Format("OS Version String: {0}\n" +
                "OS Service Pack: {1}\n" +
                "OS Platform: {2}\n" +
                "OS Version Build: {3}\n" + 
                "OS Version Major: {4}\n" +
                "OS Version Major Revision: {5}\n" + 
                "OS Version Minor: {6}\n" +
                "OS Version Minor Revision: {7}\n" +
                "OS Version Revision: {8}\n" +
                "CLR Version Build: {9}\n" + 
                "CLR Version Major: {10}\n" +
                "CLR Version Major Revision: {11}\n" + 
                "CLR Version Minor: {12}\n" +
                "CLR Version Minor Revision: {13}\n" +
                "Processor Count: {14}\n",
                baseOs.VersionString,
                baseOs.ServicePack,
                baseOs.Platform,
                baseOs.Version.Build,
                baseOs.Version.Major,
                baseOs.Version.MajorRevision,
                baseOs.Version.Minor,
                baseOs.Version.MinorRevision,
                baseOs.Version.Revision,
                clrVersion.Build,
                clrVersion.Major,
                clrVersion.MajorRevision,
                clrVersion.Minor,
                clrVersion.MinorRevision,
                Environment.ProcessorCount);
                
            // RelativePath is left null, because the record has no source path.
            yield return new HarvestedFile
            {
                Filename = "Environment",
                RelativePath = null,
                Text = text
            };  
        }
    }
}
