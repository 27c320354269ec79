/*
 * Stacks TriggerBarNode children in rows inside a transparent panel at a fixed bottom position.
 * Sync makes the panel 1000 wide and 50 tall per child, gives each child a row, then calls the
 * child's own Sync so it records that size. Sync runs once at construction and again whenever
 * ContainerPosition or Children changes. Every child must be a TriggerBarNode, or the cast in Sync
 * throws InvalidCastException.
 */
using System;

using Jalnetia.Core;
using Jalnetia.Core.Overlay;
using Jalnetia.Math;
using Jalnetia.Graphics;

namespace Jalnetia.Core.Overlay
{
    [Node]
    public class TriggerBarContainerNode : PanelNode
    {
        private SimpleProperty<TriggerBarContainerPosition> myContainerPosition = null;

        public TriggerBarContainerNode()
        {
            Init();
        }

        public TriggerBarContainerNode( string aName )
            : base( aName )
        {
            Init();
        }

        private void Init()
        {
            myContainerPosition = new SimpleProperty< TriggerBarContainerPosition >( this, "ContainerPosition" );
            myContainerPosition.Value = TriggerBarContainerPosition.Bottom;

            Color.Value = new ColorRGBA( 0f, 0f, 0f, 0f );
            MouseoverColor.Value = new ColorRGBA( 0f, 0f, 0f, 0f );

            AbsoluteXAxisCoordinates.Value = true;
            AbsoluteYAxisCoordinates.Value = true;

            // Lays out whatever children already exist, so the panel size matches Children.Count
            // from the start.
            Sync();
        }

        protected override bool OnStart()
        {
            return base.OnStart();
        }

        protected void Sync()
        {
            int totalChildren = Children.Count;
            int iChild = 0;
            switch ( ContainerPosition.Value )
            {
                case TriggerBarContainerPosition.Bottom:
                    Position.Value = new Vector2( 0, 8 );
                    Size.Value = new Vector2( 1000, 50 * totalChildren );
                    break;
                case TriggerBarContainerPosition.Top:
                    // Only Bottom has a layout; choosing Top makes every Sync throw, including the
                    // one that setting the property triggers.
                    throw new System.NotSupportedException( "Top container position is not supported" );
            }

            // Rows are 50 apart, and child i gets y = (n - i - 1) * 50 and height (n - i) * 50.
            // Example with n = 3: child 0 gets y 100 and height 150, child 1 gets y 50 and height
            // 100, and child 2 gets y 0 and height 50.
            foreach ( Reference v in Children )
            {
                ( ( TriggerBarNode )v.Target ).Position.Value = new Vector2( 8, ( totalChildren * 50 ) - ( ( iChild + 1 ) * 50 ) );
                ( ( TriggerBarNode )v.Target ).Size.Value = new Vector2( 992, ( ( totalChildren * 50 ) - ( ( iChild + 1 ) * 50 ) ) + 50 );
                ( ( TriggerBarNode )v.Target ).Sync();
                iChild++;
            }
        }

        protected override void OnPropertyChanged( NodePropertyChangedEventArgs e )
        {
            // Re-lays out before the base handler runs, so other listeners already see the new
            // sizes.
            if ( e.PropertyName == "ContainerPosition" || e.PropertyName == "Children" )
            {
                Sync();
            }
            base.OnPropertyChanged( e );
        }

        public SimpleProperty<TriggerBarContainerPosition> ContainerPosition
        {
            get
            {
                return myContainerPosition;
            }
        }
    }
}
