namespace Jalnetia.Graphics {
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

/// <summary>
/// ColorRGB represents a R8G8B8 color.
/// ColorRGB can be parsed from a space separated "red green blue" string
/// format. ColorRGB to be linear (non-gamma corrected) RGB color. Colors
/// are non-negative real numbered values where 1.0 represents full color.
/// </summary>
[Serializable]
[ComVisibleAttribute(true)]
[GuidAttribute("DE4CA877-E048-3F92-B75C-43C1F9DA3993")]
[TypeConverter(typeof(ColorRGBTypeConverter))]
public class ColorRGB
{
    //-----------------------------------------------------
    //
    //  Constructors
    //
    //-----------------------------------------------------
    #region Constructors

    /// <summary>
    /// Default constructor initializes to black color.
    /// </summary>
    public ColorRGB()
    {}

    /// <summary>
    /// Constructor to construct from floating-point red, green, blue values.
    /// </summary>
    /// <param name="red">Red parameter in range [0,1].</param>
    /// <param name="green">Green parameter in range [0,1]</param>
    /// <param name="blue">Blue parameter in range [0,1]</param>
    public ColorRGB(float red, float green, float blue)
    {
        // Channels are stored as given, with no range check. CreateClamp is the way to limit them
        // to [0,1].
        m_red = red;
        m_green = green;
        m_blue = blue;
    }

    /// <summary>
    /// Copy constructor, constructs from a ColorRGB value.
    /// </summary>
    /// <param name="value">Value to copy from.</param>
    public ColorRGB(ColorRGB value)
    {
        if (value == null) 
        {
            throw new ArgumentNullException("value");
        }

        m_red   = value.m_red;
        m_green = value.m_green;
        m_blue  = value.m_blue;
    }

    /// <summary>
    /// Used by the subclass NamedColors to set red, green, and blue..
    /// </summary>
    /// <param name="red">Red parameter in range [0,1].</param>
    /// <param name="green">Green parameter in range [0,1]</param>
    /// <param name="blue">Blue parameter in range [0,1]</param>
    protected void SetRGB(float red, float green, float blue)
    {
        m_red   = red;
        m_green = green;
        m_blue  = blue;
    }
    #endregion
    
    
    //-----------------------------------------------------
    //
    //  Public Properties
    //
    //-----------------------------------------------------
    #region Public Properties
    /// <summary>
    /// Returns the red color value in the range [0,1].
    /// </summary>
    public float Red { get { return m_red; } }

    /// <summary>
    /// Returns the green color value in the range [0,1].
    /// </summary>
    public float Green { get { return m_green; } }

    /// <summary>
    /// Returns the blue color value in the range [0,1].
    /// </summary>
    public float Blue { get { return m_blue; } }

    /// <summary>
    /// Returns an float[3] array representing the three color channels.
    /// </summary>
    public virtual float[] GetArray()
    {
        // A new array is built on every call, so callers may change it without altering this
        // color.
        float[] m_array = new float[3];
        m_array[0] = m_red;
        m_array[1] = m_green;
        m_array[2] = m_blue;
        return m_array;
    }
    #endregion

    //-----------------------------------------------------
    //
    //  Public Methods
    //
    //-----------------------------------------------------
    #region Public Methods

    /// <summary>
    /// Converts a string to a ColorRGB.  The parameter is separatd 
    /// by spaces in the form "red green blue".
    /// </summary>
    /// <param name="s">The string to convert.</param>
    /// <param name="formatProvider">The format provider used to parse each channel.</param>
    /// <returns>A ColorRGB equivalent of the parameter string.</returns>
    public static ColorRGB Parse(string s, IFormatProvider formatProvider)
    {
        if (s == null)
        {
            throw new ArgumentNullException("s");
        }

        // Only the space character separates channels, and the split stops at three pieces. Any
        // extra text joins the blue piece and makes its parse fail, e.g. "1 2 3 4" leaves "3 4".
        // Runs of spaces produce empty pieces, which also fail to parse.
        string[] m_tempStringArray = s.Trim().Split(" ".ToCharArray(), 3);

        // Fewer than two spaces after trimming gives fewer than three pieces, e.g. "1 0" or an
        // empty string.
        if (m_tempStringArray.Length < 3)
        {
            throw new FormatException("Format error in ColorRGB string " + s);
        }
        
        // A null provider means the current culture. Text round-trips with ToString only when both
        // sides use the same culture.
        float m_red   = float.Parse(m_tempStringArray[0], formatProvider);
        float m_green = float.Parse(m_tempStringArray[1], formatProvider);
        float m_blue  = float.Parse(m_tempStringArray[2], formatProvider);

        return new ColorRGB(m_red, m_green, m_blue);
    }

    /// <summary>
    /// Converts a string to a ColorRGB.  The parameter is separatd 
    /// by spaces in the form "red green blue".
    /// </summary>
    /// <param name="s">The string to convert.</param>
    /// <returns>A ColorRGB equivalent of the parameter string.</returns>
    public static ColorRGB Parse(string s)
    {
        return Parse(s, null);
    }

    /// <summary>
    /// ToString() that uses general format ("G") and the local culture
    /// </summary>
    public override string ToString()
    {
        return ToString(null /* format string */,
                        null /* IFormatProvider */);
    }

