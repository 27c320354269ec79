using System;
using Jalnetia.Configuration;

namespace Jalnetia.Core
{
    /// <summary>
    /// Configuration settings that are valid for Core.
    /// </summary>
    internal class CoreConfigurationEntity : ConfigurationEntity
	{
		private static readonly object s_singletonLock = new object();

		/// <summary>
		/// Singleton support. Private constructor.
		/// </summary>
        private CoreConfigurationEntity()
		{
		}

		/// <summary>
		/// Singleton support. Property to access singleton instance. The instance
		/// will be created if it is not already so.
		/// </summary>
		public static CoreConfigurationEntity Instance
		{
			get
			{
				return (CoreConfigurationEntity)ConfigurationManager.Instance.GetEntity(typeof(CoreConfigurationEntity));
			}
		}

		/// <summary>
		/// Property that indicates if an instance of ConfigurationEntity has been created.
		/// </summary>
		public static bool IsInstanced
		{
			get
			{
                return ConfigurationManager.Instance.IsEntityCreated(typeof(CoreConfigurationEntity));
			}
		}

		/// <summary>
		/// Internal use method for creating ConfigurationEntity instances.
		/// </summary>
		public static CoreConfigurationEntity Create()
		{
			CoreConfigurationEntity entity;
			// Creation is allowed only while the ConfigurationManager reports it is creating this
			// type, which forces construction through that manager.
			lock(s_singletonLock)
			{
				if(!ConfigurationManager.Instance.IsCreatingEntity(typeof(CoreConfigurationEntity)))
				{
                    throw new InvalidOperationException("Configuration entities can only be created by the ConfigurationManager.");
				}

                entity = new CoreConfigurationEntity();
                entity.Initialize();
				
			}
			
            return entity;
		}

		/// <summary>
		/// Internal method for initializing a ConfigurationEntity. Sets
		/// default members.
		/// </summary>
		private void Initialize()
		{
		}

	}
}
