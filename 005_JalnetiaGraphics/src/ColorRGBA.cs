namespace Jalnetia.Graphics {
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

/// <summary>
/// ColorRGBA represents a R8G8B8A8 color.
/// ColorRGBA can be parsed from a space separated "red green blue alpha" string
/// format.  ColorRGBA to be linear (non-gamma corrected) RGBA color.  Colors
/// are non-negative real numbered values where 1.0 represents full color.
/// </summary>
[Serializable]
[ComVisibleAttribute(true)]
[GuidAttribute("10BCB6FA-D16D-3929-9380-725A5C74A15F")]
[TypeConverter(typeof(ColorRGBATypeConverter))]
public class ColorRGBA : ColorRGB
{
    //-----------------------------------------------------
    //
    //  Constructors
    //
    //-----------------------------------------------------
    #region Constructors

    /// <summary>
    /// Default constructor sets RGB channels to black, alpha to fully opaque.
    /// </summary>
    public ColorRGBA()
    {
        // The base parameterless constructor has already left red, green and blue at zero, so only
        // opacity is set here.
        m_alpha = 1.0f;
    }

    /// <summary>
    /// Default constructor sets RGB channels from parameters, alpha is fully opaque.
    /// </summary>
    /// <param name="red">Red parameter in range [0,1].</param>
    /// <param name="green">Green parameter in range [0,1]</param>
    /// <param name="blue">Blue parameter in range [0,1]</param>
    public ColorRGBA(float red, float green, float blue) : base(red, green, blue)
    {
        m_alpha = 1.0f;
    }

    /// <summary>
    /// Constructor to construct from floating-point red, green, blue, alpha values.
    /// </summary>
    /// <param name="red">Red parameter in range [0,1].</param>
    /// <param name="green">Green parameter in range [0,1]</param>
    /// <param name="blue">Blue parameter in range [0,1]</param>
    /// <param name="alpha">Alpha parameter in range [0,1]</param>
    public ColorRGBA(float red, float green, float blue, float alpha) : base(red, green, blue)
    {
        // Only alpha is range-checked; red, green and blue pass through as in the base
        // constructor.
        if (alpha < 0 || alpha > 1)
        {
            throw new ArgumentOutOfRangeException("alpha", "Alpha must be in range [0,1].");
        }

        m_alpha = alpha;
    }

    /// <summary>
    /// Copy constructor, constructs from a ColorRGB value.
    /// </summary>
    /// <param name="value">Value to copy from.</param>
    /// <remarks>Sets m_alpha to 1 (opaque).</remarks>
    public ColorRGBA(ColorRGB value) : base(value)
    {
        if (value == null) 
        {
            throw new ArgumentNullException("value");
        }
        
        // Overload resolution uses the static type of the argument. A ColorRGBA held in a ColorRGB
        // variable therefore arrives here, and its alpha becomes 1.
        m_alpha = 1.0f;
    }

    /// <summary>
    /// Copy constructor, constructs from a ColorRGBA value.
    /// </summary>
    /// <param name="value">Value to copy from.</param>
    public ColorRGBA(ColorRGBA value)
    {
        // This overload chains to the parameterless base constructor, so the null check runs
        // before any channel is read. SetRGB then copies the color.
        if (value == null) 
        {
            throw new ArgumentNullException("value");
        }
        
        SetRGB(value.Red, value.Green, value.Blue);
        m_alpha = value.Alpha;
    }

    #endregion
    
    //-----------------------------------------------------
    //
    //  Public Properties
    //
    //-----------------------------------------------------
    #region Public Properties

    /// <summary>
    /// Returns the alpha value in the range [0,1].
    /// </summary>
    public float Alpha
    {
        get
        {
            return m_alpha;
        }
    }

    /// <summary>
    /// Returns an array of floats representing the four color channels.
    /// </summary>
    public override float[] GetArray()
    {
        // Alpha sits at index 3, after the three channels in base order.
        float[] m_array = new float[4];
        m_array[0] = Red;
        m_array[1] = Green;
        m_array[2] = Blue;
        m_array[3] = m_alpha;
        return m_array;
    }

    /// <summary>
    /// Returns the RGB portion of the color value; no alpha
    /// </summary>
    public ColorRGB RGB
    {
        get
        {
            // A new ColorRGB is returned, so virtual calls on the result such as GetArray and
            // ToString give three values, not four.
            return new ColorRGB(Red, Green, Blue);
        }
    }

    #endregion

    //-----------------------------------------------------
    //
    //  Public Methods
    //
    //-----------------------------------------------------
    #region Public Methods

    /// <summary>
    /// Converts a string to a ColorRGBA.  The parameter is separatd 
    /// by spaces in the form "red green blue alpha".
    /// </summary>
    /// <param name="s">The string to convert.</param>
    /// <param name="formatProvider">The format provider used to parse each channel.</param>
    /// <returns>A ColorRGBA equivalent of the parameter string.</returns>
    public static ColorRGBA Parse(string s, IFormatProvider formatProvider)
    {
        if (s == null) 
        {
            throw new ArgumentNullException("s");
        }
        
        // The split rules are the same as ColorRGB.Parse but with four pieces. Anything after the
        // third space joins the alpha piece and makes it fail to parse.
        string[] m_tempStringArray = s.Trim().Split(" ".ToCharArray(),4);

        if (m_tempStringArray.Length < 4)
        {
            throw new FormatException("Format error in ColorRGBA string " + s);
        }
        
        float m_red   = float.Parse(m_tempStringArray[0], formatProvider);
        float m_green = float.Parse(m_tempStringArray[1], formatProvider);
        float m_blue  = float.Parse(m_tempStringArray[2], formatProvider);
        // An alpha outside [0,1] parses here, but the four-argument constructor then throws
        // ArgumentOutOfRangeException rather than FormatException.
        float m_alpha = float.Parse(m_tempStringArray[3], formatProvider);
                                   
        return new ColorRGBA(m_red, m_green, m_blue, m_alpha);
    }

    /// <summary>
    /// Converts a string to a ColorRGBA.  The parameter is separatd 
    /// by spaces in the form "red green blue alpha".
    /// </summary>
    /// <param name="s">The string to convert.</param>
    /// <returns>A ColorRGBA equivalent of the parameter string.</returns>
    public static ColorRGBA Parse(string s)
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
    /// <returns>A string representing this ColorRGBA.</returns>
    /// <remarks>
    /// The format is "R G B A" with spaces separating each channel value.
    /// </remarks>
    /// <param name="format">
    /// "r", "g", "b" or "a" for a single channel, "G" (the default) for all channels.
    /// </param>
    /// <param name="fp">
    /// The IFormatProvider to use to create the sub-strings.  If null, use the "current" culture.
    /// </param>
    public string ToString(string format, IFormatProvider fp)
    {
        // This method hides the base ToString(string, IFormatProvider) rather than overriding it.
        // A ColorRGBA typed as ColorRGB therefore formats three channels through that overload.
        // The parameterless ToString is virtual and gives four.
        if (format == null)
            format = "G";

        switch (format)
        {
            case "r": return Red.ToString(fp);
            case "g": return Green.ToString(fp);
            case "b": return Blue.ToString(fp);
            case "a": return m_alpha.ToString(fp);
            // The same single-space layout that the four-piece Parse expects.
            case "G": return string.Format(fp, "{0} {1} {2} {3}", 
                                                   Red, Green, Blue, m_alpha);
            default:
                throw new FormatException(string.Format(fp, "Invalid format string: '{0}'.", format));
        }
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
    /// Clamping alpha first keeps the four-argument constructor's range check from throwing for
    /// finite input, e.g. alpha 1.2 becomes 1.
    /// </summary>
    public static ColorRGBA CreateClamp(float red, float green, float blue, float alpha)
    {
        return new ColorRGBA(Clamp(red), Clamp(green), Clamp(blue), Clamp(alpha));
    }
    #endregion

    #region Converstion

    // Gamma correction transcription of the sRGB specification:
    // http://www.w3.org/Graphics/Color/srgb

    /// <summary>
    /// Convert linear RGBA to sRGBA color.
    /// </summary>
    /// <param name="scRGBColor">Color value to convert.</param>
    /// <returns>The converted color value.</returns>
    public static ColorRGBA sRGBFromscRGB(ColorRGBA scRGBColor)
    {
        // Alpha is opacity, not a color, so it is kept as it is. A null argument throws
        // NullReferenceException.
        return new ColorRGBA(
            (float)ColorRGB.CsrgbFromLinear(scRGBColor.Red),
            (float)ColorRGB.CsrgbFromLinear(scRGBColor.Green),
            (float)ColorRGB.CsrgbFromLinear(scRGBColor.Blue),
            scRGBColor.m_alpha
        );
    }

    /// <summary>
    /// Convert sRGBA to linear RGBA color.
    /// </summary>
    /// <param name="sRGBColor">Color value to convert.</param>
    /// <returns>Converted color value.</returns>
    public static ColorRGBA scRGBFromsRGB(ColorRGBA sRGBColor)
    {
        // Alpha is kept as it is here too.
        return new ColorRGBA(
            (float)ColorRGB.LinearFromKsrgb(sRGBColor.Red),
            (float)ColorRGB.LinearFromKsrgb(sRGBColor.Green),
            (float)ColorRGB.LinearFromKsrgb(sRGBColor.Blue),
            sRGBColor.m_alpha
        );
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
    new public static ColorRGBA BlackColor { get { return m_black; } }

    /// <summary>
    /// WhiteColor
    /// </summary>
    new public static ColorRGBA WhiteColor { get { return m_white; } }
    #endregion

    //-----------------------------------------------------
    //
    //  Private Fields
    //
    //-----------------------------------------------------
    #region Private Fields

    private float m_alpha;

    /// <summary>
    /// Both colors are opaque because the constructors used here set alpha to 1. BlackColor and
    /// WhiteColor hide the base properties, so ColorRGB.BlackColor still returns a plain ColorRGB.
    /// </summary>
    private static readonly ColorRGBA m_black = new ColorRGBA();
    private static readonly ColorRGBA m_white = new ColorRGBA(1.0f, 1.0f, 1.0f);
    #endregion
}
} // namespace Jalnetia.Graphics
