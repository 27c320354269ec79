using System;
using Jalnetia.Configuration;
using log4net.Appender;


namespace Jalnetia.Core
{
    /// <summary>
    /// Container class for runtime creation settings.
    /// </summary>
    [CLSCompliant(true)]
    public class RuntimeSetup :
        MarshalByRefObject
    {
        /// <summary>
        /// Every member is optional. A null value makes Runtime.Initialize use the default manager,
        /// or leaves logging unconfigured.
        /// </summary>
        private ConfigurationManager m_configurationManager;
        private IAppender m_logAppender;
        ErrorManager m_errorManager;


        /// <summary>
        /// Gets or sets the configuration manager.
        /// </summary>
        /// <value>The configuration manager.</value>
        public ConfigurationManager ConfigurationManager
        {
            get { return m_configurationManager; }
            set { m_configurationManager = value; }
        }


        /// <summary>
        /// Gets or sets the log's appender.
        /// </summary>
        /// <value>The log's appender.</value>
        public IAppender LogAppender
        {
            get { return m_logAppender; }
            set { m_logAppender = value; }
        }


        /// <summary>
        /// Gets or sets the error manager.
        /// </summary>
        /// <value>The error manager.</value>
        public ErrorManager ErrorManager
        {
            get { return m_errorManager; }
            set { m_errorManager = value; }
        }


        /// <summary>
        /// A null lease keeps the setup alive across domains for the lifetime of the domain,
        /// because it is passed by reference into the runtime's domain.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
