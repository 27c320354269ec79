/*
 * Implements a GLSL material node that references vertex, fragment and primitive shaders, keeps
 * named lists of uniforms and attributes, and exposes render-state settings; two resources load
 * default shader source embedded in the assembly. Both constructors call SetupProperties, so the
 * reference and list properties exist before anything reads them or OnPropertyChanged compares
 * against them. Changes to shaders, uniforms and attributes pass through the OnPropertyChanged
 * override, which bumps the visual age; shader changes also set WantLog so a new log is expected.
 * SetLog stores that log and clears the flag. While running, the node subscribes to the simulation
 * tick and unsubscribes on stop or pause.
 */
namespace Jalnetia.Core.Visuals
{
    #region usings

    using System;
    using System.ComponentModel;
    using System.Reflection;
    using SMath = System.Math;

    using Jalnetia.Math;
    using Jalnetia.Graphics;
    using Jalnetia.RunStateSystem;
    using log4net;
    using Jalnetia.Core.Rendering;

    #endregion usings

    /// <summary>
    /// Abstract base for shader-driven materials; it adds only constructors on top of
    /// MaterialBaseNode.
    /// </summary>
    public abstract class ShaderMaterialNode : MaterialBaseNode
    {
        protected ShaderMaterialNode()
        {
        }
        protected ShaderMaterialNode(string name)
            : base(name)
        {
        }
    }

    [NodeAttribute(DefaultReferenceTypes = "visual,scene")]
    public class GLSLMaterialNode : ShaderMaterialNode, IGLSLMaterialNode, IMaterialModes
    {
        public GLSLMaterialNode()
        {
            SetupProperties();
        }

        public GLSLMaterialNode(string name)
            : base(name)
        {
            SetupProperties();
        }

        /// <summary>
        /// Creates the owned property objects, passing this node as owner and names that match the
        /// public properties. OnPropertyChanged later identifies them by reference.
        /// </summary>
        private void SetupProperties()
        {
            m_vertexShader = new ReferenceProperty(this, "VertexShader");
            m_fragmentShader = new ReferenceProperty(this, "FragmentShader");
            m_primitiveShader = new ReferenceProperty(this, "PrimitiveShader");
            m_uniforms = new SimpleListProperty<Uniform>(this, "Uniforms");
            m_attributes = new SimpleListProperty<GLSLAttribute>(this, "Attributes");
        }

        /// <summary>
        /// Requests a log and bumps the visual age on every start. The tick subscription is made
        /// before base.OnStart runs, so it is in place whatever the base returns.
        /// </summary>
        protected override bool OnStart()
        {
            m_wantLog = true;
            IncrementVisualAge();

            SimulationService.Instance.Tick += Tick;

            return base.OnStart();
        }

        protected override bool OnStop()
        {
            SimulationService.Instance.Tick -= Tick;
            return base.OnStop();
        }

        protected override bool OnPause()
        {
            SimulationService.Instance.Tick -= Tick;
            return base.OnPause();
        }

        void Tick(object sender, TickEventArgs e)
        {
            RunState state = CurrentRunState;
        }

        /// <summary>
        /// Starts true. Setting it to true also bumps the visual age; setting it to false does not.
        /// </summary>
        bool m_wantLog = true;
        internal bool WantLog
        {
            get
            {
                return m_wantLog;
            }
            set
            {
                m_wantLog = value;
                if (value)
                {
                    IncrementVisualAge();
                }
            }
        }

        string m_log;
        /// <summary>
        /// Writes the field rather than the WantLog property, so storing a log clears the request
        /// without bumping the visual age.
        /// </summary>
        internal void SetLog(string log)
        {
            m_log = log;
            m_wantLog = false;
        }

        public string LastLog
        {
            get
            {
                return m_log;
            }
        }

