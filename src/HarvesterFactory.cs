using VellaTia.Common;

namespace VellaTia.Harvesters
{
    /// <inheritdoc />
    public class HarvesterFactory : Factory<IHarvester>
    {
    }
}
