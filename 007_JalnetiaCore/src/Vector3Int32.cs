using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.ComponentModel;

namespace Jalnetia.Core
{
  /// <summary>
  /// An immutable type representing a vector with three member variables of type System.Int32, named x, y and z.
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
  [TypeConverter(typeof(Vector3Int32Converter))]
  public sealed class Vector3Int32
  {
    private int m_x;
    private int m_y;
    private int m_z;

    public Vector3Int32() {}

    /// <summary>
    /// Sets the x,y and z value of the Vector3Int32 instance.
    /// </summary>
    /// <param name="x">The value to set as member x.</param>
    /// <param name="y">The value to set as member y.</param>
    /// <param name="z">The value to set as member z.</param>
    public Vector3Int32(int x, int y, int z)
    {
      m_x = x;
      m_y = y;
      m_z = z;
    }

    /// <summary>
    /// Returns the x value.
    /// </summary>
    /// <returns>The x value of the Vector3Int32 instance</returns>
    public int X
    {
      get { return m_x; }
    }

    /// <summary>
    /// Returns the y value.
    /// </summary>
    /// <returns>The y value of the Vector3Int32 instance</returns>
    public int Y
    {
      get { return m_y; }
    }

    /// <summary>
    /// Returns the z value.
    /// </summary>
    /// <returns>The z value of the Vector3Int32 instance</returns>
    public int Z
    {
      get { return m_z; }
    }

    /// <summary>
    /// Exact runtime type match is required; since the class is sealed this only rules out other
    /// types.
    /// </summary>
    public override bool  Equals(object obj)
    {
      if (obj == null || GetType() != obj.GetType()) return false;

      Vector3Int32 vector = (Vector3Int32)obj;

      if (m_x != vector.m_x) return false;
      if (m_y != vector.m_y) return false;
      if (m_z != vector.m_z) return false;
      return true;
    }

    public override int GetHashCode()
    {
      // Example: (1,2,3) gives 1 ^ 6 ^ 15 = 8.
      return (m_x.GetHashCode() ^ 3 * m_y.GetHashCode() ^ 5 * m_z.GetHashCode());
    }

    /// <summary>
    /// JalnetiaVector3Int32 converter. The converter was created for XML conversion use. 
    /// </summary>
    internal class Vector3Int32Converter : TypeConverter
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
        if (destinationType == typeof(Vector3Int32))
          return true;
        else
          return base.CanConvertTo(context, destinationType);
      }

      /// <summary>
      /// Convert from a given source to Vector3Int32 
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
          // int.Parse throws. Parts beyond the third are ignored.
          string[] split = System.Text.RegularExpressions.Regex.Split(vectorString, "\\s");

          if (split.Length < 3)
            throw new FormatException("Format error in Vector3Int32 string " + vectorString);

          // int.Parse uses the current culture rather than the culture argument, and throws
          // OverflowException outside the Int32 range.
          int x = int.Parse(split[0]);
          int y = int.Parse(split[1]);
          int z = int.Parse(split[2]);

          return new Vector3Int32(x, y, z);
        }
        else
          return base.ConvertFrom(context, culture, value);
      }

      /// <summary>
      /// Convert from Vector3Int32 to a given destination type.
      /// </summary>
      /// <param name="context"></param>
      /// <param name="culture"></param>
      /// <param name="value"></param>
      /// <param name="destinationType"></param>
      /// <returns></returns>
      public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
      {
        // Formatting uses the culture argument, while parsing uses the current culture.
        if (value is Vector3Int32 && (destinationType == typeof(System.String)))
        {
          Vector3Int32 vector = value as Vector3Int32;

          return String.Format(culture, "{0} {1} {2}", vector.X, vector.Y, vector.Z);
        }

        return base.ConvertTo(context, culture, value, destinationType);
      }
    }
  }
}
