/*
 * Builds a GLSL material around a generated vertex and fragment shader pair whose source is shared
 * shader text prefixed with #define lines chosen by the material's flags. Both constructors call
 * setup, which creates the shader nodes, links them through the VertexShader and FragmentShader
 * properties, creates four texture references and assigns defaults. OnScene puts the shader nodes
 * into the material's scene, and the first OnStart loads their sources, pushes every uniform and
 * picks the render bin. Only after that start does OnPropertyChanged act, turning each setter's
 * change name into a uniform update or a full shader reload.
 */
using System;
using System.Reflection;

namespace Jalnetia.Core.Visuals
{
    [Node(DefaultReferenceTypes = "visual,scene")]
    public class DefaultShaderMaterialNode : GLSLMaterialNode
    {
        #region constructors

        /// <summary>
        /// The base constructor runs implicitly before setup, so this node ends up set up the same
        /// way as with the named constructor.
        /// </summary>
        public DefaultShaderMaterialNode()
        {
            setup();
        }

        public DefaultShaderMaterialNode(string name)
            : base(name)
        {
            setup();
        }

        #endregion

        #region private methods

        private void setup()
        {
            // The shader nodes are created here, join the scene with the material (OnScene) and
            // are filled with source in OnStart.
            m_vertexShaderNode = new DynamicVertexShaderNode();
            m_vertexShaderNode.Name = "DefaultVS";
            m_fragmentShaderNode = new DynamicFragmentShaderNode();
            m_fragmentShaderNode.Name = "DefaultFS";

            // Each shader node is referenced with both Visual and Scene reference types, the same
            // pair the class attribute lists as defaults.
            SetPropertyByName("VertexShader",
                              new NodeReferenceValue(m_vertexShaderNode,
                                                     new ReferenceType[] {ReferenceType.Visual, ReferenceType.Scene}));
            SetPropertyByName("FragmentShader",
                              new NodeReferenceValue(m_fragmentShaderNode,
                                                     new ReferenceType[] {ReferenceType.Visual, ReferenceType.Scene}));

            // The texture references must exist before OnStart, because setAllUniforms and
            // OnPropertyChanged read their Value.
            m_shadowTexture = new ReferenceProperty(this, "ShadowTexture");
            m_diffuseTexture = new ReferenceProperty(this, "DiffuseTexture");
            m_normalTexture = new ReferenceProperty(this, "NormalTexture");
            m_environmentTexture = new ReferenceProperty(this, "EnvironmentTexture");

            // Defaults are red specular and diffuse colors, an almost black ambient of 0.01 per
            // channel, and one light, the lowest count NumberOfLights accepts.
            SpecularColor = new Jalnetia.Graphics.ColorRGB(1, 0, 0);
            DiffuseColor = new Jalnetia.Graphics.ColorRGB(1, 0, 0);
            AmbientColor = new Jalnetia.Graphics.ColorRGB(0.01f, 0.01f, 0.01f);
            NumberOfLights = 1;
            // These setter calls run while m_initialized is still false, so any change handling
            // that reaches OnPropertyChanged returns early; OnStart later applies all stored
            // values at once.
            setDefaultValues();
        }

        /// <summary>
        /// The shader nodes join the scene the material joins, so that its references to them
        /// hold when the scene is validated at the application's start.
        /// </summary>
        protected override void OnScene(Scene newScene)
        {
            // A null scene leaves both shader nodes where they are.
            if (newScene != null)
            {
                newScene.AttachNode(m_vertexShaderNode);
                newScene.AttachNode(m_fragmentShaderNode);
            }
        }

        /// <summary>
        /// The result of base.OnStart is not used and true is always returned. The m_initialized
        /// guard runs the loading once per instance, even if the node is started again, so later
        /// changes must go through OnPropertyChanged.
        /// </summary>
        protected override bool OnStart()
        {
            base.OnStart();
            if (!m_initialized)
            {
                // Sources are built here rather than in setup, so the #define block reflects flags
                // set after construction; then the shader nodes are attached, the subclass hook
                // runs, and uniforms and render bin are set from the stored values.
                LoadShaders();

                AttachToScene(m_vertexShaderNode);
                AttachToScene(m_fragmentShaderNode);

                Initialize();

                setAllUniforms();
                setRenderBin();
                // The flag is set last, so change notifications raised during these steps are
                // ignored by OnPropertyChanged.
                m_initialized = true;
            }
            return true;
        }

