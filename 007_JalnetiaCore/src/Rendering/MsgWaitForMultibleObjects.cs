#if true
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Jalnetia.Core.Rendering
{
	internal class MsgWaitForMultibleObjects : IDisposable
	{

		// Constants
		public static readonly uint WAIT_OBJECT_0 = 0x00000000;
		public static readonly uint WAIT_ABANDONED_0 = 0x00000080;
		public static readonly uint WAIT_TIMEOUT = 0x00000102;
		public static readonly uint WAIT_FAILED = 0xffffffff;
		public static readonly uint INFINITE = 0xffffffff;
		public static readonly uint QA_ALLINPUT = 0x04FF;

		// Fields
		private WaitHandle[] m_eventsArray;
		private Microsoft.Win32.SafeHandles.SafeWaitHandle[] m_safeEventsArray;
		private IntPtr[] m_unsafeEventsArray;
		private bool m_disposed = false;

		private void InitUnsafeHandles ()
		{
			// Retain the SafeWaitHandles in an array for the lifetime of this
			// instance for dispose.
			m_safeEventsArray = new Microsoft.Win32.SafeHandles.SafeWaitHandle[m_eventsArray.Length];
			m_unsafeEventsArray = new IntPtr[m_eventsArray.Length];
			for (int i = 0;i < m_eventsArray.Length;i++)
			{
				m_safeEventsArray[i] = m_eventsArray[i].SafeWaitHandle;
				bool dangerousAddRefCalled = false;
				m_safeEventsArray[i].DangerousAddRef (ref dangerousAddRefCalled);
				if (dangerousAddRefCalled)
				{
					m_unsafeEventsArray[i] = m_safeEventsArray[i].DangerousGetHandle ();
				}
				else
				{
					m_unsafeEventsArray[i] = IntPtr.Zero;
				}
			}
		}

		private void UninitUnsafeHandles ()
		{
			for (int i = 0;i < m_safeEventsArray.Length;i++)
			{
				if (!m_unsafeEventsArray[i].Equals (IntPtr.Zero))
				{
					m_safeEventsArray[i].DangerousRelease ();
				}
				m_unsafeEventsArray[i] = IntPtr.Zero;
			}
			m_unsafeEventsArray = null;
			m_safeEventsArray = null;
		}

		private class NativeMethods
		{
			[DllImport ("user32.dll")]
			internal extern static uint MsgWaitForMultipleObjects (uint nCount,IntPtr[] pHandles,bool bWaitAll,uint dwMilliseconds,uint dwWakeMask);
		}

		public MsgWaitForMultibleObjects (WaitHandle[] waitHandles)
		{
			m_eventsArray = waitHandles;
			InitUnsafeHandles ();
		}

		public uint Wait ()
		{
			return Wait (INFINITE,QA_ALLINPUT);
		}

		public uint Wait (uint timeoutMilliseconds,uint wakeMask)
		{
			uint result = NativeMethods.MsgWaitForMultipleObjects ((uint) m_unsafeEventsArray.Length,m_unsafeEventsArray,false,timeoutMilliseconds,wakeMask);
			return result;
		}

		#region IDisposable Members

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}

		protected virtual void Dispose (bool disposing)
		{
			if (!m_disposed)
			{
				UninitUnsafeHandles ();
				m_disposed = true;
			}
		}

		~MsgWaitForMultibleObjects ()
		{
			Dispose (false);
		}

		#endregion
	}
}
#endif
