/*
 * Reads a harvester class name, a product instance and item arguments from the command line, then
 * creates the harvester through HarvesterFactory. It builds one TemplateFile per item, runs the
 * harvester and prints each HarvestedFile it returns. Exit code 2 means too few arguments, 1 means
 * no harvester of that name, and 0 is used otherwise.
 */
using System;
using System.Linq;
using VellaTia.Common;

namespace VellaTia.Harvesters.Example
{
    /// <summary>
    /// Harvest.exe HARVESTER-CLASS PRODUCT-INSTANCE [ITEM[=MATCH,MATCH...]]...
    /// Creates the harvester by its class name and prints each file it harvests.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Harvest.exe HARVESTER-CLASS PRODUCT-INSTANCE [ITEM[=MATCH,MATCH...]]...");
                return 2;
            }

            // For CustomHarvester the same items also go to its constructor as its list of paths,
            // and they still become templates below.
            var items = args.Skip(2).ToList();
            // CustomHarvester takes its log file paths in its constructor.
            var harvester = args[0] == "CustomHarvester"
                ? new HarvesterFactory().Create(args[0], items)
                : new HarvesterFactory().Create(args[0]);
            if (harvester == null)
            {
                Console.WriteLine("No harvester named '{0}'", args[0]);
                return 1;
            }

            // Splits each item at the first '=' only: "a.xml=X,Y" gives FileName "a.xml" with
            // matches X and Y, while "a.xml" alone gives no matches.
            var templates = items.Select(item => item.Split(new[] { '=' }, 2)).Select(parts => new TemplateFile
            {
                FileName = parts[0],
                Matches = new TemplateMatches
                {
                    Matches = (parts.Length > 1 ? parts[1].Split(',') : new string[0]).Select(name => new TemplateMatch { Name = name }).ToList()
                }
            }).ToList();

            var files = harvester.HarvestFiles(args[1], templates);
            if (files == null)
            {
                Console.WriteLine("(null result)");
                return 0;
            }
            // A null result or a null entry is printed rather than thrown, and the program still
            // exits with 0.
            foreach (var file in files)
            {
                if (file == null)
                {
                    Console.WriteLine("(null entry)");
                    continue;
                }
                Console.WriteLine("Filename: {0}", file.Filename);
                Console.WriteLine("RelativePath: {0}", file.RelativePath);
                Console.WriteLine("Text: {0}", file.Text ?? "(null)");
            }
            return 0;
        }
    }
}
