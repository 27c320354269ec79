using System;
using System.Threading;

namespace Jalnetia.Core
{
    /// <summary>
    /// Takes the errors that occur while scenes run.
    /// </summary>
    public interface IErrorHandler
    {
        /// <summary>
        /// Reports an error raised in the given domain and thread.
        /// </summary>
        void ReportError(AppDomain domain, Thread thread, Exception exceptionObject, object extraData);

        /// <summary>
        /// Reports an error raised on the current thread.
        /// </summary>
        void ReportError(Exception exceptionObject, object extraData);
    }
}
