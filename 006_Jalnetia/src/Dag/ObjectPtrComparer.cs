using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Jalnetia.Dag
{
    /// <summary>
    /// Compares objects by reference, ignoring any Equals or GetHashCode override.
    /// </summary>
    public class ObjectPtrComparer : IEqualityComparer<object>
    {
        public new bool Equals(object x, object y)
        {
            return ReferenceEquals(x, y);
        }

        public int GetHashCode(object obj)
        {
            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}
