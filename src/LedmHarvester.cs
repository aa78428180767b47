/*
 * Harvests LEDM resources from a device, or from a cached snapshot, named by a URI. The URI scheme
 * selects an ILedmIo source through a dispatcher: usb, http and https start a unified IO channel,
 * and file reads from a directory. Once the source verifies its address, each template's FileName
 * is read through it and yielded as one HarvestedFile. If building that record throws, null is
 * yielded in its place. The source is disposed when enumeration ends or is abandoned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VellaTia.Common;
using HP.SSF.Common;

namespace VellaTia.Harvesters
{
    /// <summary>
    /// LEDM harvester
    /// </summary>
    public class LedmHarvester : IHarvester
    {
        public IProductInstanceDispatcher<ILedmIo> ProductInstanceDispatcher { get; set; }

        public LedmHarvester()
        {
            ProductInstanceDispatcher = new ProductInstanceDispatcher<ILedmIo>();
            // The usb host is upper-cased before it reaches the unified IO source, while the
            // network schemes pass their host unchanged.
            ProductInstanceDispatcher.Register("usb", u => new UnifiedLedmIo(VellaTia.Contracts.UnifiedLedmSource.Ledm, u.Host.ToUpper()));
            ProductInstanceDispatcher.Register("http", u => new UnifiedLedmIo(VellaTia.Contracts.UnifiedLedmSource.WsDiscovery, u.Host));
            ProductInstanceDispatcher.Register("https", u => new UnifiedLedmIo(VellaTia.Contracts.UnifiedLedmSource.WsDiscovery, u.Host));
            ProductInstanceDispatcher.Register("file", u => new FileLedmIo(u.AbsolutePath, u.Host));
        }

        /// <summary>
        /// Uses the given dispatcher as is, with none of the default schemes registered.
        /// </summary>
        public LedmHarvester(IProductInstanceDispatcher<ILedmIo> productInstanceDispatcher)
        {
            ProductInstanceDispatcher = productInstanceDispatcher;
        }

        /// <inheritdoc />
        public IEnumerable<HarvestedFile> HarvestFiles(string productInstance,
            IEnumerable<TemplateFile> templateFiles)
        {
            // cheap null and empty check
            if (string.IsNullOrWhiteSpace(productInstance)) { yield break; }

            Uri assetAddress;
            try
            {
                assetAddress = new Uri(productInstance);
            }
            catch (UriFormatException)
            {
                yield break;
            }

            // if the URI is not what we are expecting
            if (assetAddress.Scheme != "file" && string.IsNullOrWhiteSpace(assetAddress.Host))
            {
                // Non-file URIs need a host, because every default factory builds its source from
                // it.
                yield break;
            }

            // if we are doing a file based LEDM harvest, 
            if (assetAddress.Scheme == "file" && string.IsNullOrWhiteSpace(assetAddress.Host)
                && string.IsNullOrWhiteSpace(assetAddress.AbsolutePath))
            {
                // A file URI needs either a host or a path to name the snapshot directory.
                yield break;
            }

            using (var ioSource = ProductInstanceDispatcher.Resolve(assetAddress))
            {
                // A null source or a failed address check yields nothing, and the using block
                // still disposes a non-null source. The template null check comes after this
                // point, so a null template list still creates and disposes the source.
                if (ioSource == null || !ioSource.VerifyAddress()) { yield break; }
                if (templateFiles == null) { yield break; }

                var filesToHarvest = templateFiles.Select(x => x.FileName);

                foreach (var ledmResourcePath in filesToHarvest)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("[INFO] HarvestFiles: " + ledmResourcePath);

                    HarvestedFile harvestedFile;
                    try
                    {
                        // For device paths, Filename drops the first segment. For example,
                        // "/a/b.xml" gives IndexOf('/', 1) = 2, so the name is "b.xml";
                        // "a/b/c.xml" gives "b/c.xml"; and a path with no slash is kept whole.
                        harvestedFile = new HarvestedFile
                        {
                            RelativePath = assetAddress.Scheme == "file" ? Path.GetDirectoryName(ledmResourcePath) : ledmResourcePath,
                            Filename = assetAddress.Scheme == "file" ? Path.GetFileName(ledmResourcePath) : ledmResourcePath.Substring(ledmResourcePath.IndexOf('/', ledmResourcePath.StartsWith("/") ? 1 : 0) + 1),
                            Text = ioSource.GetLedmData(ledmResourcePath)
                        };
                    }
                    catch (Exception e)
                    {
                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("[INFO] HarvestFiles Exception: " + e);
                        harvestedFile = null;
                    }

                    // Every template produces exactly one entry, position for position, even when
                    // it failed.
                    yield return harvestedFile;
                }
            }
        }
    }
}
