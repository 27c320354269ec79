using System;
using System.Collections.Generic;
using System.Text;

namespace Jalnetia.Core
{
	/// <summary>
	/// A single validation error.
	/// </summary>	
	public class ValidationError
	{
		private object m_object;
		private ValidateTypes m_type;
		private string m_message;

		public ValidationError(object validatedObject, ValidateTypes type, string message)
		{
			m_message = message;
			m_object = validatedObject;
			m_type = type;
		}

		public object Object
		{
			get { return m_object; }
		}

		public ValidateTypes Type
		{
			get { return m_type; }
		}

		public string Message
		{
			get { return m_message; }
		}

		/// <summary>
		/// Provides a human readable toString for ValidationError instances.
		/// </summary>
		/// <returns>A human readable string.</returns>
		public override string ToString()
		{
			return m_message;
		}
	}

	public class ReferenceTypeValidationError : ValidationError
	{
		private string m_propertyName;

		/// <summary>
		/// The index parameter is accepted but not stored.
		/// </summary>
		public ReferenceTypeValidationError(object validatedObject, ValidateTypes
			type, string propertyName, int index, string message) : base(validatedObject, type, message)
		{
			m_propertyName = propertyName;
		}

		public string PropertyName
		{
			get { return m_propertyName; }
		}

	}

	/// <summary>
	/// ValidationResult contains a collection of ValidationErrors.
	/// </summary>
	public class ValidationResult
	{
		private List<ValidationError> m_validationErrorCollection = new List<ValidationError>();

		/// <summary>
		/// Public constructor
		/// </summary>
		public ValidationResult()
		{
			
		}

		/// <summary>
		/// Creates a ValidationResult object with pre-populated ValidationErrors
		/// </summary>
		/// <param name="validationErrors"></param>
		public ValidationResult(System.Collections.Generic.IEnumerable<ValidationError> validationErrors)
		{
			if (validationErrors == null)
				throw new ArgumentNullException("validationErrors");

			foreach(ValidationError ve in validationErrors)
			{
				m_validationErrorCollection.Add(ve);
			}
			
		}
	
		public bool Valid
		{
			get 
			{
				return (m_validationErrorCollection.Count == 0);
			}
		}

		/// <summary>
		/// This returns the live list, so callers can modify the errors and change Valid.
		/// </summary>
		public List<ValidationError> ValidationErrorCollection
		{
			get
			{
				return m_validationErrorCollection;
			}
		}

		internal void AddValidationError(ValidationError ve)
		{
			m_validationErrorCollection.Add(ve);
		}

		/// <summary>
		/// Overrides System.Object.ToString
		/// </summary>
		/// <returns>Human readable string of the ValidationError with associated subnodes formatted with tabs.</returns>
		public override string ToString()
		{
			if (Valid)
				return "No Validation errors.";

			StringBuilder sb = new StringBuilder();
			sb.Append(m_validationErrorCollection.Count + " Validation error(s).\n");

			int errorNumber = 1;
			foreach(ValidationError ve in m_validationErrorCollection)
			{
				string objectAsString;
				// Node errors print the node's name. Any other error falls back to ve.ToString(),
				// which is the message itself.
				if(ve.Object is INode)
				{
					objectAsString = ((INode)ve.Object).Name + " Node";
				}
				else
				{
					objectAsString = ve.ToString();
				}
				// No newline is appended between entries, so all the errors after the header share
				// one line.
				sb.AppendFormat("#{0} at {1} : {2}", errorNumber, objectAsString, ve.Message);
				errorNumber++;
			}

			return sb.ToString();
		}
	}
}
