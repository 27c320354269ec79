using System;

namespace Jalnetia.Core.Navigation
{
    /// <summary>
    /// Serializable so the arguments can be copied across a remoting boundary.
    /// </summary>
    [Serializable]
    public class NavigationEventArgs : EventArgs
    {
        #region Class Members
        /// <summary>
        /// The Transform of a navigation node.
        /// </summary>
        private Jalnetia.Math.Transform myTransform;
        /// <summary>
        /// The id of a navigation node.
        /// </summary>
        private int myId;
        #endregion

        #region Construction
        //------------------------------------------------------
        // NavigationEventArgs Constructor
        //
        /// <summary>
        /// Initializes an instance of the NavigationEventArgs class.
        /// </summary>
        /// <param name="aTransform">The transform of a navigation node.</param>
        //
        //------------------------------------------------------
        public NavigationEventArgs(Jalnetia.Math.Transform aTransform)
        {
            // Id is not set here and stays zero until assigned.
            this.myTransform = aTransform;
        }
        #endregion //Construction

        #region Class Members Properties
        //------------------------------------------------------
        //
        // Class Properties
        //
        //------------------------------------------------------

        /// <summary>
        /// Transform of a navigation node.
        /// </summary>
        public Jalnetia.Math.Transform Transform
        {
            get { return myTransform; }
            // The transform is stored by reference, so a handler that changes it affects the
            // sender's object.
            set { myTransform = value; }
        }

        /// <summary>
        /// Id of a navigation node.
        /// </summary>
        public int Id
        {
            get { return myId; }
            set { myId = value; }
        }
        #endregion //Class Members Properties
    }
}
