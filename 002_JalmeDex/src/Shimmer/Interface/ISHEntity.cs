namespace Shimmer.Interface
{
    /// <summary>
    /// Marks the pooled entities of the entity tree (SHEntity and its components).
    /// </summary>
    public interface ISHEntity
    {
    }
}
