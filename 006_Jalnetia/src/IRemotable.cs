namespace Jalnetia
{
    /// <summary>
    /// IRemotable interface should be implemented by classed that can be accessed via proxy.
    /// </summary>
    public interface IRemotable
    {
        /// <summary>
        /// Gets remote object for this instance.
        /// </summary>
        /// <remarks>
        /// You should use this to simplify access to members.
        /// </remarks>
        RemoteObject RemoteObject { get; }
    }
}
