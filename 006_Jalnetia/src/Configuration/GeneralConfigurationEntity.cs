using System;

namespace Jalnetia.Configuration
{
    /// <summary>
    /// Settings that no single part owns, such as the configured default values of node
    /// properties.
    /// </summary>
    public class GeneralConfigurationEntity : ConfigurationEntity
    {
        private GeneralConfigurationEntity()
        {
        }

        /// <summary>
        /// Called by the ConfigurationManager while it creates this entity.
        /// </summary>
        public static GeneralConfigurationEntity Create()
        {
            if (!ConfigurationManager.Instance.IsCreatingEntity(typeof(GeneralConfigurationEntity)))
            {
                throw new InvalidOperationException("Configuration entities can only be created by the ConfigurationManager.");
            }
            return new GeneralConfigurationEntity();
        }
    }
}
