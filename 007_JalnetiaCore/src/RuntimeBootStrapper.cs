using System;
using System.Resources;
using log4net;
using log4net.Appender;


namespace Jalnetia.Core
{
    /// <summary>
    /// Creates runtimes and exposes access to their app domains through creation.
    /// </summary>
    [CLSCompliant(true)]
    public class RuntimeBootStrapper :
        MarshalByRefObject
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeBootStrapper"/> class.
        /// </summary>
        public RuntimeBootStrapper ()
        {
        }


        /// <summary>
        /// Create a runtime in this domain.
        /// </summary>
        /// <returns>The runtime instance.</returns>
        public Runtime CreateRuntime()
        {
            // This runs in the domain that hosts the bootstrapper, so it creates or returns that
            // domain's runtime singleton.
            return Runtime.Create();
        }


        /// <summary>
        /// Create a runtime in this domain.
        /// </summary>
        /// <returns>The runtime instance.</returns>
        public Runtime CreateRuntime(RuntimeSetup setup)
        {
            // The setup applies only if that domain has no runtime yet.
            return Runtime.Create(setup);
        }
    }
}
