using System;

using Jalnetia.Core;
using Jalnetia.Core.Visuals;
using Jalnetia.IO;
using Jalnetia.Timing;

namespace Jalnetia.Core
{
   /// <summary>
   /// Hides or shows Item instances parented as children within this Node. 
   /// </summary>
   /// <remarks>
   /// This node causes the items parented as children to be hidden or shown. This Node also issues
   /// selection events.
   /// </remarks>
   [System.Xml.Serialization.XmlType(Namespace = "http://schemas.vendor.example/jalnetia")]
   public abstract class Item : Node
   {
      /// <summary>
      /// VisibilityChanged carries the new value; Shown or Hidden follows it, and each fires on
      /// every set even when the value is unchanged.
      /// </summary>
      public event EventHandler<RouteEvent> VisibilityChanged;
      public event EventHandler<RouteEvent> Hidden;
      public event EventHandler<RouteEvent> Shown;

      private bool m_visible = true;

      protected Item() : base()
      {
      }

      protected Item(string name) : base(name)
      {
      }

      [System.Xml.Serialization.XmlAttribute]
      [Property]
      public bool Visible 
      {
          get 
          {
              return m_visible;
          }
          set 
          {
              m_visible = value;
              if (VisibilityChanged != null)
                  VisibilityChanged(this, new RouteEvent(m_visible));
              if (m_visible)
              {
                  if (Shown != null)
                      Shown(this, new RouteEvent());
              }
              else if (Hidden != null)
                  Hidden(this, new RouteEvent());
          }
      }
   } // class Item

    
} // namespace Jalnetia.Core
