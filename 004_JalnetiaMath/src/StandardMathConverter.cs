/*
 * Gives math types a TypeConverter that reads strings by calling the type's public static
 * Parse(string, IFormatProvider) through reflection, and writes strings through
 * IFormattable.ToString. A null culture means the invariant culture in both directions. Other
 * source or target types go to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Jalnetia.Math
{
	/// <summary>
	/// Converts a math type to and from its string form through the type's own
	/// static Parse(string, IFormatProvider) and IFormattable.ToString.
	/// </summary>
	/// <typeparam name="T">The math type.</typeparam>
	public class StandardMathConverter<T> : TypeConverter
	{
		/// <summary>
		/// Looked up once for each closed type T. It is null when T has no such Parse, and then
		/// CanConvertFrom and ConvertFrom refuse strings.
		/// </summary>
		private static readonly MethodInfo s_parse = typeof(T).GetMethod("Parse", BindingFlags.Public | BindingFlags.Static,
			null, new Type[] { typeof(string), typeof(IFormatProvider) }, null);

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string)) {
				return s_parse != null;
			}
			return base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string s = value as string;
			if (s != null && s_parse != null) {
				try {
					return s_parse.Invoke(null, new object[] { s, culture ?? CultureInfo.InvariantCulture });
				}
				catch (TargetInvocationException e) {
					// Reflection wraps whatever Parse throws, so rethrowing the inner exception
					// shows callers Parse's own error, such as a FormatException.
					throw e.InnerException;
				}
			}
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is T) {
				IFormattable formattable = value as IFormattable;
				if (formattable != null) {
					return formattable.ToString(null, culture ?? CultureInfo.InvariantCulture);
				}
				// A T that is not IFormattable uses its plain ToString, which ignores the culture.
				return value.ToString();
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
