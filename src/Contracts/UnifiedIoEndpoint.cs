namespace VellaTia.Contracts
{
    /// <summary>
    /// Addresses of the unified IO launcher's service.
    /// </summary>
    public static class UnifiedIoEndpoint
    {
        /// <summary>
        /// The named pipe address on this machine of the launcher started with the guid.
        /// </summary>
        public static string GetServiceEndpoint(string guid)
        {
            return "net.pipe://localhost/" + guid;
        }
    }
}
