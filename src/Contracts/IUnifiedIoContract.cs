using System.ServiceModel;

namespace VellaTia.Contracts
{
    /// <summary>
    /// The service the unified IO launcher offers over a named pipe.
    /// </summary>
    [ServiceContract]
    public interface IUnifiedIoContract
    {
        /// <summary>
        /// Bind the launcher to a device.
        /// </summary>
        [OperationContract]
        void Initialize(UnifiedLedmSource source, string host);

        /// <summary>
        /// Whether the bound device can be reached.
        /// </summary>
        [OperationContract]
        bool VerifyAddress();

        /// <summary>
        /// The text of a LEDM resource of the bound device.
        /// </summary>
        [OperationContract]
        string GetLedmData(string ledmFilePath);
    }
}
