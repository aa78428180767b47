namespace VellaTia.Contracts
{
    /// <summary>
    /// How the unified IO launcher reaches a device's LEDM data.
    /// </summary>
    public enum UnifiedLedmSource
    {
        Ledm,
        WsDiscovery
    }
}
