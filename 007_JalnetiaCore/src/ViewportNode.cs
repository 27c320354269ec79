using System;
using System.Reflection;
using System.ComponentModel;

using Jalnetia.Core.Visuals;
using Jalnetia.Graphics;
using Jalnetia.IO;
using Jalnetia.Math;

namespace Jalnetia.Core
{
    /// <summary>
    /// A viewport represents a drawable area which renders the Scene
    /// from the viewpoint of the attached Camera.
    /// </summary>
    [Node(DefaultReferenceTypes = "visual,scene")]
    public class ViewportNode : Item2DNode
    {
        /// <summary>
        /// All reference properties are created in InitiateProperties, which both constructors must
        /// call.
        /// </summary>
        private ReferenceProperty m_camera;
        private ReferenceProperty m_root;
        private ReferenceProperty m_target;
        private ReferenceListProperty m_dependencies;
        private ReferenceProperty m_screenSpaceEffect;
        private bool myBackgroundImageFlag;
        private ReferenceProperty myBackgroundImageMaterial;

        private void InitiateProperties()
        {
            myBackgroundImageMaterial = new ReferenceProperty(this, "BackgroundImageMaterial");
            m_camera = new ReferenceProperty(this, "Camera");
            m_target = new ReferenceProperty(this, "Target");
            m_root = new ReferenceProperty(this, "Root");
            m_dependencies = new ReferenceListProperty(this, "Dependencies");
            m_screenSpaceEffect = new ReferenceProperty(this, "ScreenSpaceEffect");
        }

        private TargetSubSurfacesSpec m_targetSubSurfaceSpec = TargetSubSurfacesSpec.All;
        private Jalnetia.Core.RenderOrder m_renderOrder = Jalnetia.Core.RenderOrder.PreRender;
        /// <summary>
        /// Each channel is 0.565, a mid grey.
        /// </summary>
        private ColorRGB m_backgroundColor = new ColorRGB(0.565f, 0.565f, 0.565f);

        /// <summary>
        /// Creates an instance of ViewportNode.
        /// </summary>
        public ViewportNode()
            : base()
        {
            InitiateProperties();
        }

        /// <summary>
        /// Creates an instance of ViewportNode with the given name.
        /// </summary>
        /// <param name="name">The name of this node.</param>
        public ViewportNode(string name)
            : base(name)
        {
            InitiateProperties();
        }

        /// <summary>
        /// The camera that will be used to render the root.
        /// </summary>
        [Property]
        public ReferenceProperty Camera
        {
            get { return m_camera; }
        }

        /// <summary>
        /// The sub tree of nodes to render.
        /// </summary>
        [Property]
        public ReferenceProperty Root
        {
            get { return m_root; }
        }

        /// <summary>
        /// The optional render target, if none is given, the default surface is used.
        /// </summary>
        [Property]
        public ReferenceProperty Target
        {
            get { return m_target; }
        }


        /// <summary>
        /// Property specifying the subsurface of the target surface.
        /// </summary>
        [Property]
        public TargetSubSurfacesSpec TargetSubSurface
        {
            get { return m_targetSubSurfaceSpec; }
            set { m_targetSubSurfaceSpec = value; IncrementVisualAge(); OnPropertyChanged("TargetSubSurface"); }
        }

        /// <summary>
        /// The nodes defining other viewport to be rendered before this viewport. Depth and stencil clears on the target are done after the dependencies viewports are realized.
        /// This property is used to support reflection and refraction.
        /// </summary>
        [Property]
        public ReferenceListProperty Dependencies
        {
            get { return m_dependencies; }
        }

        /// <summary>
        /// The order this viewport is rendered in relation to the other viewports in the scene.
        /// </summary>
        [Property]
        [DefaultValue(typeof(Jalnetia.Core.RenderOrder), "PreRender")]
        public Jalnetia.Core.RenderOrder RenderOrder
        {
            get { return m_renderOrder; }
            set { m_renderOrder = value; IncrementVisualAge(); OnPropertyChanged("RenderOrder"); }
        }

        /// <summary>
        /// Reference to a screen space effect that will be applied to this viewport.
        /// </summary>
        [Property]
        public ReferenceProperty ScreenSpaceEffect
        {
            get { return m_screenSpaceEffect; }
        }

        /// <summary>
        /// Boolean property specifying if the viewport should clear the color buffer.
        /// </summary>
        [Property]
        [DefaultValue(true)]
        public bool ClearColor
        {
            // Stored through the property-value store keyed by this accessor's method, so the
            // getter and setter must stay within the property body; the setter bumps the age but
            // raises no named notification.
            get { return (bool)GetPropertyValue(MethodInfo.GetCurrentMethod()); }
            set { SetPropertyValue(MethodInfo.GetCurrentMethod(), value); IncrementVisualAge(); }
        }

        /// <summary>
        /// Boolean property specifying if the viewport should clear the depth buffer.
        /// </summary>
        [Property]
        [DefaultValue(true)]
        public bool ClearDepth
        {
            get { return (bool)GetPropertyValue(MethodInfo.GetCurrentMethod()); }
            set { SetPropertyValue(MethodInfo.GetCurrentMethod(), value); IncrementVisualAge(); }
        }

