using System;

namespace Jalnetia.Configuration
{
    /// <summary>
    /// Base of the groups of settings that the ConfigurationManager creates and keeps. Each
    /// derived type has a static Create method that only the manager may call.
    /// </summary>
    public abstract class ConfigurationEntity : MarshalByRefObject
    {
        /// <summary>
        /// Entities live as long as their manager, also when reached from another domain.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
