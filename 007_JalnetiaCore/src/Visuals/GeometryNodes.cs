/*
 * Defines scene-graph geometry nodes: a box, a cone, a cylinder, a sphere and a height field. Each
 * node keeps its shape parameters in private fields behind public properties. Every setter follows
 * the same order: store the value, raise a property-changed notification with the property's own
 * name, then call IncrementVisualAge so anything comparing visual ages sees the node as changed.
 * Attributes on the classes and properties declare defaults and which members are exposed. Only
 * the cylinder and sphere setters check their input; the other setters store whatever they are
 * given.
 */
namespace Jalnetia.Core.Visuals
{
    using System;
    using System.ComponentModel;

    using Jalnetia.Math;
    using Jalnetia.Graphics;

    /// <summary>
    /// Box described by a center point and a size vector; both fields start as new Vector3() and
    /// declare "0 0 0" as their default.
    /// </summary>
    [NodeAttribute(DefaultReferenceTypes = "visual,scene")]
    public class BoxNode : GeometryNode, IBoxNode, ICenterPosition, ISize
    {
        public BoxNode()
        {
        }

        public BoxNode(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Assigns the field directly, so construction raises no property-changed notification and
        /// does not bump the visual age.
        /// </summary>
        public BoxNode(string name, Vector3 size)
            : base(name)
        {
            m_size = size;
        }

        Vector3 m_center = new Vector3();
        [DefaultValueAttribute(typeof(Vector3),"0 0 0")]
        [PropertyAttribute]
        public Vector3 Center
        {
            get
            {
                return m_center;
            }
            set
            {
                // The value is stored before notifying, so listeners that read Center during the
                // notification see the new value.
                m_center = value;
                OnPropertyChanged("Center");
                IncrementVisualAge();
            }
        }

        /// <summary>
        /// Full extent vector of the box; a default-constructed box has the declared default size
        /// of "0 0 0".
        /// </summary>
        Vector3 m_size = new Vector3();
        [DefaultValueAttribute(typeof(Vector3),"0 0 0")]
        [PropertyAttribute]
        public Vector3 Size
        {
            get
            {
                return m_size;
            }
            set
            {
                m_size = value;
                OnPropertyChanged("Size");
                IncrementVisualAge();
            }
        }
    }



    /// <summary>
    /// Cone given by a center, a radius and a height; radius and height start at 1.0. No setter
    /// validates, so zero or negative values are stored unchanged.
    /// </summary>
    [NodeAttribute(DefaultReferenceTypes = "visual,scene")]
    public class ConeNode : GeometryNode, ICenterPosition
    {
        public ConeNode()
        {
        }

        public ConeNode(string name)
            : base(name)
        {
        }

        Vector3 m_center = new Vector3();
        [DefaultValueAttribute(typeof(Vector3),"0 0 0")]
        [PropertyAttribute]
        public Vector3 Center
        {
            get
            {
                return m_center;
            }
            set
            {
                m_center = value;
                OnPropertyChanged("Center");
                IncrementVisualAge();
            }
        }

        float m_radius = 1.0f;
        [DefaultValueAttribute(1.0f)]
        [PropertyAttribute]
        public float Radius
        {
            get
            {
                return m_radius;
            }
            set
            {
                m_radius = value;
                OnPropertyChanged("Radius");
                IncrementVisualAge();
            }
        }

        float m_height = 1.0f;
        [DefaultValueAttribute(1.0f)]
        [PropertyAttribute]
        public float Height
        {
            get
            {
                return m_height;
            }
            set
            {
                m_height = value;
                OnPropertyChanged("Height");
                IncrementVisualAge();
            }
        }
    }

    /// <summary>
    /// Cylinder with the same center, radius and height parameters as the cone, but with checks on
    /// Center and Radius.
    /// </summary>
    [IconAttribute("222kl3j.ico")]
    [NodeAttribute(DefaultReferenceTypes="visual,scene")]
    public class CylinderNode : GeometryNode, Jalnetia.Core.Visuals.ICenterPosition
    {
        public CylinderNode()
        {
        }
		
