using System;

namespace Jalnetia.Core.EventSystem
{
	/// <summary>
	/// A route is a simple routing from an event on a source fieldname to an event on a
	/// target fieldname.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Where the RouteManager is responsible for all bookkeeping necessary to set up
	/// and remove connections between objects and their fields, the Route object is
	/// more of a data only object which contains the information that is parsed and
	/// handled by the RouteManager.
	/// </para>
	/// <para>
	/// It is thread-safe due to its immutability.
	/// </para>
	/// </remarks>
	public sealed class Route
	{
		private object m_sourceObject;
		private object m_targetObject;
		private string m_sourceField;
		private string m_targetField;

		/// <summary>
		/// No argument is checked, and the fields are never reassigned after construction.
		/// </summary>
		public Route(object source, string sourceField, object target, string targetField)
		{
			m_sourceField = sourceField;
			m_sourceObject = source;
			m_targetField = targetField;
			m_targetObject = target;
		}

		public object SourceObject
		{
			get
			{
				return m_sourceObject;
			}
		}

		public object TargetObject
		{
			get
			{
				return m_targetObject;
			}
		}

		public string SourceField
		{
			get
			{
				return m_sourceField;
			}
		}

		public string TargetField
		{
			get
			{
				return m_targetField;
			}
		}

		/// <summary>
		/// For debugging purposes.
		/// </summary>
		public override string ToString()
		{
			// Throws if either object is null. The overload of AddRoute that takes separate
			// arguments rejects null objects, but the constructor does not.
			return m_sourceObject.ToString() + "." + m_sourceField + "->" +
				m_targetObject.ToString() + "." + m_targetField;
		}

		public override bool Equals(object obj)
		{
			if(obj == null || this.GetType() != obj.GetType())
				return false;

			Route that = ((Route)obj);

			// Routes compare their objects by reference, but their field names by string value.
			return (m_sourceObject == that.m_sourceObject) &&
                (m_targetObject == that.m_targetObject) &&
				(m_sourceField.Equals(that.m_sourceField)) &&
				(m_targetField.Equals(that.m_targetField));
		}

		public override int GetHashCode()
		{
			// XOR makes the hash independent of the order of the parts. Any null object or field
			// throws a NullReferenceException here.
			return m_sourceField.GetHashCode() ^ m_targetField.GetHashCode() ^
                m_sourceObject.GetHashCode() ^ m_targetObject.GetHashCode();
		}

	}
}
