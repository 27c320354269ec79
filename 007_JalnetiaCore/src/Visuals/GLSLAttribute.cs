using System;

namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// Binds a vertex attribute of a GLSL program to a location index.
    /// </summary>
    [Serializable]
    public class GLSLAttribute
    {
        private string m_name;
        private int m_index;

        public GLSLAttribute(string name, int index)
        {
            m_name = name;
            m_index = index;
        }

        public string Name
        {
            get { return m_name; }
        }

        public int Index
        {
            get { return m_index; }
        }
    }
}