        /// <summary>
        /// Maps an OpenGL type enum code to a GLSLType. Any code not listed, including the one
        /// grouped with default, throws NotSupportedException with the code in hex; for example,
        /// 0x1405 gives "Unsupported GL Type 0x1405".
        /// </summary>
        private GLSLType GLSLTypeFromGLenum(int gltype)
        {
            switch (gltype)
            {
                case 0x1406:
                    return GLSLType.Float;
                case 0x8B50:
                    return GLSLType.Vec2;
                case 0x8B51:
                    return GLSLType.Vec3;
                case 0x8B52:
                    return GLSLType.Vec4;

                case 0x1404:
                    return GLSLType.Int;
                case 0x8B53:
                    return GLSLType.Ivec2;
                case 0x8B54:
                    return GLSLType.Ivec3;
                case 0x8B55:
                    return GLSLType.Ivec4;

                case 0x8b56:
                    return GLSLType.Bool;
                case 0x8b57:
                    return GLSLType.Bvec2;
                case 0x8b58:
                    return GLSLType.Bvec3;
                case 0x8b59:
                    return GLSLType.Bvec4;

                case 0x8b5a:
                    return GLSLType.Mat2;
                case 0x8b5b:
                    return GLSLType.Mat3;
                case 0x8b5c:
                    return GLSLType.Mat4;

                case 0x8b5d:
                    return GLSLType.Sampler1D;
                case 0x8b5e:
                    return GLSLType.Sampler2D;
                case 0x8b5f:
                    return GLSLType.Sampler3D;
                case 0x8b60:
                    return GLSLType.SamplerCube;
                case 0x8b61:
                    return GLSLType.Sampler1DShadow;
                case 0x8b62:
                    return GLSLType.Sampler2DShadow;


                case 0x1405:
                default:
                    throw new NotSupportedException(string.Format("Unsupported GL Type 0x{0:X4}", gltype));
            }
        }

        internal void SetVariables(ProgramVarInfo[] pviArray)
        {
            for (int i = 0; i < pviArray.Length; ++i)
            {
                ProgramVarInfo pvi = pviArray[i];
                if (pvi.size <= 1)
                {
                    GLSLType type = GLSLTypeFromGLenum(pvi.type);
                    Uniform uniform = GetUniform(pvi.name);
                }
            }
        }

        CullMode m_cullFace;
        [DefaultValueAttribute(typeof(CullMode), "Default")]
        [PropertyAttribute]
        public CullMode CullFace
        {
            get
            {
                return m_cullFace;
            }
            set
            {
                m_cullFace = value;
                OnPropertyChanged("CullFace");
                IncrementVisualAge();
            }
        }

        RenderBin m_renderBin;
        [DefaultValueAttribute(typeof(RenderBin), "Auto")]
        [PropertyAttribute]
        public RenderBin RenderBin
        {
            get
            {
                return m_renderBin;
            }
            set
            {
                m_renderBin = value;
                OnPropertyChanged("RenderBin");
                IncrementVisualAge();
            }
        }

        /// <summary>
        /// Has no backing field. The value is read and written through GetPropertyValue and
        /// SetPropertyValue, keyed by the MethodBase of the running accessor. The getter casts, so
        /// the stored value must be a PolygonMode.
        /// </summary>
        [PropertyAttribute]
        [DefaultValueAttribute(PolygonMode.Fill)]
        public PolygonMode PolygonMode
        {
            get
            {
                return (PolygonMode)GetPropertyValue(MethodInfo.GetCurrentMethod());
            }
            set
            {
                SetPropertyValue(MethodInfo.GetCurrentMethod(), value);
                IncrementVisualAge();
            }
        }

        /// <summary>
        /// The three shader properties are get-only. The ReferenceProperty objects stay fixed for
        /// the node's lifetime, and their targets are changed through them.
        /// </summary>
        ReferenceProperty m_vertexShader;
        [PropertyAttribute]
        public ReferenceProperty VertexShader
        {
            get
            {
                return m_vertexShader;
            }
        }
        ReferenceProperty m_fragmentShader;
        [PropertyAttribute]
        public ReferenceProperty FragmentShader
        {
            get
            {
                return m_fragmentShader;
            }
        }
        ReferenceProperty m_primitiveShader;
        [PropertyAttribute]
        public ReferenceProperty PrimitiveShader
        {
            get
            {
                return m_primitiveShader;
            }
        }

        /// <summary>
        /// Handles changes to the owned shader, uniform and attribute properties here without
        /// passing them to the base; every other property goes to base.OnPropertyChanged.
        /// </summary>
        protected override void OnPropertyChanged(NodePropertyChangedEventArgs e)
        {
            if (e.Property == m_fragmentShader || e.Property == m_vertexShader || e.Property == m_primitiveShader)
            {
                IncrementVisualAge();
                // Each shader change asks for a new log, so LastLog may be stale until SetLog is
                // called again.
                WantLog = true;

            }
            else if (e.Property == m_uniforms)
            {
                IncrementVisualAge();
            }
            else if (e.Property == m_attributes)
            {
                IncrementVisualAge();
            }
            else
            {
                base.OnPropertyChanged(e);
            }
        }

