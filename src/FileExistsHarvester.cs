/*
 * Reports, for each match of each template file, whether a file with the template's name exists
 * under the Program Files folder. The answers are written as "matchName: yes" or "matchName: no"
 * lines into one HarvestedFile. The private helpers list files named in Files under a directory,
 * walk a directory tree, and merge name lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using VellaTia.Common;

namespace VellaTia.Harvesters
{
    /// <summary>
    /// File Exists harvester
    /// </summary>
    public class FileExistsHarvester : IHarvester
    {
        public IEnumerable<string> Files { get; set; }

        public IEnumerable<HarvestedFile> HarvestFiles(string productInstance,
            IEnumerable<Common.TemplateFile> templateFiles)
        {
            var findings = new StringBuilder();
            var path = string.Empty;

            foreach (var file in templateFiles)
            {
                var newFile = file.FileName;
                
                foreach (var match in file.Matches.Matches)
                {
                    // The path depends only on the template's FileName, so every match of one
                    // template gets the same answer. For example, FileName "App\app.exe" checks
                    // ProgramFiles\App\app.exe.
                    path = String.Format(@"{0}\{1}", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), newFile);
                                
                    if (File.Exists(path))
                    {
                        findings.AppendFormat("{0}: yes\n", match.Name);
                    }
                    else
                    {
                        findings.AppendFormat("{0}: no\n", match.Name);
                    }
                }
            }
            
            // Exactly one record is yielded even when there are no templates. RelativePath then
            // holds the last path checked, or an empty string.
            yield return new HarvestedFile
            {
                Filename = "File",
                RelativePath = path,
                Text = findings.ToString()
            };
        }

        /// <summary>
        /// Joins sourceDir with each name in Files and keeps only those that exist as files, in the
        /// order of Files.
        /// </summary>
        private List<FileInfo> HarvestFileList(string sourceDir)
        {
            var harvestFiles = new List<FileInfo>();
            var filePath = string.Empty;

            foreach (var file in Files)
            {
                filePath = Path.Combine(sourceDir, file);
                if (File.Exists(filePath))
                {
                    harvestFiles.Add(new FileInfo(filePath));
                }
            }

            return harvestFiles;
        }

        /// <summary>
        /// Recurses depth-first, so files in subdirectories come before the directory's own files.
        /// </summary>
        private List<FileInfo> HarvestAllFiles(DirectoryInfo directory)
        {
            var harvestFiles = new List<FileInfo>();
            
            var subDirs = directory.GetDirectories();
            foreach (var subDir in subDirs)
            {
                harvestFiles.AddRange(HarvestAllFiles(subDir));
            }

            var files = directory.GetFiles();
            foreach (var file in files)
            {
                harvestFiles.Add(file);
            }

            return harvestFiles;
        }

        /// <summary>
        /// Appends to Files only the entries not already present, keeping the existing order. An
        /// empty or null Files is replaced outright.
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
