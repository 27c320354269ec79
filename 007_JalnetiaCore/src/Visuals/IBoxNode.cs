namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// A box geometry: its center and its size.
    /// </summary>
    public interface IBoxNode : ICenterPosition, ISize
    {
    }
}
