namespace VellaTia.Common
{
    /// <summary>
    /// The text a harvester gathered, with the name and relative path it came from.
    /// </summary>
    public class HarvestedFile
    {
        public string Filename { get; set; }

        public string RelativePath { get; set; }

        public string Text { get; set; }
    }
}
