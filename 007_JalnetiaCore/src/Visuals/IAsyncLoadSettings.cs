namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// A node that loads its resource either on the calling thread or in the background.
    /// </summary>
    public interface IAsyncLoadSettings
    {
        bool SynchrounousLoad { get; set; }
    }
}