        [Property]
        public ColorRGB BackgroundColor
        {
            get { return m_backgroundColor; }
            set { m_backgroundColor = value; IncrementVisualAge(); OnPropertyChanged("BackgroundColor"); }
        }

        /// <summary>
        /// Renders the background image.
        /// </summary>
        [Property]
        public bool BackgroundImage
        {
            get { return myBackgroundImageFlag; }
            set { myBackgroundImageFlag = value; IncrementVisualAge(); OnPropertyChanged("BackgroundImage"); }
        }

        /// <summary>
        /// The background image material.
        /// </summary>
        [Property]
        public ReferenceProperty BackgroundImageMaterial
        {
            get { return myBackgroundImageMaterial; }
        }

        Node m_watchedCameraTransformNode;
        Node m_watchedCameraNode;

        /// <summary>
        /// Any change on the watched camera or its transform node bumps the age so the viewport
        /// re-renders.
        /// </summary>
        void watchedCameraNode_AnyPropertyChangedEvent(object sender, NodePropertyChangedEventArgs e)
        {
            IncrementVisualAge();
        }

        void watchedCameraTransformNode_AnyPropertyChangedEvent(object sender, NodePropertyChangedEventArgs e)
        {
            IncrementVisualAge();
        }

        private void UnsubscribeCameraWatch()
        {
            if (m_watchedCameraNode != null)
            {
                m_watchedCameraNode.AnyPropertyChangedEvent -= watchedCameraNode_AnyPropertyChangedEvent;
            }
            if (m_watchedCameraTransformNode != null)
            {
                m_watchedCameraTransformNode.AnyPropertyChangedEvent -= watchedCameraTransformNode_AnyPropertyChangedEvent;
            }
        }

        /// <summary>
        /// Drops old subscriptions first so a camera swap never leaves handlers on the previous
        /// nodes; the camera target is the transform node and the CameraNode is looked up as its
        /// extended property.
        /// </summary>
        private void UpdateCameraWatcher()
        {
            UnsubscribeCameraWatch();
            m_watchedCameraNode = null;
            m_watchedCameraTransformNode = (Node)m_camera.Value.Target;

            if (m_watchedCameraTransformNode != null)
            {
                m_watchedCameraTransformNode.TryGetExtendedPropertyByType(typeof(CameraNode), out m_watchedCameraNode);                    
            }

            if (m_watchedCameraNode != null)
            {
                m_watchedCameraNode.AnyPropertyChangedEvent += watchedCameraNode_AnyPropertyChangedEvent;
            }

            if (m_watchedCameraTransformNode != null)
            {
                m_watchedCameraTransformNode.AnyPropertyChangedEvent += watchedCameraTransformNode_AnyPropertyChangedEvent;
            }
        }

        protected override void OnPropertyChanged(NodePropertyChangedEventArgs e)
        {
            // The base runs first; a camera, root, effect or target change then re-points the
            // camera watch, since the camera reference may have changed.
            base.OnPropertyChanged(e);

            if (e.Property == m_camera ||
                e.Property == m_root ||
                e.Property == m_screenSpaceEffect ||
                e.Property == m_target)
            {
                IncrementVisualAge();
                UpdateCameraWatcher();
            }
        }

        /// <summary>
        /// Creates a Matrix that will convert device normalized coordinates (-1..1) to
        /// the area defined by the Rectangle property.
        /// </summary>
        private Matrix4 WindowMatrix(int windowWidth, int windowHeight)
        {
            // Rectangle is fractional, so with a 800x600 window and position (0.25, 0) size (0.5,
            // 1) this gives x=200, y=0, width=400, height=600.
            double x = windowWidth * Rectangle.Position.X;
            double y = windowHeight * Rectangle.Position.Y;
            double width = windowWidth * Rectangle.Size.X;
            double height = windowHeight * Rectangle.Size.Y;            
            Matrix4 windowAreaOffset = Matrix4.CreateTranslation(new Vector3(1.0, 1.0, 1.0));
            Matrix4 dimensionsScaleOffset = Matrix4.CreateScale(0.5 * width, 0.5 * height, 0.5);
            Matrix4 viewportOffset = Matrix4.CreateTranslation(new Vector3(x, y, 0.0));

            // Shifts -1..1 to 0..2, halves into width and height, then offsets; NDC -1 maps to x
            // and +1 to x+width, depth to 0..1.
            return viewportOffset * dimensionsScaleOffset * windowAreaOffset;
        }

        protected override bool OnStart()
        {
            if (base.OnStart() == false)
            {
                return false;
            }
            UpdateCameraWatcher();

            return true;
        }

        protected override bool OnStop()
        {
            // Unsubscribes before the base stop, so handlers are removed even if the base reports
            // failure.
            UnsubscribeCameraWatch();
            if (base.OnStop() == false)
            {
                return false;
            }

            return true;
        }

        protected override bool OnPause()
        {
            // From Stopped, a successful base pause falls through to the Started check with
            // the state the base left.
            if (CurrentRunState == RunStateSystem.RunState.Stopped)
            {
                if (base.OnPause() == false)
                {
                    return false;
                }
            }

            if (CurrentRunState == RunStateSystem.RunState.Started)
            {
                if (base.OnPause() == false)
                {
                    return false;
                }

                return true;
            }

            return true;
        }
    } // class ViewportNode

}
