using System;
using System.Collections.Generic;


namespace Jalnetia
{
	using System;

	/// <summary>
	/// Reference a type by its type name and assembly/version/culture is not bound strongly to the referenced types.
	/// </summary>
	/// 
	[Serializable()]
	[System.ComponentModel.TypeConverter(typeof(Jalnetia.TypeReferenceConverter))]
	public sealed class TypeReference
	{
		private string m_typeName = "";
		/// <summary>
		/// The fully qualified type name of the referenced type.
		/// </summary>
        public string TypeName
		{
			get
			{
				return m_typeName;
			}
		}

		private string m_assemblyName = "";
		/// <summary>
		/// The fully qualified assembly name (for example, "mscorlib, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089") of the assembly containing the referenced type.
		/// </summary>
		public string AssemblyName
		{
			get
			{
				return m_assemblyName;
			}
		}

		/// <summary>
		/// Initializes a new TypeReference instance with the specified typeName and assemblyName.
		/// </summary>
		/// <param name="typeName">The fully qualified type name of the referenced type.</param>
		/// <param name="assemblyName">The fully qualified assembly name (for example, "mscorlib, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089") of the assembly containing the referenced type.</param>
		public TypeReference(string typeName, string assemblyName)
		{
			m_typeName = typeName;
			m_assemblyName = assemblyName;
		}

		/// <summary>
		/// Initializes a new TypeReference instance with the specified typeName and assemblyName.
		/// </summary>
		/// <param name="typeName">The fully qualified type name of the referenced type.</param>
		/// <param name="assemblyName">The name of the assembly containing the referenced type.</param>
		public TypeReference(string typeName, System.Reflection.AssemblyName assemblyName)
		{
			m_typeName = typeName;
			m_assemblyName = assemblyName.FullName;
		}

		/// <summary>
		/// Initializes a new TypeReference instance referencing the specified type.
		/// </summary>
		/// <param name="type">The type to reference.</param>
		public TypeReference(System.Type type)
		{
			if (type == null)
			{
				throw new System.ArgumentNullException("type");
			}
			m_typeName = type.FullName;
			m_assemblyName = type.Assembly.FullName;
		}
        /// <summary>
        /// Initializes a new TypeReference instance with the specified typeName and no assembly name.
        /// </summary>
        /// <param name="typeName">The fully qualified type name of the referenced type.</param>
        public TypeReference(string typeName)
        {
            m_typeName = typeName;
            m_assemblyName = "";
        }
    }


	/// <summary>
	/// Summary description for TypeReferenceConverter.
	/// </summary>
	public class TypeReferenceConverter : System.ComponentModel.TypeConverter
	{
		public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Type sourceType)
		{
			return typeof(string) == sourceType;
		}

		public override bool CanConvertTo(System.ComponentModel.ITypeDescriptorContext context, System.Type destinationType)
		{
			return typeof(string) == destinationType;
		}

		/// <summary>
		/// "Name, Assembly" is split only at the first comma. The assembly part may itself contain
		/// commas, for example ", Version=..., Culture=...".
		/// </summary>
		public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			if (value is string)
			{
				// Extract the type name and assembly name out of the input string. The two are separated by the first ',' character.
				System.Collections.Generic.List<string> tokens = StringHelper.SplitFirst((string)value, ",");
				if (tokens.Count == 0)
				{
					// Non-string values fall through to the base converter.
					return new TypeReference(""); // empty
				}
				else if (tokens.Count == 1)
				{
					return new TypeReference(tokens[0].Trim());
				}
				else
				{
					return new TypeReference(tokens[0].Trim(), tokens[1].Trim());
				}
			}

			return base.ConvertFrom (context, culture, value);
		}

		public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, System.Type destinationType)
		{
			if (destinationType == typeof(string))
			{
				TypeReference tr = (TypeReference)value;
				// A type name without an assembly is written back as just the name, so a
				// ConvertFrom round trip yields the same reference.
				if ((tr.TypeName == "") && (tr.AssemblyName == ""))
				{
					return "";
				}
				else if ((tr.TypeName != "") && (tr.AssemblyName == ""))
				{
					return tr.TypeName;
				}
				else
				{
					return string.Format("{0}, {1}", tr.TypeName, tr.AssemblyName);
				}
			}
			return base.ConvertTo (context, culture, value, destinationType);
		}
	}
}
