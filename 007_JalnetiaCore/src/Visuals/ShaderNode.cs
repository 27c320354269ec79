namespace Jalnetia.Core.Visuals
{
	/// <summary>
	/// Base class for all types of shaders. Shaders affect graphical assets by manipulating the buffers of data sent to the graphics hardware.
	/// </summary>
	public abstract class ShaderNode : VisualNode
	{
        /// <summary>
        /// Set by each concrete subclass constructor and used by materials to choose the program
        /// slot.
        /// </summary>
        SimpleProperty<ShaderType> m_shaderType;
		
		protected ShaderNode()
			: base()
		{
			SetupProperties();
		}
		protected ShaderNode(string name)
			: base(name) 
		{
			SetupProperties();
		}
        private void SetupProperties()
        {
            m_shaderType = new SimpleProperty<ShaderType>(this, "ShaderType");
        }

		/// <summary>
		/// The ShaderType property will be used by materials to determain a shaders program slot
		/// </summary>
		[Property]
		public SimpleProperty<ShaderType> ShaderType
		{
			get
			{
                return m_shaderType;
			}
        }
        /// <summary>
        /// Tells every GLSL material that has this shader as a scene parent that the shader
        /// changed. Other parent types are skipped.
        /// </summary>
        protected void NotifyParents()
        {
            foreach (Node node in SceneParents)
            {
                GLSLMaterialNode parent = node as GLSLMaterialNode;
                if (parent != null)
                {
                    parent.ShaderChanged(this);
                }
            }

        }
	}
}
