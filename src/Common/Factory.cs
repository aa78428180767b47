namespace VellaTia.Common
{
    /// <summary>
    /// Base of the factories that create a T.
    /// </summary>
    public class Factory<T>
    {
    }
}
