using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.ComponentModel;

namespace Jalnetia.Core
{
  /// <summary>
  /// An immutable type representing a vector with four member variables of type System.Boolean, named x, y, z and w.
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
  [TypeConverter(typeof(Vector4BoolConverter))]
  public sealed class Vector4Bool
  {
    private bool m_x;
    private bool m_y;
    private bool m_z;
    private bool m_w;

    public Vector4Bool() {}

    /// <summary>
    /// Sets the x, y, z and w value of the Vector4Bool instance.
    /// </summary>
    /// <param name="x">The value to set as member x.</param>
    /// <param name="y">The value to set as member y.</param>
    /// <param name="z">The value to set as member z.</param>
    /// <param name="w">The value to set as member w.</param>
    public Vector4Bool(bool x, bool y, bool z, bool w)
    {
      m_x = x;
      m_y = y;
      m_z = z;
      m_w = w;
    }

    /// <summary>
    /// Returns the x value.
    /// </summary>
    /// <returns>The x value of the Vector4Bool instance</returns>
    public bool X
    {
      get { return m_x; }
    }

    /// <summary>
    /// Returns the y value.
    /// </summary>
    /// <returns>The y value of the Vector4Bool instance</returns>
    public bool Y
    {
      get { return m_y; }
    }

    /// <summary>
    /// Returns the z value.
    /// </summary>
    /// <returns>The z value of the Vector4Bool instance</returns>
    public bool Z
    {
      get { return m_z; }
    }

    /// <summary>
    /// Returns the w value.
    /// </summary>
    /// <returns>The w value of the Vector4Bool instance</returns>
    public bool W
    {
      get { return m_w; }
    }

    /// <summary>
    /// Exact runtime type match is required; since the class is sealed this only rules out other
    /// types.
    /// </summary>
    public override bool  Equals(object obj)
    {
      if (obj == null || GetType() != obj.GetType()) return false;

      Vector4Bool vector = (Vector4Bool)obj;

      if (m_x != vector.m_x) return false;
      if (m_y != vector.m_y) return false;
      if (m_z != vector.m_z) return false;
      if (m_w != vector.m_w) return false;
      return true;
    }

    public override int GetHashCode()
    {
      // Each component is weighted by its own odd multiplier, 1, 3, 5 and 7, before the values are
      // combined with XOR.
      return (m_x.GetHashCode() ^ 3 * m_y.GetHashCode() ^ (5 * m_z.GetHashCode() ^ 7 * m_w.GetHashCode()));
    }

    /// <summary>
    /// JalnetiaVector4Bool converter. The converter was created for XML conversion use. 
    /// </summary>
    internal class Vector4BoolConverter : TypeConverter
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
        if (destinationType == typeof(Vector4Bool))
          return true;
        else
          return base.CanConvertTo(context, destinationType);
      }

      /// <summary>
      /// Convert from a given source to Vector4Bool 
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
          // bool.Parse throws. Parts beyond the fourth are ignored.
          string[] split = System.Text.RegularExpressions.Regex.Split(vectorString, "\\s");

          if (split.Length < 4)
            throw new FormatException("Format error in Vector4Bool string " + vectorString);

          // bool.Parse ignores case and throws FormatException for anything other than true or
          // false.
          bool x = bool.Parse(split[0]);
          bool y = bool.Parse(split[1]);
          bool z = bool.Parse(split[2]);
          bool w = bool.Parse(split[3]);

          return new Vector4Bool(x, y, z, w);
        }
        else
          return base.ConvertFrom(context, culture, value);
      }

      /// <summary>
      /// Convert from Vector4Bool to a given destination type.
      /// </summary>
      /// <param name="context"></param>
      /// <param name="culture"></param>
      /// <param name="value"></param>
      /// <param name="destinationType"></param>
      /// <returns></returns>
      public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
      {
        // Writes the form that ConvertFrom reads back, for example "True False True False".
        if (value is Vector4Bool && (destinationType == typeof(System.String)))
        {
          Vector4Bool vector = value as Vector4Bool;

          return String.Format(culture, "{0} {1} {2} {3}", vector.X, vector.Y, vector.Z, vector.W);
        }

        return base.ConvertTo(context, culture, value, destinationType);
      }
    }
  }

}
