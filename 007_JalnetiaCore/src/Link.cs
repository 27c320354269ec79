using System;
using System.Xml.Serialization;

namespace Jalnetia.Core
{
	/// <summary>
	/// An Link is a structure for a link (non-parental on-to-one relation) between two nodes in a scene graph.
	/// </summary>
	public class Link
	{
        private Node m_sourceNode;
        private string m_sourceProperty;
        private int m_sourcePropertyId;
		private Reference m_reference;

		public Link()
		{
		}

		/// <summary>
		/// Public constructor.
		/// </summary>
        /// <param name="sourceNode">The node holding the reference property that is the source.</param>
		/// <param name="sourceProperty">Name of the Reference typed property in the source node to connect.</param>
		/// <param name="theRef">The Reference object to connect to.</param>
		public Link(Node sourceNode, string sourceProperty, Reference theRef) 
        {
            // The source node is required because the property id or name is resolved from it
            // right away.
            if (sourceNode == null)
            {
                throw new ArgumentNullException("sourceNode");
            }
            m_sourceNode = sourceNode;
            m_sourceProperty = sourceProperty;
            // The lookup passes true; if the property does not exist, the result decides whether
            // this line throws.
            m_sourcePropertyId = sourceNode.GetPropertyInfoByName(sourceProperty, true).Id;
            m_reference = theRef;
		}

        /// <summary>
        /// Public constructor.
        /// </summary>
        /// <param name="sourceNode">The node holding the reference property that is the source.</param>
        /// <param name="sourcePropertyId">Id of the Reference typed property in the source node to connect.</param>
        /// <param name="theRef">The Reference object to connect to.</param>
        public Link(Node sourceNode, int sourcePropertyId, Reference theRef)
        {
            if (sourceNode == null)
            {
                throw new ArgumentNullException("sourceNode");
            }
            m_sourceNode = sourceNode;
            // The name and the id are both stored, so either overload yields a Link with
            // SourceProperty and SourcePropertyId set.
            m_sourceProperty = sourceNode.GetPropertyInfoById(sourcePropertyId, true).PropertyName;
            m_sourcePropertyId = sourcePropertyId;
            m_reference = theRef;
        }

        /// <summary>
        /// Node that holds the property that is the link.
        /// </summary>
        public Node SourceNode
        {
            get { return m_sourceNode; }
        }

        /// <summary>
        /// The name of the property that holds the link.
        /// </summary>
        /// <remarks>
        /// The source property can not move. The Reference instance can be replaced but
        /// not the property as such. This is to guarantee that the string always points
        /// to the correct property.
        /// </remarks>
        public string SourceProperty
        {
            get { return m_sourceProperty; }
        }

        /// <summary>
        /// Property id of the SourceProperty.
        /// </summary>
        public int SourcePropertyId
        {
            get { return m_sourcePropertyId; }
        }

		/// <summary>
		/// The Reference pointed to by the source node.
		/// </summary>
		public Reference Target
		{
            get { return m_reference;  }
		}

        /// <summary>
        /// The node(s) target by the Reference.
        /// </summary>
        /// <remarks>
        /// The Node cast is performed for convenience purposes. Links are never allowed to
        /// contain other types than Node and Scene objects.This syntactic sugar is simply a 
        /// convenient way of retrieving Node objects.
        /// </remarks>
        public Node TargetNode
        {
            // The cast throws InvalidCastException if the target is not a Node, and a null
            // reference throws NullReferenceException.
            get { return (Node)m_reference.Target; }
        }
    }

}