        /// <summary>
        /// Empty hook for subclasses; it runs after the shader sources are loaded and attached and
        /// before the uniforms are first pushed.
        /// </summary>
        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// All feature flags start off, shininess at 80, specularity, reflectivity and opacity at
        /// 1, blur and tint at 0; with one light the define block then holds only VISUALIZER and
        /// numberOfLights 1.
        /// </summary>
        protected void setDefaultValues()
        {
            UseNormalmap = false;
            UseAlpha = false;
            UseDiffusemap = false;
            UseEnvironmentmap = false;
            UseFresnel = false;
            UseGlossmap = false;
            UseNormalmap = false;
            UseShadowMapping = false;
            Shininess = 80;
            Specularity = 1;
            Reflectivity = 1;
            Opacity = 1;
            EnvironmentBlur = 0;
            Tint = 0;
        }

        /// <summary>
        /// Builds the #define lines, each preceded by a newline, in a fixed order. For example,
        /// with UseAlpha and UseFresnel on and two lights the result is "\n#define
        /// VISUALIZER\n#define USEALPHA\n#define FRESNEL\n#define numberOfLights 2\n", which
        /// LoadShaderSource puts in front of the resource text.
        /// </summary>
        private string createPreProcString()
        {
            string preProcString = "";
            preProcString += "\n#define VISUALIZER";
            if (m_useDiffusemap)
            {
                preProcString += "\n#define DIFFUSEMAPPING";
            }
            if (m_useNormalmap)
            {
                preProcString += "\n#define NORMALMAPPING";
            }
            if (m_useGlossmap)
            {
                preProcString += "\n#define GLOSSMAPPING";
            }
            if (m_useEnvironmentmap)
            {
                preProcString += "\n#define ENVMAPPING";
            }
            if (m_useAlpha)
            {
                preProcString += "\n#define USEALPHA";
            }
            if (m_useFresnel)
            {
                preProcString += "\n#define FRESNEL";
            }
            if (m_useShadowMapping)
            {
                preProcString += "\n#define SHADOWMAPPING";
            }
            preProcString += "\n#define numberOfLights " + m_numberOfLights;
            preProcString += "\n";
            return preProcString;
        }

        /// <summary>
        /// UseAlpha alone decides the bin: Transparent when set, Opaque otherwise; an Opacity below
        /// 1 does not change it.
        /// </summary>
        protected void setRenderBin()
        {
            if (m_useAlpha)
            {
                RenderBin = RenderBin.Transparent;
            }
            else
            {
                RenderBin = RenderBin.Opaque;
            }
        }

        /// <summary>
        /// Pushes every material value as a uniform: colors are converted to ColorRGBA, scalars are
        /// passed as floats, and three texture references are bound as samplers. The uniform names
        /// here must stay in step with the ones OnPropertyChanged uses for single updates.
        /// </summary>
        protected void setAllUniforms()
        {
            Uniform diffuseUniform = new Uniform("materialDiffuse", new Jalnetia.Graphics.ColorRGBA(m_diffuse));
            SetUniform(diffuseUniform);
            Uniform specularUniform = new Uniform("materialSpecular", new Jalnetia.Graphics.ColorRGBA(m_specular));
            SetUniform(specularUniform);

            Uniform ambientUniform = new Uniform("materialAmbient",
                                                 new Jalnetia.Graphics.ColorRGBA(m_ambient));
            SetUniform(ambientUniform);

            Uniform shininessUniform = new Uniform("materialShininess", m_shininess);
            SetUniform(shininessUniform);
            Uniform reflectivityUniform = new Uniform("materialReflectivity", m_reflectivity);
            SetUniform(reflectivityUniform);
            Uniform specularityUniform = new Uniform("materialSpecularity", m_specularity);
            SetUniform(specularityUniform);
            Uniform opacityUniform = new Uniform("materialOpacity", m_opacity);
            SetUniform(opacityUniform);
            Uniform tintUniform = new Uniform("materialTint", m_tint);
            SetUniform(tintUniform);
            Uniform envBlurUniform = new Uniform("materialEnvBlur", m_envBlur);
            SetUniform(envBlurUniform);


            // The environment map is bound as a cube sampler, the diffuse and normal maps as 2D
            // samplers.
            Uniform envMapUniform = new Uniform("reflectionMap", GLSLType.SamplerCube, m_environmentTexture.Value);
            SetUniform(envMapUniform);
            Uniform diffuseTexUniform = new Uniform("diffuseTexture1", GLSLType.Sampler2D, m_diffuseTexture.Value);
            SetUniform(diffuseTexUniform);
            Uniform normalMapUniform = new Uniform("normalMap", GLSLType.Sampler2D, m_normalTexture.Value);
            SetUniform(normalMapUniform);
        }

