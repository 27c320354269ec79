/*
 * Material holding an ordered list of sub-material locators addressed by index. Indices are
 * unsigned and are cast to int, so an index past Count, or one large enough to wrap negative,
 * makes the list throw ArgumentOutOfRangeException. Removing an entry shifts every later index
 * down by one.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Jalnetia.Design.SceneBuilder
{
    [Guid("8FFEA072-6ABA-3A50-8F53-BD0E34BE7996")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SceneMultiMaterial : SceneMaterial
    {
        private List<SceneResourceLocator> m_subMaterials = new List<SceneResourceLocator>();

        public SceneResourceLocator GetSubMaterial(uint matID)
        {
            return m_subMaterials[(int)matID];
        }

        public uint GetSubMaterialCount()
        {
            return ((uint)m_subMaterials.Count);
        }

        public void ReplaceSubMaterial(uint index, SceneResourceLocator newSubMaterial)
        {
            m_subMaterials[(int)index] = newSubMaterial;
        }

        public void AddSubMaterial(SceneResourceLocator subMaterial)
        {
            m_subMaterials.Add(subMaterial);
        }

        public void RemoveSubMaterial(uint index)
        {
            m_subMaterials.RemoveAt((int)index);
        }
    }

}
