namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// How fog density grows with distance.
    /// </summary>
    public enum FogMode
    {
        Linear = 0,
        Exp,
        Exp2
    }
}
