/*
 * Builds a TemplateFile from an item name and match names, as Program does from the command line;
 * giving no names yields no matches.
 */
using System.Linq;
using VellaTia.Common;

namespace VellaTia.Harvesters.Tests
{
    static class Templates
    {
        public static TemplateFile Of(string fileName, params string[] matchNames)
        {
            return new TemplateFile
            {
                FileName = fileName,
                Matches = new TemplateMatches { Matches = matchNames.Select(n => new TemplateMatch { Name = n }).ToList() }
            };
        }
    }
}
