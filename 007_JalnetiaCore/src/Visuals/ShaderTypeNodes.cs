/*
 * Defines the concrete shader nodes: vertex, fragment and primitive variants of StaticShaderNode,
 * which loads source from a resource, and of DynamicShaderNode, which holds source as a string.
 * Each constructor only sets the ShaderType value after the base constructors have run.
 */
namespace Jalnetia.Core.Visuals
{
    [Node]
    public class VertexShaderNode : StaticShaderNode
    {
        public VertexShaderNode(): base()
        {
            // ShaderNode's constructor has already created the ShaderType property, so its Value
            // can be set here; the same holds for every constructor in this file.
            ShaderType.Value = Core.Visuals.ShaderType.Vertex;
        }

        public VertexShaderNode(string name)
            : base(name)
        {
            ShaderType.Value = Core.Visuals.ShaderType.Vertex;
        }
    }

    [Node]
    public class FragmentShaderNode: StaticShaderNode
    {
        public FragmentShaderNode(): base()
        {
            ShaderType.Value = Core.Visuals.ShaderType.Fragment;
        }

        public FragmentShaderNode(string name)
            : base(name)
        {
            ShaderType.Value = Core.Visuals.ShaderType.Fragment;
        }
    }

    [Node]
    public class PrimitiveShaderNode : StaticShaderNode
    {
        public PrimitiveShaderNode(): base()
        {
            ShaderType.Value = Core.Visuals.ShaderType.Primitive;
        }

        public PrimitiveShaderNode(string name)
            : base(name)
        {
            ShaderType.Value = Core.Visuals.ShaderType.Primitive;
        }
    }

    /// <summary>
    /// DefaultShaderMaterialNode creates this type and the dynamic fragment type and fills their
    /// Source itself.
    /// </summary>
    [Node]
    public class DynamicVertexShaderNode : DynamicShaderNode
    {
        public DynamicVertexShaderNode()
            : base()
        {
            ShaderType.Value = Core.Visuals.ShaderType.Vertex;
        }
        public DynamicVertexShaderNode(string name)
            : base(name)
        {
            ShaderType.Value = Core.Visuals.ShaderType.Vertex;
        }
    }

    [Node]
    public class DynamicFragmentShaderNode : DynamicShaderNode
    {
        public DynamicFragmentShaderNode()
            : base()
        {
            ShaderType.Value = Core.Visuals.ShaderType.Fragment;
        }
        public DynamicFragmentShaderNode(string name)
            : base(name)
        {
            ShaderType.Value = Core.Visuals.ShaderType.Fragment;
        }
    }
    [Node]
    public class DynamicPrimitiveShaderNode : DynamicShaderNode
    {
        public DynamicPrimitiveShaderNode()
            : base()
        {
            ShaderType.Value = Core.Visuals.ShaderType.Primitive;
        }

        public DynamicPrimitiveShaderNode(string name)
            : base(name)
        {
            ShaderType.Value = Core.Visuals.ShaderType.Primitive;
        }
    }


}
