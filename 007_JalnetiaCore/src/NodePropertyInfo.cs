/*
 * Describes one reflected property of a node type: its name, numeric id, the PropertyInfo it
 * wraps, and which kind of container the property's declared type is. The constructor works out
 * the container kind once. GetPropertyType later uses that kind to report the value type the
 * container carries, rather than the container type itself. The default value and the managed flag
 * are read from attributes on the property through GetAttribute, and the default is cached once a
 * lookup gives a non-null value.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;

namespace Jalnetia.Core
{
    // metadata for each property, found by reflection
    public class NodePropertyInfo
    {
        private string m_propertyName;
        private int m_id;
        private PropertyInfo m_member;
        private object m_defaultValue;
        /// <summary>
        /// Set only in the constructor; IsPropertyContainer, ContainerType and GetPropertyType all
        /// read it.
        /// </summary>
        private PropertyContainerType m_containerType;

        public NodePropertyInfo(string name, int id, PropertyInfo mi)
        {
            if (mi == null)
            {
                throw new ArgumentNullException("mi");
            }

            m_propertyName = name;
            m_id = id;
            m_member = mi;

            // The reference kinds are matched on exact type equality, so a subclass of
            // ReferenceProperty or ReferenceListProperty falls through to the checks below.
            if (mi.PropertyType == typeof(ReferenceProperty))
            {
                m_containerType = PropertyContainerType.ReferenceProperty;
            }
            else if (mi.PropertyType == typeof(ReferenceListProperty))
            {
                m_containerType = PropertyContainerType.ReferenceListProperty;
            }
            else if (typeof(ISimpleProperty).IsAssignableFrom(mi.PropertyType))
            {
                // Among ISimpleProperty types, the non-generic IList interface separates list
                // containers from single-value containers; a type that implements both counts as a
                // list.
                if (typeof(System.Collections.IList).IsAssignableFrom(mi.PropertyType))
                {
                    m_containerType = PropertyContainerType.SimpleListProperty;
                }
                else
                {
                    m_containerType = PropertyContainerType.SimpleProperty;
                }
            }
            else
            {
                m_containerType = PropertyContainerType.NotContainer;
            }
        }

        public string PropertyName { get { return m_propertyName; } }
        public int Id { get { return m_id; } }
        public PropertyInfo Member { get { return m_member; } }
        public object DefaultValue 
        { 
            get 
            { 
                // The cache test is a null check, so a default that resolves to null is looked up
                // again on every read.
                if(m_defaultValue != null)
                {
                    return m_defaultValue;
                }

                // A DefaultValueAttribute takes precedence over the type-based fallback, even when
                // the value it holds is null.
                DefaultValueAttribute da = (DefaultValueAttribute)GetAttribute(typeof(DefaultValueAttribute));
                if (da != null)
                {
                    m_defaultValue = da.Value;
                }
                else
                {
                    m_defaultValue = ValueType.GetDefaultValue(Member.PropertyType);
                }

                return m_defaultValue;
            } 
        }

        public bool IsManaged
        {
            get
            {
                PropertyAttribute pa = (PropertyAttribute)GetAttribute(typeof(PropertyAttribute));
                // A missing PropertyAttribute counts as unmanaged.
                if (pa != null && pa.IsManaged)
                {
                    return true;
                }

                return false;
            }
        }

        public object GetAttribute(Type attrType)
        {
            // Inherited attributes are included; when several match, only the first in the
            // returned array is used, and null means there are none.
            object[] atts = Attribute.GetCustomAttributes(Member, attrType, true);
            if (atts.Length > 0)
            {
                return atts[0];
            }

            return null;
        }

        public bool IsPropertyContainer
        {
            get { return m_containerType != PropertyContainerType.NotContainer; }
        }

        public PropertyContainerType ContainerType
        {
            get { return m_containerType; }
        }

        public enum PropertyContainerType
        {
            NotContainer,
            SimpleProperty,
            SimpleListProperty,
            ReferenceProperty,
            ReferenceListProperty,
        }

        /// <summary>
        /// Maps the container kind to the type of value it carries. For example, a simple list
        /// container whose first generic argument is int yields IList&lt;int&gt;, while both
        /// reference kinds return fixed types without inspecting the member.
        /// </summary>
        public Type GetPropertyType()
        {
            switch (m_containerType)
            {
                case PropertyContainerType.NotContainer:
                    return m_member.PropertyType; // not a container, just return its type
                case PropertyContainerType.SimpleProperty:
                    {
                        // just get the generic argument
                        Type[] genericTypeArgs = m_member.PropertyType.GetGenericArguments();
                        // The simple containers must be generic, with the carried value type as
                        // their first generic argument.
                        return genericTypeArgs[0];
                    }
                case PropertyContainerType.SimpleListProperty:
                    {
                        // list container of TItemType -> IList<TItemType>
                        Type[] genericTypeArgs = m_member.PropertyType.GetGenericArguments();
                        Type interfaceType = typeof(IList<>);
                        // The element type is taken from the container's first generic argument
                        // and wrapped in the IList<> interface, not the container's own list type.
                        Type closedListType = interfaceType.MakeGenericType(new Type[] { genericTypeArgs[0] });
                        return closedListType;
                    }
                case PropertyContainerType.ReferenceProperty:
                    return typeof(Reference);
                case PropertyContainerType.ReferenceListProperty:
                    return typeof(IList<Reference>);
                default:
                    throw new Exception();
            }
        }
    }
}
