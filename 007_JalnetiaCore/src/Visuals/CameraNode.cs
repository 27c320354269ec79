using System;
using System.Linq;
using Jalnetia;
using Jalnetia.Math;
using System.ComponentModel;
using System.Xml.Serialization;

using Jalnetia.Graphics;

namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// This object define the camera. Derive from visual for position and orientation
    /// </summary>
    [NodeAttribute(DefaultReferenceTypes = "property,visual")]
	public class CameraNode : VisualNode, ICameraNode, IRemotable
	{
		#region Constructors

		/// <summary>
		/// Constructor of an empty CameraNode.
		/// </summary>
		public CameraNode() : base() 
		{
            myRemoteObject = new CameraNodeRemoteObject(this);
		}

        /// <summary>
        /// Constructor of a camera node
        /// </summary>
        public CameraNode( string name) : base(name)
        {
            myRemoteObject = new CameraNodeRemoteObject(this);
        }

        /// <summary>
        /// Constructor of a camera node
        /// </summary>
        public CameraNode(string name, CameraProjectionType type, float fov) 
            : base(name)
        {
            this.m_type = type;
            this.m_fieldOfView = fov;
            myRemoteObject = new CameraNodeRemoteObject(this);
        }

		#endregion Constructors

        #region attributes

        private CameraProjectionType m_type = CameraProjectionType.Perspective;
        /// <summary>
        /// wether projection is orthogonal or perspective
        /// </summary>
        [Property]
		[DefaultValue(typeof(CameraProjectionType), "Perspective")]
		public CameraProjectionType ProjectionType
		{
            get
            {
                return m_type;
            }
            set
            {
                m_type = value;
                IncrementVisualAge();
                OnPropertyChanged("ProjectionType");
            }
        }

        private CameraFieldOfViewBinding m_fieldOfViewBinding = CameraFieldOfViewBinding.Max;
        /// <summary>
        /// specifies the binding of field of view to aspect
        /// </summary>
        [Property]
        [DefaultValue(typeof(CameraFieldOfViewBinding), "Max")]
        public CameraFieldOfViewBinding FieldOfViewBinding
        {
            get
            {
                return m_fieldOfViewBinding;
            }
            set
            {
                m_fieldOfViewBinding = value;
                IncrementVisualAge();
                OnPropertyChanged("FieldOfViewBinding");
            }
        }

        private CameraFieldSpecificationMode m_cameraFieldSpecificationMode;
        /// <summary>
        /// wether field of view or left/right/bottom/top planes of viewing area are specified
        /// </summary>
        [DefaultValue(typeof(CameraFieldSpecificationMode), "FieldOfView")]
        [Property]
        public CameraFieldSpecificationMode FieldSpecificationMode
		{
            get
            {
                return m_cameraFieldSpecificationMode;
            }
            set
            {
                m_cameraFieldSpecificationMode = value;
                IncrementVisualAge();
                OnPropertyChanged("FieldSpecificationMode");
            }
        }

        private float m_fieldOfView = 0.9250245f;
        /// <summary>
        /// vertical opening angle for perspective, unused for orthogonal projection
        /// </summary>
        [DefaultValue(0.9250245f)]
        [Property]
        public float FieldOfView
        {
            get
            {
                return m_fieldOfView;
            }
            set
            {
                // Upper bound is exclusive because tan of half the angle grows without limit as
                // the angle approaches PI.
                if(value < 0 || value >= System.Math.PI)
                    throw new ArgumentOutOfRangeException("value", "Field Of View must be in range [0,PI[.");

                m_fieldOfView = value;
                IncrementVisualAge();
                OnPropertyChanged("FieldOfView");
            }
        }

        private float m_left = -1;
        /// <summary>
        /// X-value of left border (in relation to the vertical center) of the viewing area at the near plane
        /// </summary>
        [Property]
        public float Left
        {
            get { return m_left; }
            set
            {
                m_left = value;
                IncrementVisualAge();
                OnPropertyChanged("Left");
            }
        }

        private float m_right = 1;
        /// <summary>
        /// X-value of right border (in relation to the vertical center) of the viewing area at the near plane
        /// </summary>
        [Property]
        public float Right
        {
            get{return m_right;}
            set
            {
                m_right = value;
                IncrementVisualAge();
                OnPropertyChanged("Right");
            }
        }

        private float m_bottom = -1;
        /// <summary>
        /// Y-value of bottom border (in relation to the horizontal center) of the viewing area at the near plane
        /// </summary>
        [Property]
        public float Bottom
        {
            get {return m_bottom;}
            set 
            {
                m_bottom = value;
                IncrementVisualAge();
                OnPropertyChanged("Bottom");
            }
        }

        private float m_top = 1;
        /// <summary>
        /// Y-value of top border (in relation to the horizontal center) of the viewing area at the near plane
        /// </summary>
        [Property]
        public float Top
        {
            get {return m_top;}
            set 
            {
                m_top = value;
                IncrementVisualAge();
                OnPropertyChanged("Top");
            }
        }

        
        private bool m_uniform = true;
        /// <summary>
        /// specifies, wether x and y diameters are constrained to be proportional, centers coincide
        /// </summary>
        [Property]
        [DefaultValue(true)]
        public bool Uniform
        {
            get { return m_uniform; }
            set 
            { 
                m_uniform = value;
                IncrementVisualAge();
                OnPropertyChanged("Uniform");
            }
        }

        
        private float m_nearPlane = 0.01f;
        /// <summary>
        /// near clipping plane distance
        /// </summary>
        [DefaultValue(0.01f)]
        [Property]
        public float Near
        {
            get
            {
                return m_nearPlane;
            }
            set
            {
                // Near must be positive; a zero near plane makes the frustum planes collapse to a
                // point.
                if(value <= 0)
                    throw new ArgumentOutOfRangeException("value", "NearPlane must be greater than 0.0");
                
                m_nearPlane = value;
                IncrementVisualAge();
                OnPropertyChanged("Near");
            }
        }

        
        private float m_farPlane = 10000;
        /// <summary>
        /// far clipping plane distance
        /// </summary>
        [Property]
        [DefaultValue(10000f)]
		public float Far
        {
            get
            {
                return m_farPlane;
            }
            set
            {
                // Only positivity is checked; nothing here keeps Far greater than Near.
                if(value <= 0)
                    throw new ArgumentOutOfRangeException("value", "FarPlane must be greater than 0.0");
                
                m_farPlane = value;
                IncrementVisualAge();
                OnPropertyChanged("Far");
            }
        }

        private double m_eyeSeparation = 0.06;
        /// <summary>
        /// defines the distance between the left and the right eye
        /// </summary>
        [Property]
        [DefaultValue(0.06)]
        public double EyeSeparation
        {
            get { return m_eyeSeparation; }
            set
            {
                m_eyeSeparation = value;
                IncrementVisualAge();
                OnPropertyChanged("EyeSeparation");
            }
        }

        
        private double m_focusDistance = Double.PositiveInfinity;
        /// <summary>
        /// defines the distance, where screen space and 3D space match in stereo
        /// </summary>
        [Property]
        [DefaultValue(double.PositiveInfinity)]
        public double FocusDistance
        {
            get { return m_focusDistance; }
            set
            {
                m_focusDistance = value;
                IncrementVisualAge();
                OnPropertyChanged("FocusDistance");
            }
        }

        #endregion attributes

        #region safe

		/// <summary>
        /// This method tests, wether we have to adjust x or y (depends on binding)
        /// </summary>
        /// <param name="windowAspect">the aspect, windowwidth/windowheight</param>
        /// <returns>true if x has to be adjusted, false if y</returns>
		bool IsWidthAdjust(double windowAspect)
		{
            bool result = false;

            // Any binding value not listed falls through and adjusts the height.
            switch (m_fieldOfViewBinding)
            {
                case CameraFieldOfViewBinding.Horizontal:
                    
                    result = false;
                    break;
                case CameraFieldOfViewBinding.Vertical:
                    
                    result = true;
                    break;
                case CameraFieldOfViewBinding.Max:
                                         
                    // Max keeps the field of view on the larger window side: a landscape window
                    // (aspect >= 1) adjusts the height, a portrait one the width.
                    result = !(windowAspect >= 1.0);
                    break;
                case CameraFieldOfViewBinding.Min:
                    
                    // Min is the mirror of Max, keeping the field of view on the smaller window
                    // side.
                    result = windowAspect >= 1.0;
                    break;
            }

            return result;
		}

        /// <summary>
        /// Compute the viewing area planes of the camera node, adjusted to the window aspect.
        /// </summary>
        /// <param name="windowAspect">Final aspect of the windows</param>
        /// <returns>The left, right, bottom and top planes</returns>
        public Vector4 ComputeAdjustedPlanes(double windowAspect)
		{
            // The inverse is only used when the height is adjusted; a zero aspect gives infinity
            // here and no exception.
            double windowAspectInv = 1.0/windowAspect;
			bool  adjust;
            
			double l, r, b, t;
			double dx, dy;
            Vector4 result;

			/* For a uniform camera the orthogonal/perspective frustrum has to be adjusted 
			* in order to keep the x zoom factor within the limits */
			adjust = Uniform;

            
            // synthesize left/right/bottom/top out of fov, if mode is angle mode
            if(FieldSpecificationMode == CameraFieldSpecificationMode.FieldOfView)
            {
                // Half the vertical angle: the default 0.925 rad gives about 0.4625 rad, so at
                // Near 0.01 the plane radius is about 0.01 * tan(0.4625), roughly 0.005.
                double yRads = 0.5f * FieldOfView;
                double planeRadius = Near * System.Math.Tan(yRads);
            
                // Angle mode always yields a square, centred area; the window aspect is applied
                // only by the adjustment below.
                l = -planeRadius;
                r = planeRadius;
                b = -planeRadius;
                t = planeRadius;
            }
            else
            {
                // Explicit planes are used as given; nothing here keeps Left below Right or Bottom
                // below Top.
                l = Left;
                r = Right;
                b = Bottom;
                t = Top;
            }


			/* In case of adjusting, first determine wether x or y axis are to be scaled,
			* then adjust this dimension */
			if(adjust)
			{
				if(IsWidthAdjust(windowAspect))
				{
					// Shrinks or widens width symmetrically: width 2 with aspect 0.5 gives dx = 2
					// * 0.5 * 0.5 = 0.5, so l,r become -0.5,0.5 and width/height equals the window
					// aspect.
					dx = (r - l) * (1 - windowAspect) * 0.5;
					l = l + dx;
					r = r - dx;
				}
				else
				{
					// Same for height with the inverse aspect: height 2 with aspect 2 gives dy = 2
					// * (1 - 0.5) * 0.5 = 0.5, so b,t become -0.5,0.5.
					dy = (t - b) * (1-windowAspectInv) * 0.5;
                    b = b + dy;
					t = t - dy;
				}
			}


			// Fill in output planes
            result = new Vector4(l, r, b, t);
			
			return result;
        }

        /// <summary>
        /// Compute a matrix for the projection.
        /// </summary>
        /// <param name="windowAspect">The aspect of the final picture</param>
        /// <returns>the projection matrix</returns>
        public Matrix4 ComputeProjection(double windowAspect)
		{
			double l, r, b, t;
			
			// Planes already include the aspect adjustment, so the matrix matches the window
			// shape.
			Vector4 planes = ComputeAdjustedPlanes(windowAspect);
            l = planes.X;
            r = planes.Y;
            b = planes.Z;
            t = planes.W;

            Matrix4 computedProj;

            double zNear = Near;
            double zFar = Far;
            CameraProjectionType type = ProjectionType;

            // Any non-perspective type is built as orthographic from the same planes, which lie at
            // the near plane.
            if (type == CameraProjectionType.Perspective)
                computedProj = Matrix4.CreateFrustum(l, r, b, t, zNear, zFar);
            else
                // Create an orthogonal projection matrix
                computedProj = Matrix4.CreateOrtho(l, r, b, t, Near, Far);

            return computedProj;
        }
		#endregion safe

        #region Methods

        public override ValidationResult Validate(ValidateTypes validateFlags)
        {
            ValidationResult results = base.Validate(validateFlags);

            // validate, whether instancing has occurred by looking at all available parents
            if ((validateFlags & ValidateTypes.SceneParents) != 0)
            {
                // A camera reachable through more than one parent is rejected, since one camera
                // belongs to one place in the scene graph.
                if (IsInstanced())
                {
                    results.AddValidationError(new ValidationError(this, ValidateTypes.SceneParents,
                        "CameraNode cannot be inserted several times in a Scene Graph."));
                }
            }

            return results;
        }

        #endregion Methods

        #region IRemotable Members

        private RemoteObject myRemoteObject;
        /// <summary>
        /// Created in every constructor, so this is non-null unless a subclass replaces it with
        /// SetRemoteObject.
        /// </summary>
        public RemoteObject RemoteObject
        {
            get { return myRemoteObject; }
        }

        protected void SetRemoteObject(RemoteObject remoteObject)
        {
            myRemoteObject = remoteObject;
        }

        #endregion IRemotable Members
    }    
}
