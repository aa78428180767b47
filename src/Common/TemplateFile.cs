namespace VellaTia.Common
{
    /// <summary>
    /// An item to harvest, such as a path or resource name, and the matches reported for it.
    /// </summary>
    public class TemplateFile
    {
        public string FileName { get; set; }

        public TemplateMatches Matches { get; set; }
    }
}