    /// <summary>
    /// Formats the color or one of its channels.
    /// </summary>
    /// <returns>A string representing this ColorRGB.</returns>
    /// <remarks>
    /// The format is "R G B" with spaces separating each channel value.
    /// </remarks>
    /// <param name="format">
    /// "r", "g" or "b" for a single channel, "G" (the default) for all channels.
    /// </param>
    /// <param name="fp">
    /// The IFormatProvider to use to create the sub-strings.  If null, use the "current" culture.
    /// </param>
    public string ToString(string format, IFormatProvider fp)
    {
        // A null format selects the full "R G B" form, matching the parameterless ToString.
        if (format == null)
            format = "G";

        switch (format)
        {
            case "r": return m_red.ToString(fp);
            case "g": return m_green.ToString(fp);
            case "b": return m_blue.ToString(fp);
            // The single spaces written here are what Parse splits on, so this output parses back
            // under the same provider.
            case "G": return string.Format(fp, "{0} {1} {2}", m_red, m_green, m_blue);
            default:
                throw new FormatException(string.Format(fp, "Invalid format string: '{0}'.", format));
        }
    }
    #endregion

    //-----------------------------------------------------
    //
    //  Public Properties
    //
    //-----------------------------------------------------
    #region Public Properties

    /// <summary>
    /// BlackColor
    /// </summary>
    public static ColorRGB BlackColor { get { return m_black; } }

    /// <summary>
    /// WhiteColor
    /// </summary>
    public static ColorRGB WhiteColor { get { return m_white; } }
    #endregion

    //-----------------------------------------------------
    //
    //  Static Constructions
    //
    //-----------------------------------------------------
    #region Constructions

    static ColorRGB()
    {
        // The parameterless constructor leaves every channel at zero, which is black. These shared
        // instances go to every caller, and only the protected SetRGB changes channels after
        // construction.
        m_black = new ColorRGB();
        m_white = new ColorRGB(1.0f, 1.0f, 1.0f);
    }
    #endregion

    //-----------------------------------------------------
    //
    //  Internal Helper Methods
    //
    //-----------------------------------------------------
    #region Internal Helper Methods

    private static float Clamp(float c)
    {
        // NaN fails both comparisons and is returned unchanged.
        if (c < 0.0f)
        {
            return 0.0f;
        }

        if (c > 1.0f)
        {
            return 1.0f;
        }

        return c;
    }

    /// <summary>
    /// Maps each channel into [0,1], e.g. (1.5, -0.2, 0.4) becomes (1, 0, 0.4).
    /// </summary>
    public static ColorRGB CreateClamp(float red, float green, float blue)
    {
        return new ColorRGB(Clamp(red), Clamp(green), Clamp(blue));
    }

    /// <summary>
    /// Encodes linear to sRGB: a straight segment below 0.0031308 and a power curve above it. For
    /// example 0.002 gives about 0.0258, 0.5 gives about 0.735, and 1 gives 1. Negative input takes
    /// the straight segment, so Pow never sees a negative base.
    /// </summary>
    protected static double CsrgbFromLinear(double c)
    {
        if (c < 0.0031308)
        {
            return 12.92 * c;
        }
        else
        {
            return 1.055 * System.Math.Pow(c, 1.0/2.4) - 0.055;
        }
    }

    /// <summary>
    /// Inverse of CsrgbFromLinear: at or below 0.04045 it divides out the straight segment, above
    /// it undoes the power curve. For example 0.04 gives about 0.0031 and 0.5 gives about 0.214.
    /// </summary>
    protected static double LinearFromKsrgb(double K)
    {
        if (K > 0.04045)
        {
            return System.Math.Pow((K + 0.055)/1.055, 2.4);
        }
        else
        {
            return K/12.92;
        }
    }
    #endregion

    #region Color Space Conversion

    // Gamma correction transcription of the sRGB specification:
    // http://www.w3.org/Graphics/Color/srgb

    /// <summary>
    /// Convert linear RGB to sRGB color.
    /// </summary>
    /// <param name="scRGBColor">Color value to convert.</param>
    /// <returns>The converted color value.</returns>
    public static ColorRGB sRGBFromscRGB(ColorRGB scRGBColor)
    {
        // A null argument throws NullReferenceException at the field read. Results are not
        // clamped, so out-of-range channels stay out of range.
        return new ColorRGB(
            (float)CsrgbFromLinear(scRGBColor.m_red),
            (float)CsrgbFromLinear(scRGBColor.m_green),
            (float)CsrgbFromLinear(scRGBColor.m_blue)
        );
    }

    /// <summary>
    /// Convert sRGB to linear RGB color.
    /// </summary>
    /// <param name="sRGBColor">Color value to convert.</param>
    /// <returns>The converted color value.</returns>
    public static ColorRGB scRGBFromsRGB(ColorRGB sRGBColor)
    {
        return new ColorRGB(
            (float)LinearFromKsrgb(sRGBColor.m_red),
            (float)LinearFromKsrgb(sRGBColor.m_green),
            (float)LinearFromKsrgb(sRGBColor.m_blue)
        );
    }
    #endregion

    //-----------------------------------------------------
    //
    //  Private Fields
    //
    //-----------------------------------------------------
    #region Private Fields

    private float m_red;
    private float m_green;
    private float m_blue;

    private static readonly ColorRGB m_black;
    private static readonly ColorRGB m_white;
    #endregion    
}
} // namespace Jalnetia.Graphics