        /// <summary>
        /// Fragment and vertex sources are rebuilt from their resources with the current #define
        /// block, so both stages see the same flags.
        /// </summary>
        private void LoadShaders()
        {
            string fragmentSource = LoadShaderSource(new TypeReference(typeof(DefaultFragmentShaderResource)));
            m_fragmentShaderNode.SetPropertyByName("Source", fragmentSource);

            string vertexSource = LoadShaderSource(new TypeReference(typeof(DefaultVertexShaderResource)));
            m_vertexShaderNode.SetPropertyByName("Source", vertexSource);
        }

        /// <summary>
        /// Returns the full shader text: the #define block followed by the resource text. A null
        /// reference or empty type name yields the literal "Error loading Shader", and a type the
        /// resource service cannot find is logged and yields "Source not loaded"; in each case that
        /// string becomes the shader source. Other exceptions propagate to the caller.
        /// </summary>
        private string LoadShaderSource(TypeReference resource)
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            if (resource == null || resource.TypeName.Length == 0)
            {
                return "Error loading Shader";
            }

            ResourceService resourceService = ResourceService.Instance;

            string source = "Source not loaded";
            try
            {
                Resource activeResource = resourceService.CreateResource(resource, Scene.Using);
                TextResource textResource = activeResource as TextResource;
                source = createPreProcString() + textResource.Text;
                IncrementVisualAge();
            }
            catch (TypeNotFoundResourceServiceException)
            {
                log.Error("Unable to load resource " + resource.TypeName);
                resource = null;
                IncrementVisualAge();
            }
            return source;
        }

        #endregion

        #region public enums

        public enum TextureUsage
        {
            Albedo,
            Normal,
            Gloss,
            Environment
        }

        #endregion

        #region protected ReferenceProperty methods

        /// <summary>
        /// Does nothing until the first OnStart finishes. Afterwards each change name raised by a
        /// setter, or a texture reference name from setup, selects the reaction: color and scalar
        /// changes resend one uniform, flag and light-count changes rebuild both shader sources,
        /// and useAlpha also switches the render bin. Names not listed are ignored.
        /// </summary>
        protected override void OnPropertyChanged(NodePropertyChangedEventArgs e)
        {
            if (!m_initialized)
            {
                return;
            }

            if ("EnvironmentTexture" == e.PropertyName)
            {
                Uniform envMapUniform = new Uniform("reflectionMap", GLSLType.SamplerCube,
                                                    m_environmentTexture.Value);
                SetUniform(envMapUniform);
            }

            if ("DiffuseTexture" == e.PropertyName)
            {
                Uniform diffuseTexUniform = new Uniform("diffuseTexture1", GLSLType.Sampler2D, m_diffuseTexture.Value);
                SetUniform(diffuseTexUniform);
            }

            if ("NormalTexture" == e.PropertyName)
            {
                Uniform normalMapUniform = new Uniform("normalMap", GLSLType.Sampler2D, m_normalTexture.Value);
                SetUniform(normalMapUniform);
            }

            if ("diffuseColor" == e.PropertyName)
            {
                Uniform diffuseUniform = new Uniform("materialDiffuse", new Jalnetia.Graphics.ColorRGBA(m_diffuse));
                SetUniform(diffuseUniform);
            }

            if ("specularColor" == e.PropertyName)
            {
                Uniform specularUniform = new Uniform("materialSpecular", new Jalnetia.Graphics.ColorRGBA(m_specular));
                SetUniform(specularUniform);
            }

            if ("ambientColor" == e.PropertyName)
            {
                Uniform ambientUniform = new Uniform("materialAmbient", new Jalnetia.Graphics.ColorRGBA(m_ambient));
                SetUniform(ambientUniform);
            }

            if ("shininess" == e.PropertyName)
            {
                Uniform shininessUniform = new Uniform("materialShininess", m_shininess);
                SetUniform(shininessUniform);
            }

            if ("reflectivity" == e.PropertyName)
            {
                Uniform reflectivityUniform = new Uniform("materialReflectivity", m_reflectivity);
                SetUniform(reflectivityUniform);
            }

            if ("specularity" == e.PropertyName)
            {
                Uniform specularityUniform = new Uniform("materialSpecularity", m_specularity);
                SetUniform(specularityUniform);
            }

            if ("opacity" == e.PropertyName)
            {
                Uniform opacityUniform = new Uniform("materialOpacity", m_opacity);
                SetUniform(opacityUniform);
            }

            if ("tint" == e.PropertyName)
            {
                Uniform tintUniform = new Uniform("materialTint", m_tint);
                SetUniform(tintUniform);
            }
            // Any flag change alters the #define block, so both sources are regenerated and set on
            // the shader nodes.
            if ("useNormalmap" == e.PropertyName || "useGlossmap" == e.PropertyName ||
                "useEnvironmentmap" == e.PropertyName ||
                "useDiffusemap" == e.PropertyName || "useDirectionalLight" == e.PropertyName ||
                "useFresnel" == e.PropertyName ||
                "useAlpha" == e.PropertyName ||
                "useShadowMapping" == e.PropertyName)
            {
                LoadShaders();
            }

            if ("useAlpha" == e.PropertyName)
            {
                setRenderBin();
            }

            // A new light count, including a rejected out-of-range one, rebuilds both sources with
            // the numberOfLights define.
            if ("numberOfLights" == e.PropertyName)
            {
                string fragmentSource = LoadShaderSource(new TypeReference(typeof(DefaultFragmentShaderResource)));
                m_fragmentShaderNode.SetPropertyByName("Source", fragmentSource);

                string vertexSource = LoadShaderSource(new TypeReference(typeof(DefaultVertexShaderResource)));
                m_vertexShaderNode.SetPropertyByName("Source", vertexSource);
            }

            if ("envBlur" == e.PropertyName)
            {
                Uniform envBlurUniform = new Uniform("materialEnvBlur", m_envBlur);
                SetUniform(envBlurUniform);
            }
            if ("tint" == e.PropertyName)
            {
                Uniform tintUniform = new Uniform("materialTint", m_tint);
                SetUniform(tintUniform);
            }
        }

