using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.ComponentModel;

namespace Jalnetia.Core
{
  /// <summary>
  /// An immutable type representing a vector with two member variables of type System.Boolean, named x and y.
  ///<para> 
  /// The type is immutable and must be initialised by passing values to the constructor.
  ///</para>
  /// <para>
  /// The type is considered a value type and should behave like one where possible. Thereby, the clone of an instance 
  /// will not clone the instance, but it will return the instance itself.    
  ///</para>
  /// </summary>
  [Serializable]
  [ImmutableObject(true)]
  [TypeConverter(typeof(Vector2BoolConverter))]
  public sealed class Vector2Bool
  {
    private bool m_x;
    private bool m_y;

    public Vector2Bool() {}

    /// <summary>
    /// Sets the x and y value of the Vector2Bool instance.
    /// </summary>
    /// <param name="x">The value to set as member x.</param>
    /// <param name="y">The value to set as member y.</param>
    public Vector2Bool(bool x, bool y)
    {
      m_x = x;
      m_y = y;
    }

    /// <summary>
    /// Returns the x value.
    /// </summary>
    /// <returns>The x value of the Vector2Bool instance</returns>
    public bool X
    {
      get { return m_x; }
    }

    /// <summary>
    /// Returns the y value.
    /// </summary>
    /// <returns>The y value of the Vector2Bool instance</returns>
    public bool Y
    {
      get { return m_y; }
    }

    /// <summary>
    /// Exact runtime type match is required; since the class is sealed this only rules out other
    /// types.
    /// </summary>
    public override bool  Equals(object obj)
    {
      if (obj == null || GetType() != obj.GetType()) return false;

      Vector2Bool vector = (Vector2Bool)obj;

      if (m_x != vector.m_x) return false;
      if (m_y != vector.m_y) return false;
      return true;
    }

    public override int GetHashCode()
    {
      // Multiplication binds tighter than XOR, giving x ^ (3*y). The factor keeps (true,false) and
      // (false,true) from hashing the same.
      return (m_x.GetHashCode() ^ 3 * m_y.GetHashCode());
    }

    /// <summary>
    /// JalnetiaVector2Bool converter. The converter was created for XML conversion use. 
    /// </summary>
    internal class Vector2BoolConverter : TypeConverter
    {
      /// <summary>
      /// Determines if conversion is supported from a given source type
      /// </summary>
      /// <param name="context"></param>
      /// <param name="sourceType"></param>
      /// <returns></returns>
      public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
      {
        if (sourceType == typeof(System.String))
          return true;
        else
          return base.CanConvertFrom(context, sourceType);
      }

      /// <summary>
      /// Determines if conversion is supported from one type to another
      /// </summary>
      /// <param name="context"></param>
      /// <param name="destinationType"></param>
      /// <returns></returns>
      public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
      {
        if (destinationType == typeof(Vector2Bool))
          return true;
        else
          return base.CanConvertTo(context, destinationType);
      }

      /// <summary>
      /// Convert from a given source to Vector2Bool 
      /// </summary>
      /// <param name="context"></param>
      /// <param name="culture"></param>
      /// <param name="value"></param>
      /// <returns></returns>
      public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
      {
        if (value is System.String)
        {
          string vectorString = (string)value;
          vectorString = vectorString.Trim();

          // Splits on single whitespace characters, so a double space makes an empty part and
          // bool.Parse throws. Parts beyond the second are ignored.
          string[] split = System.Text.RegularExpressions.Regex.Split(vectorString, "\\s");

          if (split.Length < 2)
            throw new FormatException("Format error in Vector2Bool string " + vectorString);

          // bool.Parse ignores case and throws FormatException for anything other than true or
          // false.
          bool x = bool.Parse(split[0]);
          bool y = bool.Parse(split[1]);

          return new Vector2Bool (x, y);
        }
        else
          return base.ConvertFrom(context, culture, value);
      }

      /// <summary>
      /// Convert from Vector2Bool to a given destination type.
      /// </summary>
      /// <param name="context"></param>
      /// <param name="culture"></param>
      /// <param name="value"></param>
      /// <param name="destinationType"></param>
      /// <returns></returns>
      public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
      {
        // Writes the form that ConvertFrom reads back, for example "True False".
        if (value is Vector2Bool && (destinationType == typeof(System.String)))
        {
          Vector2Bool vector = value as Vector2Bool;

          return String.Format(culture, "{0} {1}", vector.X, vector.Y);
        }

        return base.ConvertTo(context, culture, value, destinationType);
      }
    }
  }
}
