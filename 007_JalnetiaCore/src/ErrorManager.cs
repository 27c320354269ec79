using System;
using System.Runtime.CompilerServices;
using log4net;

namespace Jalnetia.Core
{
	/// <summary>
	/// This is a process-wide singleton. Because it derives from MarshalByRefObject, the instance
	/// can be shared across app domains by reference.
	/// </summary>
	public sealed class ErrorManager : MarshalByRefObject, IErrorHandler
	{
		/// <summary>
		///  Singleton support. Static (Shared in VB) var and sync root for creating ErrorManager.
		/// </summary>
		private static ErrorManager		s_instance		=  null;
		private static readonly object	s_singletonLock = new object();

        private EventHandler<ErrorEventArgs> ci;

		/// <summary>
		///  Singleton support. Default private constructor.
		/// </summary>
		private ErrorManager()
		{
		}

		/// <summary>
		///  Property to access singleton instance. Singleton instance will
		///  be created if it not already exist.
		/// </summary>
		public static ErrorManager Instance
		{
			get
			{
				return Create();
			}
		}

        public static bool IsInstanced
        {
            get
            {
                return (s_instance != null);
            }
        }


		/// <summary>
		///  Factory method for creating singleton instance.
		/// </summary>
		/// <remarks>
        /// If an instance has already been created this method will return that
        /// instance and not the specified <c>cm</c>.
        /// 
		/// If no instance of the class has been created and a non null instance is
		/// provided as an argument the singleton instance is set to that instance,
		/// a.k.a a cross appdomain instance.
        /// 
		/// If no instance of the class has been created and a non null instance is
		/// _not_ provided, the singleton instance will be set to a new, plain
		/// instance of ErrorManager.
		/// </remarks>
		/// <param name="cm">ErrorManager to set singleton instance to. Do not
		/// specify unless a cross-domain object is wanted as singleton instance</param>
		/// <returns>Reference to singleton instance. The same instance will be returned
		/// by all calls to this method, even if different instances are provided.</returns>
		/// <exception cref="InvalidOperationException">If an attempt is made to set
		/// a different, non null, instance than is already set.</exception>
		public static ErrorManager Create(ErrorManager cm)
		{
			ErrorManager ret;

			// Both the check and the assignment happen under the lock, so only one instance is
			// ever stored even when creation races.
			lock(s_singletonLock)
			{

				if (s_instance == null)
				{
					// No instance exist. Set to provided cross-domain
					// instance. If null create a new ErrorManager
					// for the current app-domain.
					if (cm!=null)
					{
                        s_instance = cm;
					}
					else
					{
						s_instance = new ErrorManager();
					}
				}
				else
				{
					// Instance already exist. If the new instance is not null,
					// and another non null instance has already been, instance is
                    // set. Throw.
					if(cm != null && (cm != s_instance))
						throw new InvalidOperationException("ErrorManager instance already created when trying to set a cross-domain instance.");
				}

				ret = s_instance;
			}

			return ret;

		}

		/// <summary>
		/// Factory method for creating singleton instance
		/// </summary>
        public static ErrorManager Create()
		{
            return Create ((ErrorManager)null);
		}

		/// <summary>
		///  Event that is raised the error event occurs while scenes are running.
		/// </summary>
		public event EventHandler<ErrorEventArgs> Error
		{
			// Synchronized locks on this instance, which serializes concurrent subscription
			// changes to the delegate field.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { ci += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { ci -= value; }
		}

		public void ReportError(AppDomain domain, System.Threading.Thread thread, Exception exceptionObject, object extraData)
		{
			// Reading ci twice is not under the lock, so a concurrent removal between the check
			// and the call can leave it null.
			if(ci != null)
				ci(this, (new ErrorEventArgs(domain,thread,exceptionObject,extraData)));
		}

		public void ReportError(Exception exceptionObject, object extraData)
		{
			// A null domain marks a report that comes from the current domain. The exception is
			// not rethrown.
			ReportError(null,System.Threading.Thread.CurrentThread, exceptionObject, extraData);
		}

	}

	/// <summary>
	///  Posts error event that reports a scene error.
	/// </summary>
	[Serializable()]
	public class ErrorEventArgs : EventArgs
	{	
		/// <summary>
		/// AppDomain and Thread cannot be serialized, so only the exception and the extra data
		/// cross a serialization boundary.
		/// </summary>
		[NonSerialized]
		private AppDomain					m_domain;
		[NonSerialized]
		private System.Threading.Thread		m_thread;
		private Exception					m_exceptionObject;
		private object						m_extraData;

		public ErrorEventArgs(AppDomain domain, System.Threading.Thread thread, Exception exceptionObject, object extraData)
		{
			m_domain = domain;
			m_thread = thread;
			m_exceptionObject = exceptionObject;
			m_extraData = extraData;
		}

		public Exception ExceptionObject
		{
			get { return m_exceptionObject; }
		}
	}
}
