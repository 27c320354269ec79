/*
 * Defines a switch group, a level-of-detail group and a node that refers to an external visual by
 * file name. Each setter stores its value and bumps the visual age. The switch and level-of-detail
 * setters also raise a property-changed notification.
 */
namespace Jalnetia.Core.Visuals
{
    using System;

    using SMath = System.Math;
    using Jalnetia.Math;
    using Jalnetia.Graphics;

    /// <summary>
    /// Group node whose integer Value defaults to 0 and is stored without any range check against
    /// the number of children.
    /// </summary>
    public class SwitchNode : GroupNode
    {
        public SwitchNode()
        {
        }

        public SwitchNode(string name)
            : base(name)
        {
        }

        int		m_value = 0;
        [PropertyAttribute]
        public int Value
        {
            get
            {
                return m_value;
            }
            set
            {
                m_value = value;
                OnPropertyChanged("Value");
                IncrementVisualAge();
            }
        }
    }


    public class LevelOfDetailNode : GroupNode
    {
        public LevelOfDetailNode()
        {
        }

        public LevelOfDetailNode(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Null until assigned. The array is held by reference, so changing its elements afterwards
        /// does not bump the visual age.
        /// </summary>
        float[] m_rangeList = null;
        [PropertyAttribute]
        public float[] RangeList
        {
            get
            {
                return m_rangeList;
            }
            set
            {
                m_rangeList = value;
                OnPropertyChanged("RangeList");
                IncrementVisualAge();
            }
        }
            
    }





    public class ExternalVisualNode : VisualNode
    {
        public ExternalVisualNode()
        {
        }

        public ExternalVisualNode(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Unlike the other constructors here, this one bumps the visual age, because it sets a
        /// file name at construction.
        /// </summary>
        public ExternalVisualNode(string name, String fileName)
            : base(name)
        {
            m_filename = fileName;
            IncrementVisualAge();
        }

        string m_filename;
        [PropertyAttribute]
        public string FileName
        {
            get
            {
                return m_filename;
            }
            // Only the visual age is bumped here, and that happens before the field changes; no
            // property-changed notification is raised.
            set
            {
                IncrementVisualAge();
                m_filename = value;
            }
        }
    }



}
