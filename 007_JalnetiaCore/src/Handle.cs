using System.Collections.Specialized;

namespace Jalnetia.Core {
    /// <summary>
    /// Handle is used identify objects scene-wide.
    /// </summary>
    /// <remarks>
    /// It is however still the objects responsibility to create a Handle and
    /// associate it with itself so that other objects can use that Handle to identify
    /// it.</remarks>
    [System.Serializable]
    [System.CLSCompliant(false)]
    public sealed class Handle : System.IComparable {
        // Last assigned handle per scene, used by the GenerateNewHandle
        // function. Kept per scene so that scene files can be loaded without
        // a running middleware instance.
        private static ListDictionary s_lastAssignedHandleTable = new ListDictionary();

        private uint m_id;

        /// <summary>
        /// Provides a NULL handle.
        /// </summary>
        public static Handle Null
        {
          // Each call returns a new instance with id 0. Because == compares ids, every such
          // instance equals every other.
          get { return new Handle(0); }
        }

        /// <summary>
        /// Public constructor. Use GenerateNewHandle to create new, valid IDs.
        /// </summary>
        public Handle(uint id) 
        { 
            m_id = id; 
        }

        /// <summary>
        /// Implementation of IComparable interface
        /// </summary>
        public int CompareTo( object obj ) 
        {
            if( obj is Handle )
            {
                Handle handle = ( Handle )obj;
                return m_id.CompareTo( handle.m_id );
            }
            
            throw new System.ArgumentException( "object is not a Handle" );
        }

        /// <summary>
        /// Equality operator overload
        /// </summary>
        public static bool operator ==( Handle id1, Handle id2 ) 
        {
          // A null operand equals only another null operand. Comparing a handle with null through
          // == returns false.
          if( object.ReferenceEquals( id1, null ) || object.ReferenceEquals( id2, null ) )
          {
            return object.ReferenceEquals( id1, id2 );
          }
          return id1.m_id == id2.m_id;
        }

        /// <summary>
        /// Inequality operator overload
        /// </summary>
        public static bool operator !=( Handle id1, Handle id2 ) 
        {
          return !( id1 == id2 );
        }

        /// <summary>
        /// Less than operator overload
        /// </summary>
        public static bool operator <( Handle id1, Handle id2 ) 
        {
          return id1.m_id < id2.m_id;
        }

        /// <summary>
        /// Greater than operator overload
        /// </summary>
        public static bool operator >( Handle id1, Handle id2 ) 
        {
          return id1.m_id > id2.m_id;
        }

        /// <summary>
        /// Object equals override
        /// </summary>
        public override bool Equals(object obj) 
        {
          if(obj == null) 
          {
            return false;
          }
          // The cast throws InvalidCastException when obj is not a Handle.
          return m_id == ((Handle)obj).m_id;
        }

        /// <summary>
        /// GetHashCodeAllows use in dictionary, where it's used as keys
        /// </summary>
        public override int GetHashCode() 
        {
            // Ids above int.MaxValue wrap to negative hash codes. The hash stays consistent with
            // Equals.
            return (int) m_id;
        }

        /// <summary>
        /// Generates a new, valid, Handle for an Object. Not to be used for object where
        /// application to middleware communication is used.
        /// </summary>
        /// <param name="thisScene"></param>
        /// <remarks>
        /// This method will construct a new valid Handle for any given object. It is
        /// currently used by a Scene derivate to create Handle:s for instances of Node.
        /// Any Handle can be converted to any Object reference using the
        /// Glue class.
        /// </remarks>
        public static Handle GenerateNewHandle(object thisScene) 
        {
            object lastHandle;
            uint lastHandleIndex;

            // The counter is kept per scene object and incremented under the table's lock.
            // Example: the first call for a scene gives 1 and the next gives 2, so 0 stays
            // reserved for Null.
            lock(s_lastAssignedHandleTable.SyncRoot)
            {
                // Get last assigned for objects _scene..
                lastHandle =  s_lastAssignedHandleTable[thisScene];
                if (lastHandle!=null) {
                    // ok, count up..
                    lastHandleIndex = (uint) lastHandle;
                    lastHandleIndex++;
                } else  {
                    // first time, init to 1
                    lastHandleIndex=1;
                }
                s_lastAssignedHandleTable[thisScene] = lastHandleIndex;

                return new Handle(lastHandleIndex);
            }
        }

        /// <summary>
        /// Property to Access the numerical ID of the Handle
        /// </summary>
        public uint ID
        {
          get { return m_id; }
        }
    }
}
