namespace Jalnetia.Timing
{
    /// <summary>
    /// Marks one change. A holder makes a new instance on every change, so whoever kept the
    /// earlier instance sees by reference that something changed since.
    /// </summary>
    [System.Serializable]
    public sealed class Timestamp
    {
    }
}
