using System;
using System.Collections.Generic;

using Jalnetia.Core.EventSystem;
using Jalnetia.Core.Visuals;
using Jalnetia.IO;

namespace Jalnetia.Core
{
   /// <summary>
   /// Groups children nodes together so that it is possible to act on them as a single node.
   /// </summary>
	  [Node(DefaultReferenceTypes = "visual,scene")]
	  [System.Xml.Serialization.XmlType(Namespace = "http://schemas.vendor.example/jalnetia")]
	  public class GroupNode : VisualNode
	  {
		 /// <summary>
		 /// Created in both constructors, so Children is never null after construction.
		 /// </summary>
		 private Jalnetia.Core.ReferenceListProperty m_children;

		 /// <summary>
		 /// Creates a GroupNode instance.
		 /// </summary>
		 public GroupNode()
		 {
			 m_children = new ReferenceListProperty(this, "Children");
		 }

		 /// <summary>
		 /// Creates a GroupNode instance with the given name.
		 /// </summary>
		 /// <param name="name">Name of this instance.</param>
		 public GroupNode(string name)
			: base(name)
		 {
			 m_children = new ReferenceListProperty(this, "Children");
		 }

        [Property]
        public Jalnetia.Core.ReferenceListProperty Children
        {
            get { return m_children; }
        }

		 /// <summary>
		 /// Changes to the children list raise a "Children" notification and bump the visual age
		 /// before the base handler runs; other properties go straight to the base.
		 /// </summary>
		 protected override void OnPropertyChanged(Jalnetia.Core.NodePropertyChangedEventArgs e)
		 {
			 if (e.Property == m_children)
			 {
				 OnPropertyChanged("Children");
                 IncrementVisualAge();
			 }
			 
			 base.OnPropertyChanged(e);
		 }

        /// <summary>
        /// Adds the given node as a child to this group.
        /// </summary>
		 public void AddChild(Node newChild)
		 {
			 // Children are always added with both Scene and Visual reference types, which
			 // Validate later checks for through IsScene.
			 Children.Add(new Core.NodeReferenceValue( newChild , new Core.ReferenceType[]{Core.ReferenceType.Scene, Core.ReferenceType.Visual}));
		 }

       /// <summary>
       /// Accepts a visitor, which is called upon to apply the appropriate operations on this node and it's subtree.
       /// </summary>
       /// <param name="visitor">A <see cref="NodeVisitor"/> which can manipulate a nodegraph.</param>
        /// <remarks>See VisitorPattern on how this method acts.</remarks>
		 public override void Accept(NodeVisitor visitor)
		 {
			 // The node is on the visitor's path only for the duration of Apply; the pop must
			 // follow even though Apply may visit the subtree.
			 visitor.PushOntoNodePath(this);
			 visitor.Apply(this);
             visitor.PopFromNodePath();
		 }

       /// <summary>
       /// Validates that the node is in a valid state.
       /// </summary>
       /// <param name="validateFlags">Flags used to control the validation process.</param>
       /// <returns>ValidationResult that contains the result of the validation.</returns>
       public override ValidationResult Validate(ValidateTypes validateFlags)
       {
          // Any child reference that is not a scene reference yields one error per offending
          // index; an empty list yields none.
          ValidationResult result = base.Validate(validateFlags);
          if ((validateFlags & ValidateTypes.ReferenceProperties) != 0)
          {
             for (int i = 0; i < Children.Count; ++i)
             {
                if (!Children[i].IsScene())
                   result.AddValidationError(
                      new ValidationError(this, ValidateTypes.ReferenceProperties,
                      "Children property contains a non property reference at index " + i + ".")
                      );
             }
          }
          return result;
       }
   } // class GroupNode

   /// <summary>
   /// The root node of a graph. Should be derived from if you require a special root node.
   /// </summary>
   [Node]
   public class RootNode : GroupNode
   {
      /// <summary>
      /// Only the parameterless constructor installs the min combiner; the named constructor keeps
      /// whatever the base sets.
      /// </summary>
      internal RootNode()
         : base()
      {
         RunStateDependencies.RunStateCombiner = new Jalnetia.RunStateSystem.MinRunStateCombiner();
      }

     /// <summary>
     /// Creates a RootNode instance.
     /// </summary>
      internal RootNode(string name)
         : base(name)
      {
      }
   } // class RootNode

   /// <summary>
   /// Combines child run states into the lowest one, so the node runs only when every entity runs.
   /// </summary>
   internal class NodeMinRunStateCombiner : Jalnetia.RunStateSystem.IRunStateCombiner
   {
      private Node node;

      public NodeMinRunStateCombiner(Node node)
      {
         this.node = node;
      }

      public Jalnetia.RunStateSystem.RunState Combine(IEnumerable<Jalnetia.RunStateSystem.IRunState> entities)
      {
         // A node with no scene parent reports Stopped regardless of the entities.
         if (node.HasSceneParent() == false)
         {
            // This node is not connected to any scenegraph, so leave it in an unitialized state.
            return Jalnetia.RunStateSystem.RunState.Stopped;
         }

         // Start with the max possible value
         Jalnetia.RunStateSystem.RunState minRunState = Jalnetia.RunStateSystem.RunState.Started;
         // Starting at Started means an empty sequence yields Started for a connected node.
         foreach (Jalnetia.RunStateSystem.IRunState state in entities)
         {
            minRunState = Jalnetia.RunStateSystem.RunStateUtils.Min(minRunState, state.CurrentRunState);
         }

         return minRunState;
      }
   }

   /// <summary>
   /// Combines child run states into the highest one, so one running entity is enough.
   /// </summary>
   internal class NodeMaxRunStateCombiner : Jalnetia.RunStateSystem.IRunStateCombiner
   {
      private Node node;

      public NodeMaxRunStateCombiner(Node node)
      {
         this.node = node;
      }
      public Jalnetia.RunStateSystem.RunState Combine(IEnumerable<Jalnetia.RunStateSystem.IRunState> entities)
      {
         if (node.HasSceneParent() == false)
         {
            // This node is not connected to any scenegraph, so leave it in an unitialized state.
            return Jalnetia.RunStateSystem.RunState.Stopped;
         }

         // Start with the lowest state.
         Jalnetia.RunStateSystem.RunState maxRunState = Jalnetia.RunStateSystem.RunState.Stopped;
         // Starting at Stopped means an empty sequence yields Stopped.
         foreach (Jalnetia.RunStateSystem.IRunState state in entities)
         {
            maxRunState = Jalnetia.RunStateSystem.RunStateUtils.Max(maxRunState, state.CurrentRunState);
         }

         return maxRunState;
      }

   }

}
