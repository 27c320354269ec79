namespace Jalnetia.Graphics {
using System;

/// <summary>
/// Converts a ColorRGBA to and from its "red green blue alpha" string through ColorRGBA.Parse
/// and ColorRGBA.ToString.
/// </summary>
public class ColorRGBATypeConverter : ColorRGBTypeConverter
{
    protected override object Parse(string s, IFormatProvider fp)
    {
        return ColorRGBA.Parse(s, fp);
    }

    protected override string Format(object value, IFormatProvider fp)
    {
        ColorRGBA color = value as ColorRGBA;
        return color == null ? base.Format(value, fp) : color.ToString(null, fp);
    }
}
} // namespace Jalnetia.Graphics
