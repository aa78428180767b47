namespace VellaTia.Common
{
    /// <summary>
    /// One match of a template, reported under its name.
    /// </summary>
    public class TemplateMatch
    {
        public string Name { get; set; }
    }
}
