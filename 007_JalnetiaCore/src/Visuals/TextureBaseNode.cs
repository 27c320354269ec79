using System;

using Jalnetia.Graphics;
using System.Reflection;
using System.ComponentModel;

namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// Node object to be visited will all types of texture nodes.
    /// </summary>
    public abstract class TextureBaseNode : VisualNode , ITextureSettings
    {
        #region attributes

        private WrapMode m_wrapU = WrapMode.Repeat;
        /// <summary>
        /// Define how to wrap along s dimension
        /// </summary>
        [Property]
        public WrapMode WrapU
        {
            get
            {
                return m_wrapU;
            }
            set
            {
                m_wrapU = value;
                IncrementVisualAge();
                OnPropertyChanged("WrapU");
            }
        }

        private WrapMode m_wrapV = WrapMode.Repeat;
        /// <summary>
        /// define how to wrap along t dimension
        /// </summary>
        [Property]
        public WrapMode WrapV
        {
            get
            {
                return m_wrapV;
            }
            set
            {
                m_wrapV = value;
                IncrementVisualAge();
                OnPropertyChanged("WrapV");
            }
        }

        private WrapMode m_wrapW = WrapMode.Repeat;
        /// <summary>
        /// define how to wrap along r dimension
        /// </summary>
        [Property]
        public WrapMode WrapW
        {
            get
            {
                return m_wrapW;
            }
            set
            {
                m_wrapW = value;
                IncrementVisualAge();
                OnPropertyChanged("WrapW");
            }
        }

        private MinFilterMode m_minFilter = MinFilterMode.LinearMipLinear;
        /// <summary>
        /// define how to filter global minimalisation operations
        /// </summary>
        [Property]
        public MinFilterMode MinFilter
        {
            get
            {
                return m_minFilter;
            }
            set
            {
                m_minFilter = value;
                IncrementVisualAge();
                OnPropertyChanged("MinFilter");
            }
        }

        private MagFilterMode m_magFilter = MagFilterMode.Linear;
        /// <summary>
        /// define how to filter global magnification operations
        /// </summary>
        [Property]
        public MagFilterMode MagFilter
        {
            get
            {
                return m_magFilter;
            }
            set
            {
                m_magFilter = value;
                IncrementVisualAge();
                OnPropertyChanged("MagFilter");
            }
        }

        /// <summary>
        /// Stored as given; no range is checked here.
        /// </summary>
        private float m_maxAnisotropy = 10f;
        /// <summary>
        /// define the maximum degree of anisotropy to be employed
        /// </summary>
        [Property]
        public float MaxAnisotropy
        {
            get
            {
                return m_maxAnisotropy;
            }
            set
            {
                m_maxAnisotropy = value;
                IncrementVisualAge();
                OnPropertyChanged("MaxAnisotropy");
            }
        }

        /// <summary>
        /// A default border colour instance is created so the getter never returns null.
        /// </summary>
        private ColorRGBA m_borderColor = new ColorRGBA();
        /// <summary>
        /// define the single border color for clamping along all dimensions
        /// </summary>
        [Property]
        public ColorRGBA BorderColor
        {
            get
            {
                return m_borderColor;
            }
            set
            {
                // A copy is stored so outside changes to the caller's colour do not alter this
                // texture unnoticed.
                m_borderColor = new ColorRGBA(value);
                IncrementVisualAge();
                OnPropertyChanged("BorderColor");
            }
        }

        /// <summary>
        /// define texture pattern scaling in s dimension
        /// </summary>
        [Property]
        [System.ComponentModel.DefaultValue(1.0f)]
        public float ScaleU
        {
            get
            {
                // Scale values live in the generic property store; unlike the other settings,
                // setting them does not bump the visual age here.
                return (float)GetPropertyValue(MethodInfo.GetCurrentMethod());
            }
            set
            {
                SetPropertyValue(MethodInfo.GetCurrentMethod(), value);
            }
        }

        /// <summary>
        /// define texture pattern scaling in t dimension
        /// </summary>
        [Property]
        [System.ComponentModel.DefaultValue(1.0f)]
        public float ScaleV
        {
            get
            {
                return (float)GetPropertyValue(MethodInfo.GetCurrentMethod());
            }
            set
            {
                SetPropertyValue(MethodInfo.GetCurrentMethod(), value);
            }
        }

        /// <summary>
        /// define texture pattern scaling in r dimension
        /// </summary>
        [Property]
        [System.ComponentModel.DefaultValue(1.0f)]
        public float ScaleW
        {
            get
            {
                return (float)GetPropertyValue(MethodInfo.GetCurrentMethod());
            }
            set
            {
                SetPropertyValue(MethodInfo.GetCurrentMethod(), value);
            }
        }

        #endregion attributes

        #region Methods

        /// <summary>
        /// Default Constructor
        /// </summary>
        protected TextureBaseNode() : base() { }

        /// <summary>
        /// Default Constructor
        /// </summary>
        protected TextureBaseNode(String name) : base(name) { }

        #endregion Methods
    }
}
