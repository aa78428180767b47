using System.Collections.Generic;

namespace VellaTia.Common
{
    /// <summary>
    /// Gathers text for a product instance, one result per harvested item.
    /// </summary>
    public interface IHarvester
    {
        /// <summary>
        /// Harvest the items named by the templates from the product instance.
        /// </summary>
        /// <param name="productInstance">The device address, such as "usb://HOST", "http://HOST" or "file:///DIR".</param>
        /// <param name="templateFiles">The items to harvest and the names of their matches.</param>
        /// <returns>The harvested files</returns>
        IEnumerable<HarvestedFile> HarvestFiles(string productInstance, IEnumerable<TemplateFile> templateFiles);
    }
}
