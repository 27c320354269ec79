using System.Collections.Generic;

using Jalnetia.Graphics;
using Jalnetia.Math;
namespace Jalnetia.Core.Overlay {
	// Used to compare Reference object needed to Sort
	// based on their "priority" values
	// returning 0 means that there is no need to change the order of t1 and t2
	// returning -1 means that previous to t2 we should have t1 (t1p < t2p)
	// returning 1 means that previous to t1 we should have t2 (t1p > t2p)
	class TriggableReferenceComparer : IComparer<Reference>
	{
		public int Compare(Reference x, Reference y)
		{
			// Orders by ascending SlotId; both targets must implement ITriggable, otherwise the
			// cast gives null and the access throws.
			if ( (x.Target as ITriggable).SlotId < (y.Target as ITriggable).SlotId ) {
				return -1;
			} else if ( (x.Target as ITriggable).SlotId > (y.Target as ITriggable).SlotId ) {
				return 1;
			} else return 0;
		} // ICompare.Compare
	}
} // namespace Jalnetia.Core.Overlay