        #endregion

        #region internal variables

        private DynamicVertexShaderNode m_vertexShaderNode;
        private DynamicFragmentShaderNode m_fragmentShaderNode;

        /// <summary>
        /// False until the first OnStart completes; guards both the one-time start work and
        /// OnPropertyChanged.
        /// </summary>
        private bool m_initialized;

        #endregion

        #region public ReferenceProperty properties

        [Property]
        public ReferenceProperty DiffuseTexture
        {
            get { return m_diffuseTexture; }
        }

        [Property]
        public ReferenceProperty ShadowTexture
        {
            get { return m_shadowTexture; }
        }

        [Property]
        public ReferenceProperty NormalTexture
        {
            get { return m_normalTexture; }
        }

        [Property]
        public ReferenceProperty EnvironmentTexture
        {
            get { return m_environmentTexture; }
        }

        #endregion

        #region protected ReferenceProperty variables

        protected ReferenceProperty m_diffuseTexture;
        protected ReferenceProperty m_shadowTexture;
        protected ReferenceProperty m_normalTexture;
        protected ReferenceProperty m_environmentTexture;

        #endregion

        #region internal private variables

        private int m_numberOfLights;
        private Jalnetia.Graphics.ColorRGB m_specular;
        private Jalnetia.Graphics.ColorRGB m_diffuse;
        private Jalnetia.Graphics.ColorRGB m_ambient;
        private float m_envBlur;
        private float m_tint;
        private float m_opacity;
        private float m_reflectivity;
        private float m_specularity;
        private float m_shininess;
        private bool m_useGlossmap;
        private bool m_useNormalmap;
        private bool m_useEnvironmentmap;
        private bool m_useDiffusemap;
        private bool m_useFresnel;
        private bool m_useAlpha;
        private bool m_useShadowMapping;

        #endregion

        #region public ReferenceProperty

        /// <summary>
        /// Only 1 to 4 is stored; any other value keeps the old count but still raises the change
        /// and increments the visual age. For example, setting 6 after start keeps 1 and rebuilds
        /// both shaders with numberOfLights 1.
        /// </summary>
        [Property]
        public int NumberOfLights
        {
            get { return m_numberOfLights; }
            set
            {
                if (value <= 4 && value >= 1)
                {
                    {
                        m_numberOfLights = value;
                    }
                }
                OnPropertyChanged("numberOfLights");
                IncrementVisualAge();
            }
        }

        /// <summary>
        /// Color setters store a new ColorRGB built from the value and always notify, even for an
        /// unchanged color; the lowercase change name is what OnPropertyChanged matches.
        /// </summary>
        [Property]
        public Jalnetia.Graphics.ColorRGB SpecularColor
        {
            get { return m_specular; }
            set
            {
                m_specular = new Jalnetia.Graphics.ColorRGB(value);
                OnPropertyChanged("specularColor");
                IncrementVisualAge();
            }
        }

