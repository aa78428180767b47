/*
 * Turns a product-instance URI into a single connectivity record. The string is parsed as a URI,
 * and one HarvestedFile named connectivity.tmp is yielded. Its text is "USB" for a usb scheme,
 * "NW" for http or https, and the raw scheme for anything else. A string that cannot be parsed
 * yields nothing, and templateFiles is not read.
 */
using System;
using System.Collections.Generic;
using VellaTia.Common;

namespace VellaTia.Harvesters
{
	/// <summary>
	/// ConnectivityHarvester type
	/// </summary>
	public class ConnectivityHarvester : IHarvester
	{
	    private const string NetworkConnectivityType = "NW";
	    private const string UsbConnectivityType = "USB";

	    /// <summary>
	    /// Harvest harvestedFiles: parse from productInstance
	    /// </summary>
	    /// <param name="productInstance"></param>
	    /// <param name="templateFiles"></param>
	    /// <returns></returns>
	    public IEnumerable<HarvestedFile> HarvestFiles(string productInstance,
            IEnumerable<TemplateFile> templateFiles)
        {
		    Uri assetAddress;
            try
            {
                assetAddress = new Uri(productInstance);
            }
            catch (Exception)
            {
                // Any exception from the Uri constructor ends the sequence empty instead of
                // reaching the caller; this covers null, relative or malformed input.
                yield break;
            }
            var harvestedFile = new HarvestedFile();
            // Connectivity subsystem doesn't have Filename or RelativePath.
            harvestedFile.Filename = "connectivity.tmp";
		    
            switch (assetAddress.Scheme)
            {
                case "usb":
                    harvestedFile.Text = UsbConnectivityType;
                    break;
                case "http":
                case "https":
                    harvestedFile.Text = NetworkConnectivityType;
                    break;
                default:
                    harvestedFile.Text = assetAddress.Scheme;
                    break;
            }
            yield return harvestedFile;
        }        
	}
}
