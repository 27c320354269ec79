namespace Jalnetia.Graphics {
using System;
using System.ComponentModel;
using System.Globalization;

/// <summary>
/// Converts a ColorRGBA to and from its "red green blue alpha" string through ColorRGBA.Parse
/// and ColorRGBA.ToString.
/// </summary>
public class ColorRGBATypeConverter : ColorRGBTypeConverter
{
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        string s = value as string;
        if (s != null)
        {
            return ColorRGBA.Parse(s, culture ?? CultureInfo.InvariantCulture);
        }
        return base.ConvertFrom(context, culture, value);
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
        ColorRGBA color = value as ColorRGBA;
        if (destinationType == typeof(string) && color != null)
        {
            return color.ToString(null, culture ?? CultureInfo.InvariantCulture);
        }
        return base.ConvertTo(context, culture, value, destinationType);
    }
}
} // namespace Jalnetia.Graphics
