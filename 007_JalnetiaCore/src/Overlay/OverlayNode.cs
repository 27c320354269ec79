/*
 * Base for overlay nodes: it owns the shared layout and display properties (position, size and its
 * bounds, visibility, enablement, axis modes, z order) and walks its overlay subtree to restamp z
 * order and run each node's own work. Subclasses implement SubUpdate, and a root such as
 * ScreenNode calls the protected Update each tick, which hands out depth-based z values from one
 * static counter. Property changes raise the visual age, except a z order write that leaves the
 * value unchanged.
 */
using System;
using System.Security.Permissions;
using System.Runtime.Serialization.Formatters.Binary;


using Jalnetia.Math;
using Jalnetia.Graphics;

using Jalnetia.Core;
using Jalnetia.Core.Rendering;

namespace Jalnetia.Core.Overlay
{
	[ NodeAttribute() ]
	public abstract class OverlayNode : GroupNode
	{
		public const string DefaultFont = "lucon.ttf";
		
		private SimpleProperty<bool>       myAbsoluteX;
		private SimpleProperty<bool>       myAbsoluteY;
		private SimpleProperty<bool>       myEnabledFlag;
		private SimpleProperty<bool>       myVisibleFlag;
		private SimpleProperty<Vector2>    myPosition;
		private SimpleProperty<Vector2>    mySize;
		private SimpleProperty<Vector2>    myMinSize;
		private SimpleProperty<Vector2>    myMaxSize;
		private SimpleProperty<Single>     myZOrder;
		/// <summary>
		/// Z order held just before Update restamps it, so OnPropertyChanged can tell a real change
		/// from a rewrite of the same value.
		/// </summary>
		private Single                     myOldZOrder;
		/// <summary>
		/// Shared by every overlay node; during a walk it equals the z value for the current depth,
		/// starting at -100.
		/// </summary>
		protected static Single            ourZOrderCounter = -100;
		
		protected OverlayNode() { Init(); }
		protected OverlayNode( String aName ) : base( aName ) { Init(); }
		
		[ PropertyAttribute() ]
		public virtual SimpleProperty<bool> Enabled {
			get { return myEnabledFlag; }
		}
		[ PropertyAttribute() ]
		public virtual SimpleProperty<bool> Visible {
			get { return myVisibleFlag; }
		}
		[ PropertyAttribute() ]
		public virtual SimpleProperty<Vector2> Position {
			get { return myPosition; }
		}
		[ PropertyAttribute() ]
		public virtual SimpleProperty<Vector2> Size {
			get { return mySize; }
		}
		[ PropertyAttribute() ]
		public virtual SimpleProperty<Vector2> MaxSize {
			get { return myMaxSize; }
		}
		[ PropertyAttribute() ]
		public virtual SimpleProperty<Vector2> MinSize {
			get { return myMinSize; }
		}
		[ PropertyAttribute() ]
		public virtual SimpleProperty<bool> AbsoluteXAxisCoordinates {
			get { return myAbsoluteX; }
		}
		[ PropertyAttribute() ]
		public virtual SimpleProperty<bool> AbsoluteYAxisCoordinates {
			get { return myAbsoluteY; }
		}
		[ PropertyAttribute() ]
		public virtual SimpleProperty<Single> ZOrder {
			get { return myZOrder; }
		}
		
		/// <summary>
		/// Per-node work that Update runs after this node's z order is set and before its children
		/// are visited.
		/// </summary>
		internal abstract void SubUpdate ();
		
		/* BEGIN Overloaded methods for ObserveProperty */
		protected override void OnPropertyChanged( NodePropertyChangedEventArgs e ) {
			base.OnPropertyChanged( e );
			// Every change except z order bumps the visual age; z order bumps it only when it
			// differs from the value saved in Update, so a tick that restamps the same value
			// leaves the age alone.
			if ( e.PropertyName != "ZOrder" ) {
				IncrementVisualAge();
			} else {
				if ( myOldZOrder != ZOrder.Value ) {
					IncrementVisualAge();
				}
			}
		}
		/* END Overloaded methods for ObserveProperty */
		
		private void Init() {
			myAbsoluteX = new SimpleProperty<bool>( this, "AbsoluteXAxisCoordinates" );
			myAbsoluteX.Value = false;
			myAbsoluteY = new SimpleProperty<bool>( this, "AbsoluteYAxisCoordinates" );
			myAbsoluteY.Value = false;
			myVisibleFlag = new SimpleProperty<bool>( this, "Visible" );
			myVisibleFlag.Value = true;
			myEnabledFlag = new SimpleProperty<bool>( this, "Enabled" );
			myEnabledFlag.Value = true;
			myPosition = new SimpleProperty<Vector2>( this, "Position" );
			myPosition.Value = Vector2.Zero;
			mySize = new SimpleProperty<Vector2>( this, "Size" );
			mySize.Value = Vector2.Zero;
			myMinSize = new SimpleProperty<Vector2>( this, "MinSize" );
			myMinSize.Value = Vector2.Zero;
			myMaxSize = new SimpleProperty<Vector2>( this, "MaxSize" );
			myMaxSize.Value = Vector2.Zero;
			myZOrder = new SimpleProperty<Single>( this, "ZOrder" );
			myZOrder.Value = -100;
		}
		
		/// <summary>
		/// Walks this node and its overlay children depth first. Example with the counter at -100:
		/// this node gets -100, each overlay child -99, each grandchild -98, so siblings share a
		/// value; the final decrement returns the counter to -100 for the next walk.
		/// </summary>
		protected void Update() {
			OverlayNode node = null;
			myOldZOrder = ZOrder.Value;
			ZOrder.Value = ourZOrderCounter;
			SubUpdate();
			ourZOrderCounter++;
			foreach ( Reference noderef in Children ) {
				// Children whose target is not an OverlayNode are skipped, and so is everything
				// below them.
				if ( noderef.Target is OverlayNode ) {
					node = (OverlayNode) noderef.Target;
					if ( node != null ) {
						node.Update();
					}
				}
			}
			ourZOrderCounter--;
		}
		
		bool disposed = false;
		
		/// <summary>
		/// Protected implementation of Dispose pattern.
		/// </summary>
		/// <param name="disposing">
		/// If true, it is a call from Dispose();
		/// </param>
		protected override void Dispose(bool disposing) {
			if (!disposed) {
				disposed = true;
			}
			base.Dispose(disposing);
		}
	}
}
