using System.Reflection;

namespace Jalnetia.Core.Visuals
{
	/// <summary>
	/// Base class for Vertex, Fragment and Primitive Shaders. DynamicShaderNodes define their shaders through the use of the source property.
	/// </summary>
	public abstract class DynamicShaderNode : ShaderNode
	{
		/// <summary>
		/// The source is held as text rather than as a resource reference, so setting it takes
		/// effect at once, with no run-state check.
		/// </summary>
		protected DynamicShaderNode() : base() { }
		protected DynamicShaderNode(string name) : base(name) { }

		/// <summary>
		/// The shader source code as a GLSL string
		/// </summary>
		[Property]
		[System.ComponentModel.DefaultValue("")]
		public string Source
		{
			get
			{
				return (string) GetPropertyValue(MethodInfo.GetCurrentMethod());
			}
			set
			{
				SetPropertyValue(MethodInfo.GetCurrentMethod(), value);
				IncrementVisualAge();
                // Parent materials are told on every assignment, even when the text is the same.
                NotifyParents();
			}
		}

        protected override void OnPropertyChanged(NodePropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }
	}
}
