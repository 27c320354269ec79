namespace Jalnetia.Graphics {
using System;
using System.ComponentModel;
using System.Globalization;

/// <summary>
/// Converts a ColorRGB to and from its "red green blue" string through ColorRGB.Parse and
/// ColorRGB.ToString.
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
            return ColorRGB.Parse(s, culture ?? CultureInfo.InvariantCulture);
        }
        return base.ConvertFrom(context, culture, value);
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
        ColorRGB color = value as ColorRGB;
        if (destinationType == typeof(string) && color != null)
        {
            return color.ToString(null, culture ?? CultureInfo.InvariantCulture);
        }
        return base.ConvertTo(context, culture, value, destinationType);
    }
}
} // namespace Jalnetia.Graphics
