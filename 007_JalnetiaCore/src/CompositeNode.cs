/*
 * Gives a node its own inner Scene, which each constructor creates with this node as its owner,
 * and forwards RealNode and NodeType to a chosen inner node. The InnerNode setter accepts null or
 * a node whose Scene is that inner scene, and throws ArgumentException for anything else. Until an
 * inner node is set, NodeType reports typeof(Node).
 */
using System;

using Jalnetia.Core.Visuals;

namespace Jalnetia.Core
{
   /// <summary>
   /// Denotes that the node is a composite composed by other nodes.
   /// </summary>
 	  [Node(DefaultReferenceTypes = "visual,scene")]
	  public abstract class CompositeNode : Node
	  {
		 private Scene m_scene;
		 private Node m_innerNode;


		 protected CompositeNode()
			: base()
		 {
			m_scene = new Scene(this);
		 }

		 protected CompositeNode(string name)
			: base(name)
		 {
			 m_scene = new Scene(this);
		 }

		 protected Scene InnerScene
		 {
			 get { return m_scene; }
		 }

         /// <summary>
         /// For internal use only.
         /// </summary>
         internal Scene GetInnerScene()
         {
            return m_scene;
         }

		 public virtual Node InnerNode
		 {
			 get { return m_innerNode; }
			 set {
				 if (value != null && value.Scene != m_scene)
				 {
					 throw new ArgumentException("InnerNode is not member of the inner scene.");
				 }
				 m_innerNode = value;
			 }
		 }

		 public override Node RealNode
		 {
			 get
			 {
				 if (m_innerNode != null)
				 {
					 // If the inner node is itself a CompositeNode, this recurses into that node's
					 // own inner node.
					 return m_innerNode.RealNode;
				 }
				 // Unlike NodeType, this has no fallback, so reading RealNode before InnerNode is
				 // set throws.
				 throw new InvalidOperationException("No inner node is defined.");
			 }
		 }
		 public override Type NodeType
		 {
			 get
			 {
				 if (m_innerNode != null)
				 {
					 return m_innerNode.NodeType;
				 }
				 return typeof(Node);
			 }
		 }
	  }

}
