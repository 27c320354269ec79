#region Using Directives

using System;

#endregion //Using Directives

namespace Jalnetia.Core.Navigation
{
    #region CycleNavModeEventArgs

    /// <summary>
    /// This class represents a request to cycle the navigation mode.
    /// </summary>
    [Serializable]
    public class CycleNavModeEventArgs : EventArgs
    {
        //------------------------------------------------------
        //
        // CycleNavModeEventArgs Members
        //
        //------------------------------------------------------

        #region CycleNavModeEventArgs Member Variables

        private Mode myNavMode;

        #endregion CycleNavModeEventArgs Member Variables

        #region Construction

        //------------------------------------------------------
        // CycleNavModeEventArgs Constructor
        //
        /// <summary>
        /// Initializes an instance of the CycleNavModeEventArgs class.
        /// </summary>
        /// <param name="aNavMode">The navigation mode to cycle to.</param>
        //
        //------------------------------------------------------
        public CycleNavModeEventArgs(Mode aNavMode)
        {
            // The mode is stored as given without validation.
            myNavMode = aNavMode;
        }

        //------------------------------------------------------
        // CycleNavModeEventArgs Constructor
        //
        /// <summary>
        /// Copy Construction
        /// </summary>
        /// <param name="e">event argument instance to source from</param>
        //
        //------------------------------------------------------
        public CycleNavModeEventArgs( CycleNavModeEventArgs e )
        {
            // A null source is rejected before its field is read, which would otherwise fail with
            // a less clear exception.
            if ( e == null ) throw new ArgumentNullException( "e" );
            // Copies the private field directly, so the copy holds the same mode without going
            // through the property setter.
            this.myNavMode = e.myNavMode;
        }

        #endregion //Construction

        #region CycleNavModeEventArgs Public Properties

        //------------------------------------------------------
        //
        // CycleNavModeEventArgs Public Properties
        // 
        //------------------------------------------------------

        #region NavigationMode

        /// <summary>
        /// Returns the cycled mode.
        /// </summary>
        public Mode NavigationMode
        {
            get { return this.myNavMode; }
            set { this.myNavMode = value; }
        }

        #endregion //NavigationMode

        #endregion //CycleNavModeEventArgs Public Properties
    }

    #endregion // CycleNavModeEventArgs
}