        /// <summary>
        /// The shader argument is not inspected. Any shader change requests a new log, and through
        /// WantLog this also bumps the visual age.
        /// </summary>
        internal void ShaderChanged(ShaderNode shader)
        {
            WantLog = true;
        }

        /// <summary>
        /// Linear search using ordinal string equality; returns the first match. On a miss it
        /// returns false and sets index to -1.
        /// </summary>
        public bool TryGetUniformIndex(string name, out int index)
        {
            for (int i = 0; i < m_uniforms.Count; ++i)
            {
                if (m_uniforms[i].Name == name)
                {
                    index = i;
                    return true;
                }
            }
            index = -1;
            return false;
        }

        /// <summary>
        /// An existing name is replaced at the same position; otherwise the uniform is appended.
        /// Adding only through this method keeps names unique. The visual age is bumped in both
        /// cases.
        /// </summary>
        public void SetUniform(Uniform newUniform)
        {
            int index;
            if (TryGetUniformIndex(newUniform.Name, out index))
            {
                m_uniforms[index] = newUniform;
            }
            else
            {
                m_uniforms.Add(newUniform);
            }
            IncrementVisualAge();
        }
        public void SetUniformValue(string name, object value)
        {
            // Null is rejected because the GLSL type is derived from value.GetType(). Setting an
            // existing name with a value of another type replaces both the type and the value.
            if (value == null)
            {
                throw new System.ArgumentNullException("value");
            }
            Uniform newUniform = new Uniform(name, Uniform.MapGLSLTypeFromType(value.GetType()), value);
            SetUniform(newUniform);
        }

        /// <summary>
        /// Returns null both when the name is missing and when the stored value is null. Use
        /// TryGetUniformIndex to tell these apart.
        /// </summary>
        public object GetUniformValue(string name)
        {
            int index;
            if (TryGetUniformIndex(name, out index))
            {
                return m_uniforms[index].Value;
            }

            return null;

        }

        /// <summary>
        /// Returns the stored Uniform object itself, or null if no uniform has that name.
        /// </summary>
        public Uniform GetUniform(string name)
        {
            int index;
            if (TryGetUniformIndex(name, out index))
            {
                return m_uniforms[index];
            }

            return null;

        }
        SimpleListProperty<Uniform> m_uniforms;
        [PropertyAttribute]
        public SimpleListProperty<Uniform> Uniforms
        {
            get
            {
                return m_uniforms;
            }
        }


        /// <summary>
        /// Same first-match, -1-on-miss search as TryGetUniformIndex, applied to the attribute
        /// list.
        /// </summary>
        public bool TryGetAttributeIndex(string name, out int index)
        {
            for (int i = 0; i < m_attributes.Count; ++i)
            {
                if (m_attributes[i].Name == name)
                {
                    index = i;
                    return true;
                }
            }
            index = -1;
            return false;
        }


        /// <summary>
        /// Replaces an attribute with the same name in place or appends a new one, then bumps the
        /// visual age in both cases.
        /// </summary>
        public void SetAttribute(GLSLAttribute newAttr)
        {
            int index;
            if (TryGetAttributeIndex(newAttr.Name, out index))
            {
                m_attributes[index] = newAttr;
            }
            else
            {
                m_attributes.Add(newAttr);
            }
            IncrementVisualAge();
        }

        public GLSLAttribute GetAttribute(string name)
        {
            int index;
            if (TryGetAttributeIndex(name, out index))
            {
                return m_attributes[index];
            }

            return null;

        }
        SimpleListProperty<GLSLAttribute> m_attributes;
        [PropertyAttribute]
        public SimpleListProperty<GLSLAttribute> Attributes
        {
            get
            {
                return m_attributes;
            }
        }

    }

    /// <summary>
    /// Loads default vertex shader text from a manifest resource of the executing assembly.
    /// GetManifestResourceStream returns null if that resource name is not embedded.
    /// </summary>
    public class DefaultVertexShaderResource : TextResource
    {
        public DefaultVertexShaderResource()
            : base(Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalnetia.Core.nodes.visuals.shaders.DefaultShaderVP.glsl"))
        {
        }
    }



    /// <summary>
    /// Same as the vertex resource, but for the embedded default fragment shader.
    /// </summary>
    public class DefaultFragmentShaderResource : TextResource
    {
        public DefaultFragmentShaderResource()
            : base(Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalnetia.Core.nodes.visuals.shaders.DefaultShaderFP.glsl"))
        {
        }
    }


}
