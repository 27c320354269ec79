// Stand-in for Sanford.Threading.DelegateQueue, an outside library that can't be had here. It holds
// only the members that Jalnetia.Core calls: calls queued from any thread run on the owner thread
// when that thread calls ProcessQueue.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Sanford.Threading
{
    public class DelegateQueue : IDisposable
    {
        private readonly Thread m_owner;
        private readonly Queue<QueuedCall> m_queue = new Queue<QueuedCall>();
        private bool m_disposed;

        /// <summary>
        /// Makes a queue whose calls run on the given thread.
        /// </summary>
        public DelegateQueue(Thread owner)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }
            m_owner = owner;
        }

        /// <summary>
        /// True when the caller is not on the owner thread, and so must queue its calls.
        /// </summary>
        public bool InvokeRequired
        {
            get { return Thread.CurrentThread != m_owner; }
        }

        /// <summary>
        /// Queues a call for the owner thread; on the owner thread itself the call runs at once.
        /// </summary>
        public IAsyncResult BeginInvoke(Delegate method, params object[] args)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            QueuedCall call = new QueuedCall(method, args);
            if (!InvokeRequired)
            {
                call.Run(true);
                return call;
            }

            lock (m_queue)
            {
                if (m_disposed)
                {
                    throw new ObjectDisposedException("DelegateQueue");
                }
                m_queue.Enqueue(call);
            }
            return call;
        }

        /// <summary>
        /// Waits for a queued call and returns its result, or throws what the call threw.
        /// </summary>
        public object EndInvoke(IAsyncResult result)
        {
            QueuedCall call = result as QueuedCall;
            if (call == null)
            {
                throw new ArgumentException("The result was not made by this queue.", "result");
            }

            call.AsyncWaitHandle.WaitOne();
            if (call.Error != null)
            {
                ExceptionDispatchInfo.Capture(call.Error).Throw();
            }
            return call.Result;
        }

        /// <summary>
        /// Runs, on the owner thread, every call queued so far.
        /// </summary>
        public void ProcessQueue()
        {
            while (true)
            {
                QueuedCall call;
                lock (m_queue)
                {
                    if (m_queue.Count == 0)
                    {
                        return;
                    }
                    call = m_queue.Dequeue();
                }
                call.Run(false);
            }
        }

        /// <summary>
        /// Ends the queue: the calls still waiting fail with ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            lock (m_queue)
            {
                m_disposed = true;
                while (m_queue.Count > 0)
                {
                    m_queue.Dequeue().Fail(new ObjectDisposedException("DelegateQueue"));
                }
            }
        }

        private sealed class QueuedCall : IAsyncResult
        {
            private readonly Delegate m_method;
            private readonly object[] m_args;
            private readonly ManualResetEvent m_done = new ManualResetEvent(false);
            private bool m_completedSynchronously;

            public QueuedCall(Delegate method, object[] args)
            {
                m_method = method;
                m_args = args;
            }

            public object Result { get; private set; }

            public Exception Error { get; private set; }

            public void Run(bool synchronously)
            {
                try
                {
                    Result = m_method.DynamicInvoke(m_args);
                }
                catch (Exception e)
                {
                    Error = e is TargetInvocationException ? e.InnerException : e;
                }
                m_completedSynchronously = synchronously;
                m_done.Set();
            }

            public void Fail(Exception error)
            {
                Error = error;
                m_done.Set();
            }

            public object AsyncState
            {
                get { return null; }
            }

            public WaitHandle AsyncWaitHandle
            {
                get { return m_done; }
            }

            public bool CompletedSynchronously
            {
                get { return m_completedSynchronously; }
            }

            public bool IsCompleted
            {
                get { return m_done.WaitOne(0); }
            }
        }
    }
}
