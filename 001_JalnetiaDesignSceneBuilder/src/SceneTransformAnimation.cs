using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Jalnetia.Design.SceneBuilder
{
    /// <summary>
    /// Named keyframe animation of transforms for the object at ParentObject.
    /// </summary>
    [Guid("179B1104-FDE2-3B6C-A818-31FE3EF9D854")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SceneTransformAnimation
    {
        [System.Runtime.InteropServices.ComVisible(true)]
        public enum LoopType
        {
            OFF = 0,    //!< The animation plays once from first to last key, then holds the value of the last key
            CYCLIC = 1,    //!< The animation plays in a loop from fist to last key. After the last key it jumps to the first one again and immediately starts from there
            SWING = 2     //!< The animation plays in a loop from first to last key, then from last to first key again
        }

        private String name;
        private LoopType loopMode;
        private SceneHierarchy parentObject;

        /// <summary>
        /// The keys are kept in insertion order and are not sorted by time here, so add them in
        /// time order.
        /// </summary>
        List<SceneTransformKey> keys = new List<SceneTransformKey>();


        // constructors
        public SceneTransformAnimation()
        { }


        // Accessor Methods
        #region Public Properties

        public String Name { get { return name; } set { name = value; } }

        public LoopType LoopMode { get { return loopMode; } set { loopMode = value; } }

        public SceneHierarchy ParentObject { get { return parentObject; } set { parentObject = value; } }

        public int GetTransformKeyCount() { return keys.Count; }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for an index outside 0 to count minus 1.
        /// </summary>
        public SceneTransformKey GetTransformKey(int index) { return keys[index]; }


        #endregion

        /// <summary>
        /// Replaces an existing key only; it cannot append past the end.
        /// </summary>
        public void SetTransformKey(int index, SceneTransformKey key)
        {
            keys[index] = key;
        }

        public void AddTransformKey(SceneTransformKey key)
        {
            keys.Add(key);
        }

        public void RemoveAllTransformKey()
        {
            keys.Clear();
        }

    }

}
