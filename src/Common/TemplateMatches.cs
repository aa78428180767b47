using System.Collections.Generic;

namespace VellaTia.Common
{
    /// <summary>
    /// The matches of a template; each one names a line of the harvested text.
    /// </summary>
    public class TemplateMatches
    {
        public IEnumerable<TemplateMatch> Matches { get; set; }
    }
}
