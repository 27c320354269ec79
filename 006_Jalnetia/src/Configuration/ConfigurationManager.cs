using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Jalnetia.Configuration
{
    /// <summary>
    /// Keeps one instance of each configuration entity type and reads configured values from the
    /// appSettings of the domain's configuration file. There is one manager per domain, or one
    /// shared by reference across domains.
    /// </summary>
    public class ConfigurationManager : MarshalByRefObject
    {
        private static ConfigurationManager s_instance = null;
        private static readonly object s_singletonLock = new object();

        private readonly Dictionary<Type, ConfigurationEntity> m_entities = new Dictionary<Type, ConfigurationEntity>();
        private Type m_creatingType = null;

        private ConfigurationManager()
        {
        }

        /// <summary>
        /// The singleton instance, created when it does not exist yet.
        /// </summary>
        public static ConfigurationManager Instance
        {
            get { return Create(); }
        }

        /// <summary>
        /// Creates the singleton instance, or returns the one that exists.
        /// </summary>
        public static ConfigurationManager Create()
        {
            return Create(null);
        }

        /// <summary>
        /// Sets the singleton instance to the given manager, such as one from another domain, when
        /// none exists yet; a null manager creates a plain one.
        /// </summary>
        /// <exception cref="InvalidOperationException">If another instance is already set.</exception>
        public static ConfigurationManager Create(ConfigurationManager cm)
        {
            lock (s_singletonLock)
            {
                if (s_instance == null)
                {
                    s_instance = cm ?? new ConfigurationManager();
                }
                else if (cm != null && cm != s_instance)
                {
                    throw new InvalidOperationException("ConfigurationManager instance already created when trying to set a cross-domain instance.");
                }
                return s_instance;
            }
        }

        /// <summary>
        /// Creates the entity of the given type through its static Create method, unless it exists.
        /// </summary>
        public void CreateEntity(Type entityType)
        {
            if (entityType == null)
            {
                throw new ArgumentNullException("entityType");
            }

            lock (m_entities)
            {
                if (m_entities.ContainsKey(entityType))
                {
                    return;
                }

                m_creatingType = entityType;
                try
                {
                    ConfigurationEntity entity = (ConfigurationEntity)entityType.InvokeMember(
                        "Create",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.InvokeMethod,
                        null, null, null);
                    m_entities.Add(entityType, entity);
                }
                finally
                {
                    m_creatingType = null;
                }
            }
        }

        /// <summary>
        /// Gets the entity of the given type, creating it when it does not exist yet.
        /// </summary>
        public ConfigurationEntity GetEntity(Type entityType)
        {
            lock (m_entities)
            {
                CreateEntity(entityType);
                return m_entities[entityType];
            }
        }

        public bool IsEntityCreated(Type entityType)
        {
            lock (m_entities)
            {
                return m_entities.ContainsKey(entityType);
            }
        }

        public bool IsCreatingEntity(Type entityType)
        {
            lock (m_entities)
            {
                return m_creatingType == entityType;
            }
        }

        /// <summary>
        /// Reads the value configured under the key for the entity, converted to the type of the
        /// default value; the default value when the key is not configured.
        /// </summary>
        public object GetValue(string key, object defaultValue, ConfigurationEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            string text = System.Configuration.ConfigurationManager.AppSettings[key];
            if (text == null || defaultValue == null)
            {
                return text ?? defaultValue;
            }
            return TypeDescriptor.GetConverter(defaultValue.GetType()).ConvertFromInvariantString(text);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
