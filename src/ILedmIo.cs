using System;

namespace VellaTia.Harvesters
{
    /// <summary>
    /// Reads a device's LEDM resources, live or from a cached snapshot.
    /// </summary>
    public interface ILedmIo : IDisposable
    {
        /// <summary>
        /// Whether the device or snapshot can be reached.
        /// </summary>
        bool VerifyAddress();

        /// <summary>
        /// The text of a LEDM resource such as "/DevMgmt/ProductConfigDyn.xml".
        /// </summary>
        string GetLedmData(string ledmFilePath);
    }
}
