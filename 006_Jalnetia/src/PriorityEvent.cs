using System;
using System.Collections.Generic;

namespace Jalnetia
{
    /// <summary>
    /// Wraps a PriorityEventHandler so += and -= reach the shared handler list. The operators
    /// change this instance and return it, so the event field keeps the same object.
    /// </summary>
    [Serializable]
    public class PriorityEvent
    {
        PriorityEventHandler eh;

        public PriorityEvent(PriorityEventHandler eh)
        {
            this.eh = eh;
        }


        public static PriorityEvent operator +(PriorityEvent pe, Delegate d)
        {
            pe.eh += d;
            return pe;
        }

        public static PriorityEvent operator -(PriorityEvent pe, Delegate d)
        {
            pe.eh -= d;
            return pe;
        }

        public static PriorityEvent operator +(PriorityEvent pe, PriorityEventHandler eh)
        {
            pe.eh += eh;
            return pe;
        }

        public static PriorityEvent operator -(PriorityEvent pe, PriorityEventHandler eh)
        {
            pe.eh -= eh;
            return pe;
        }
    }


    /// <summary>
    /// A multicast delegate with a priority.
    /// </summary>
    public class PriorityEventHandler : MarshalByRefObject
    {
        /// <summary>
        /// Kept sorted by ascending priority, so lower numbers are invoked first.
        /// </summary>
        List<PriorityDelegate> delegateList = new List<PriorityDelegate>();
        PriorityComparer priorityComparer = new PriorityComparer();

        [Serializable]
        class PriorityDelegate
        {
            public Delegate method;
            public int priority;

            public PriorityDelegate(Delegate method, int priority)
            {
                this.method = method;
                this.priority = priority;
            }
        }


        /// <summary>
        /// Initialize a new PriorityEventHandler instance.
        /// </summary>
        public PriorityEventHandler()
        {
        }

        /// <summary>
        /// Initialize a new PriorityEventHandler instance
        /// with the specified method.
        /// </summary>
        /// <param name="method">The method to add with priority 0.</param>
        /// <seealso cref="Add(Delegate,int)"/>
        public PriorityEventHandler(Delegate method)
        {
            Add(method, EventPriority.Normal);
        }

        /// <summary>
        /// Initialize a new PriorityEventHandler instance
        /// with the specified method and priority.
        /// </summary>
        /// <param name="method">The method to add.</param>
        /// <param name="priority">The priority to add the method as.</param>
        /// <seealso cref="Add(Delegate,int)"/>
        public PriorityEventHandler(Delegate method, int priority)
        {
            Add(method, priority);
        }

        /// <summary>
        /// Both operators change the left operand in place and return it, rather than building a
        /// new handler the way ordinary delegate addition does.
        /// </summary>
        public static PriorityEventHandler operator +(PriorityEventHandler eh, Delegate d)
        {
            eh.Add(d, EventPriority.Normal);
            return eh;
        }

        public static PriorityEventHandler operator -(PriorityEventHandler eh, Delegate d)
        {
            eh.Remove(d);
            return eh;
        }

        public static PriorityEventHandler operator +(PriorityEventHandler eh1, PriorityEventHandler eh2)
        {
            eh1.Add(eh2);
            return eh1;
        }

        public static PriorityEventHandler operator -(PriorityEventHandler eh1, PriorityEventHandler eh2)
        {
            eh1.Remove(eh2);
            return eh1;
        }


        /// <summary>
        /// Adds a method delegate with a priority.
        /// </summary>
        /// <param name="method">The method delegate to add.</param>
        /// <param name="priority">The priority to add the method delegate as.</param>
        public void Add(Delegate method, int priority)
        {
            lock (lockObject)
            {
                PriorityDelegate pd = new PriorityDelegate(method, priority);
                // With equal priorities BinarySearch may return any matching index, so handlers of
                // the same priority are not guaranteed to run in the order they were added.
                int index = delegateList.BinarySearch(pd, priorityComparer);
                if (index < 0)
                {
                    delegateList.Insert(~index, pd);
                }
                else
                {
                    delegateList.Insert(index, pd);
                }
            }
        }

        /// <summary>
        /// Removes a method.
        /// </summary>
        public void Remove(Delegate method)
        {
            lock (lockObject)
            {
                // Only the first entry holding that delegate is removed. If none is found, Find
                // returns null and List.Remove(null) just returns false, so removing an absent
                // method is a no-op.
                delegateList.Remove(delegateList.Find(new DelegateComparer(method).Compare));
            }
        }

        /// <summary>
        /// Adds another PriorityEventHandler.
        /// </summary>
        public void Add(PriorityEventHandler eh)
        {
            lock (lockObject)
            {
                // This calls Add again while already holding the lock; Monitor locks are
                // reentrant, so the same thread can take it twice.
                foreach (PriorityDelegate pd in eh.delegateList)
                {
                    Add(pd.method, pd.priority);
                }
            }
        }

        /// <summary>
        /// Removes the methods in another PriorityEventHandler.
        /// </summary>
        public void Remove(PriorityEventHandler eh)
        {
            lock (lockObject)
            {
                foreach (PriorityDelegate pd in eh.delegateList)
                {
                    Remove(pd.method);
                }
            }
        }


        /// <summary>
        /// Invokes the methods.
        /// </summary>
        public void Invoke(object sender, EventArgs e)
        {
            /* copy the list so the callbacks can't destroy the iteration */
            PriorityDelegate[] delegateArray;
            lock (lockObject)
            {
                delegateArray = new PriorityDelegate[delegateList.Count];
                delegateList.CopyTo(delegateArray);
            }

            foreach (PriorityDelegate pd in delegateArray)
            {
                // DynamicInvoke wraps a handler's exception in TargetInvocationException, and the
                // handlers after it in the array are not run.
                pd.method.DynamicInvoke(sender, e);
            }
        }

        [Serializable]
        class PriorityComparer : IComparer<PriorityDelegate>
        {
            public int Compare(PriorityDelegate pd1, PriorityDelegate pd2)
            {
                if (pd1.priority == pd2.priority)
                {
                    return 0;
                }
                else if (pd1.priority > pd2.priority)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }
        }

        [Serializable]
        class DelegateComparer
        {
            Delegate method;

            public DelegateComparer(Delegate method)
            {
                this.method = method;
            }

            public bool Compare(PriorityDelegate pd)
            {
                if (pd.method == method)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// The lock is static, so every PriorityEventHandler shares one lock, not one per instance.
        /// </summary>
        static readonly object lockObject = new object();
    }
}
