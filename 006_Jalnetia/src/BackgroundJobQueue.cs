/*
 * Runs queued jobs one at a time, in the order they were added, on one low-priority background
 * thread that the constructor starts. AddJob and ClearJobs change the shared queue under a single
 * lock and pulse the worker. Dispose clears pending jobs and raises the exit flag, so the worker
 * loop ends after its current job.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Jalnetia
{
    public class BackgroundJobQueue : IDisposable
    {
        private Thread myBackgroundThread;
        private object myJobsLock = new object();
        private Queue<IJob> myJobs = new Queue<IJob>();
        /// <summary>
        /// Volatile, so the worker sees the flag that CloseDown sets from another thread when it
        /// next tests its loop condition.
        /// </summary>
        private volatile bool myExitFlag = false;

        public BackgroundJobQueue()
        {
            myBackgroundThread = new Thread(new ThreadStart(ThreadEntryPoint));
            myBackgroundThread.Priority = ThreadPriority.Lowest;
            // A background thread does not keep the process alive, so a queue that was never
            // disposed does not block shutdown.
            myBackgroundThread.IsBackground = true;
            myBackgroundThread.Start();
        }

        public void AddJob(IJob job)
        {
            lock (myJobsLock)
            {
                myJobs.Enqueue(job);
                // Wakes the worker if it is blocked in Monitor.Wait on an empty queue.
                Monitor.Pulse(myJobsLock);
            }
        }

        public void ClearJobs()
        {
            lock (myJobsLock)
            {
                myJobs.Clear();
                Monitor.Pulse(myJobsLock);
            }
        }

        private bool m_disposed = false;

        /// <summary>
        /// Called when the object is disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    CloseDown();
                }

                m_disposed = true;
            }
        }

        ~BackgroundJobQueue()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes the queue. Allows the thread to end.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void CloseDown()
        {
            lock (myJobsLock)
            {
                myJobs.Clear();
                myExitFlag = true;
                Monitor.Pulse(myJobsLock);
            }
        }

        private void ThreadEntryPoint()
        {
            while (myExitFlag == false)
            {
                IJob job = null;
                
                lock (myJobsLock)
                {
                    if (myJobs.Count == 0)
                    {
                        // Waits once, then rechecks the count. After a pulse from ClearJobs or
                        // CloseDown the queue is empty, so job stays null and the loop goes back
                        // to test the exit flag.
                        Monitor.Wait(myJobsLock);
                    }

                    if (myJobs.Count > 0)
                    {
                        job = myJobs.Dequeue();
                    }
                }

                if (job != null)
                {
                    // Runs outside the lock, so AddJob and ClearJobs are not blocked while a job
                    // executes.
                    job.Execute();
                }
            }
        }
    }
}