		public CylinderNode(string name) : base(name)
		{
		}

        Vector3 m_center = new Vector3();
        [PropertyAttribute]
        [DefaultValueAttribute(typeof(Vector3), "0 0 0")]
        public Vector3 Center
        {
            get
            {
                return m_center;
            }
            set
            {
                // Rejects null before anything is stored, so on failure the field, listeners and
                // visual age are all left untouched.
                if (value == null) {
                    throw new ArgumentNullException("value");
                }
                m_center = value;
                OnPropertyChanged("Center");
                IncrementVisualAge();
            }
        }
		
        float m_radius = 1.0f;
        [PropertyAttribute]
        [DefaultValueAttribute(1.0f)]
        public float Radius
        {
            get
            {
                return m_radius;
            }
            set
            {
                // Zero is accepted and -0.5 throws. NaN passes because the comparison NaN < 0 is
                // false.
                if (value < 0) {
                    throw new ArgumentOutOfRangeException("value", "Radius can't be negative.");
                }
                m_radius = value;
                OnPropertyChanged("Radius");
                IncrementVisualAge();
            }
        }

        float m_height = 1.0f;
        [DefaultValueAttribute(1.0f)]
        [PropertyAttribute]
        public float Height
        {
            get
            {
                return m_height;
            }
            // Unlike Radius, Height has no range check.
            set
            {
                m_height = value;
                OnPropertyChanged("Height");
                IncrementVisualAge();
            }
        }
    }

    [NodeAttribute(DefaultReferenceTypes="visual,scene")]
    public class SphereNode : GeometryNode
    {
        public SphereNode()
        {
        }

        public SphereNode(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Sphere radius, starting at 1.0. The setter enforces the lower bound of 0 itself,
        /// alongside the interval declared by the attribute.
        /// </summary>
        float m_radius = 1.0f;
        [PropertyAttribute]
        [AllowedFloatIntervalAttribute(0, float.PositiveInfinity, false, true)]
        [DefaultValueAttribute(1.0f)]
        [QuantityAttribute(PhysicalQuantity.Length)]
        public float Radius
        {
            get
            {
                return m_radius;
            }
            set
            {
                // A value of 0 is stored; any value below 0 throws before the field or the visual
                // age changes.
                if (value < 0) {
                    throw new ArgumentOutOfRangeException("value", "Radius must be greater or equal to 0.");
                }
                m_radius = value;
                OnPropertyChanged("Radius");
                IncrementVisualAge();
            }
        }
    }


    /// <summary>
    /// Height field described by a column count, a row count and an array of heights. The three are
    /// set independently, and no setter relates the array length to the row and column counts.
    /// </summary>
    [NodeAttribute(DefaultReferenceTypes = "visual,scene")]
    public class HeightFieldNode : GeometryNode
    {
        public HeightFieldNode()
        {
        }

        public HeightFieldNode(string name)
            : base(name)
        {
        }

        int m_numColumns;
        public int NumColumns
        {
            get
            {
                return m_numColumns;
            }
            set
            {
                m_numColumns = value;
                OnPropertyChanged("NumColumns");
                IncrementVisualAge();
            }
        }

        int m_numRows;
        public int NumRows
        {
            get
            {
                return m_numRows;
            }
            set
            {
                m_numRows = value;
                OnPropertyChanged("NumRows");
                IncrementVisualAge();
            }
        }

        float[] m_heightList;
        public float[] HeightList
        {
            get
            {
                return m_heightList;
            }
            // The array is stored by reference, so later writes to its elements raise no
            // notification and do not bump the visual age; assign a new array to signal a change.
            set
            {
                m_heightList = value;
                OnPropertyChanged("HeightList");
                IncrementVisualAge();
            }
        }
    }
}
