using System;

using System.CodeDom;

using Jalnetia.IO;

namespace Jalnetia.Core.Visuals
{
   /// <summary>
   /// Represents a visual node type. A visual node is one that can be activated in a visitor pattern (derived
   /// from <see cref="Node"/>) and contins visual cues.
   /// </summary>
	public abstract class VisualNode : Node, IVisual
	{
      /// <summary>
      /// Starts at 1 rather than 0, so a freshly built node already differs from an age of 0.
      /// </summary>
      private uint m_visualAge = 1;
      /// <summary>
      /// Constructs an instance of <see cref="VisualNode"/>.
      /// </summary>
      protected VisualNode() 
      {
      }

      /// <summary>
      /// Constructs an instance of <see cref="VisualNode"/> with the given name.
      /// </summary>
      protected VisualNode(string name)
         : base(name)
      { 
      }

      /// <summary>
      /// Access to visual age.
      /// </summary>
      [CLSCompliant(false)]
      public uint VisualAge
      {
         get { lock (this) { return m_visualAge; } }
      }

       /// <summary>
       /// Increments without taking the lock, unlike IncrementVisualAge, and forwards the bump to
       /// the owning scene so scene-level age moves whenever this node's age does.
       /// </summary>
       internal void InternalIncrementVisualAge()
       {
           m_visualAge++;
           if (this.Scene != null)
           {
               this.Scene.InternalIncrementVisualAge();
           }
       }

       /// <summary>
       /// Bumps this node's age under its own lock and propagates to the scene; the scene's
       /// increment is called while this lock is held.
       /// </summary>
       protected void IncrementVisualAge()
       {
           lock (this)
           {
               m_visualAge++;

               Scene scene = Scene;
               if (scene != null)
               {
                   this.Scene.InternalIncrementVisualAge();
               }
           }
       }

       /// <summary>
       /// Only notifications from VisibilityNode or ManagedNode targets count as visual changes;
       /// other references pass straight to the base.
       /// </summary>
       protected override void OnPropertyNotify(string property, Reference r, object message)
       {
           if (r.Target is VisibilityNode || r.Target is ManagedNode)
           {
               this.InternalIncrementVisualAge();
           }

           base.OnPropertyNotify(property, r, message);
       }

       /// <summary>
       /// A child added through a property reference of a visual kind counts as a visual change;
       /// non-property references never bump the age.
       /// </summary>
       protected override void OnSceneChildAdded(string propertyName, Reference r)
       {
           if (r.IsProperty())
           {
               if (r.Target is VisibilityNode || r.Target is ManagedNode)
               {
                   this.InternalIncrementVisualAge();
               }
           }
           base.OnSceneChildAdded(propertyName, r);
       }

       /// <summary>
       /// Mirrors OnSceneChildAdded so removing such a child also bumps the age.
       /// </summary>
       protected override void OnSceneChildRemoved(string propertyName, Reference r)
       {
           if (r.IsProperty())
           {
               if (r.Target is VisibilityNode || r.Target is ManagedNode)
               {
                   this.InternalIncrementVisualAge();
               }
           }
           base.OnSceneChildRemoved (propertyName, r);
       }
   } // class VisualNode
} // namespace Jalnetia.Core.Visuals