        [Property]
        public Jalnetia.Graphics.ColorRGB DiffuseColor
        {
            get { return m_diffuse; }
            set
            {
                m_diffuse = new Jalnetia.Graphics.ColorRGB(value);
                OnPropertyChanged("diffuseColor");
                IncrementVisualAge();
            }
        }

        [Property]
        public Jalnetia.Graphics.ColorRGB AmbientColor
        {
            get { return m_ambient; }
            set
            {
                m_ambient = new Jalnetia.Graphics.ColorRGB(value);
                OnPropertyChanged("ambientColor");
                IncrementVisualAge();
            }
        }

        /// <summary>
        /// This setter does not clamp to the attribute's 0 to 10 interval; after start the value is
        /// sent as the materialEnvBlur uniform.
        /// </summary>
        [Property]
        [AllowedFloatInterval(0, 10)]
        public float EnvironmentBlur
        {
            get { return m_envBlur; }
            set
            {
                m_envBlur = value;
                OnPropertyChanged("envBlur");
                IncrementVisualAge();
            }
        }

        [AllowedFloatInterval(0, 1)]
        [Property]
        public float Tint
        {
            get { return m_tint; }
            set
            {
                m_tint = value;
                OnPropertyChanged("tint");
                IncrementVisualAge();
            }
        }

        [Property]
        [AllowedFloatInterval(0, 1)]
        public float Opacity
        {
            get { return m_opacity; }
            set
            {
                m_opacity = value;
                OnPropertyChanged("opacity");
                IncrementVisualAge();
            }
        }

        [Property]
        [AllowedFloatInterval(0, 1)]
        public float Reflectivity
        {
            get { return m_reflectivity; }
            set
            {
                m_reflectivity = value;
                OnPropertyChanged("reflectivity");
                IncrementVisualAge();
            }
        }

        [Property]
        [AllowedFloatInterval(0, 1)]
        public float Specularity
        {
            get { return m_specularity; }
            set
            {
                m_specularity = value;
                OnPropertyChanged("specularity");
                IncrementVisualAge();
            }
        }

        /// <summary>
        /// The default of 80 lies inside the declared 0 to 128 interval; after start each change
        /// resends materialShininess.
        /// </summary>
        [AllowedFloatInterval(0, 128)]
        [Property]
        public float Shininess
        {
            get { return m_shininess; }
            set
            {
                m_shininess = value;
                OnPropertyChanged("shininess");
                IncrementVisualAge();
            }
        }

        /// <summary>
        /// Each feature flag setter notifies even for an unchanged value, which after start
        /// regenerates both shader sources.
        /// </summary>
        [Property]
        public bool UseGlossmap
        {
            get { return m_useGlossmap; }
            set
            {
                m_useGlossmap = value;
                OnPropertyChanged("useGlossmap");
                IncrementVisualAge();
            }
        }

        [Property]
        public bool UseNormalmap
        {
            get { return m_useNormalmap; }
            set
            {
                m_useNormalmap = value;
                OnPropertyChanged("useNormalmap");
                IncrementVisualAge();
            }
        }

        [Property]
        public bool UseEnvironmentmap
        {
            get { return m_useEnvironmentmap; }
            set
            {
                m_useEnvironmentmap = value;
                OnPropertyChanged("useEnvironmentmap");
                IncrementVisualAge();
            }
        }

        [Property]
        public bool UseDiffusemap
        {
            get { return m_useDiffusemap; }
            set
            {
                m_useDiffusemap = value;
                OnPropertyChanged("useDiffusemap");
                IncrementVisualAge();
            }
        }

        [Property]
        public bool UseFresnel
        {
            get { return m_useFresnel; }
            set
            {
                m_useFresnel = value;
                OnPropertyChanged("useFresnel");
                IncrementVisualAge();
            }
        }

        /// <summary>
        /// UseAlpha both adds the USEALPHA define and, after start, moves the material between the
        /// opaque and transparent render bins.
        /// </summary>
        [Property]
        public bool UseAlpha
        {
            get { return m_useAlpha; }
            set
            {
                m_useAlpha = value;
                OnPropertyChanged("useAlpha");
                IncrementVisualAge();
            }
        }

        [Property]
        public bool UseShadowMapping
        {
            get { return m_useShadowMapping; }
            set
            {
                m_useShadowMapping = value;
                OnPropertyChanged("useShadowMapping");
                IncrementVisualAge();
            }
        }

        #endregion
    }
}
