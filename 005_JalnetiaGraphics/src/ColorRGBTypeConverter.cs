namespace Jalnetia.Graphics {
using System;
using System.ComponentModel;
using System.Globalization;

/// <summary>
/// Converts a ColorRGB to and from its "red green blue" string through ColorRGB.Parse and
/// ColorRGB.ToString. A null culture means the invariant culture.
/// </summary>
public class ColorRGBTypeConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
    }

    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
        return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        string s = value as string;
        if (s != null)
        {
            return Parse(s, culture ?? CultureInfo.InvariantCulture);
        }
        return base.ConvertFrom(context, culture, value);
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
        string s = destinationType == typeof(string) ? Format(value, culture ?? CultureInfo.InvariantCulture) : null;
        return s ?? base.ConvertTo(context, culture, value, destinationType);
    }

    protected virtual object Parse(string s, IFormatProvider fp)
    {
        return ColorRGB.Parse(s, fp);
    }

    /// <summary>
    /// The colour's text, or null when value is no colour.
    /// </summary>
    protected virtual string Format(object value, IFormatProvider fp)
    {
        ColorRGB color = value as ColorRGB;
        return color == null ? null : color.ToString(null, fp);
    }
}
} // namespace Jalnetia.Graphics
