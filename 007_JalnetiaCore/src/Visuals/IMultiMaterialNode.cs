namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// A material made of sub-materials, one per mesh material slot.
    /// </summary>
    public interface IMultiMaterialNode
    {
        ReferenceListProperty SubMaterials { get; }
    }
}
