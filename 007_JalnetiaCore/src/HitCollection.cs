using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Jalnetia.Timing;
using Jalnetia.Math;

namespace Jalnetia.Core {
    /// <summary>
    /// Collection of Hit instances.
    /// </summary>
    /// <typeparam name="T">The type of Node stored in each Hit instance.</typeparam>
    /// <remarks>
    /// Use the GetHits method found in Viewport and Window, or simply
    /// the IGetHits interface.
    /// </remarks>
    [Serializable]
    public class HitCollection<T> : ReadOnlyCollection<Hit<T>> {
        public HitCollection() : base(new List<Hit<T>>()) {}
        /// <summary>
        /// The given list is wrapped rather than copied, so later changes to it show through this
        /// collection.
        /// </summary>
        public HitCollection(IList<Hit<T>> hitlist) : base(hitlist) {}
    }
}
