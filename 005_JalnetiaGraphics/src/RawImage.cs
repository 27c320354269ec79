/*
 * RawImage holds a width, a height, a pixel format and a raw byte buffer, and reads single pixels
 * back out as ColorRGBA values. BytesPerPixel gives the byte size of one pixel for a format, and
 * ReadPixel uses it to find a pixel's offset in rows packed one after another. ReadPixel decodes
 * only the two 8-bit formats, scaling each byte to the [0,1] range; any other format throws
 * NotImplementedException.
 */
namespace Jalnetia.Graphics {
using System;

/// <summary>
/// Enumeration listing the supported pixel formats by the system
/// </summary>
[Serializable]
public enum PixelFormat
{
    /// <summary>
    /// Undefined is the enum's zero value, so an image built with the parameterless constructor has
    /// this format.
    /// </summary>
    Undefined = 0,
    R8G8B8 = 1,
    R8G8B8A8 = 2,

    /// <summary>
    /// BytesPerPixel sizes these formats at 2 bytes per channel for the 16-bit ones and 4 bytes for
    /// the 32-bit ones.
    /// </summary>
    R16G16B16F = 1024,
    R16G16B16A16F = 1025,
    R32G32B32F = 1026,
    R32G32B32A32F = 1027
}

[Serializable]
public class RawImage
{
    private byte[] m_data;
    private int    m_width;
    private int    m_height;
    private PixelFormat m_pixelFormat;

    //-----------------------------------------------------
    //
    //  Constructors
    //
    //-----------------------------------------------------
    #region Constructors

    public RawImage()
    {

    }

    /// <summary>
    /// The array is stored by reference, so later changes to the caller's buffer show through
    /// RawData and ReadPixel.
    /// </summary>
    public RawImage(int width, int height, PixelFormat format, byte[] data)
    {
        m_data = data;
        m_width = width;
        m_height = height;
        m_pixelFormat = format;
    }
    #endregion

    //-----------------------------------------------------
    //
    //  Public Properties
    //
    //-----------------------------------------------------
    #region Public Properties

    public int Width
    {
        get
        {
            return m_width;
        }
    }

    public int Height
    {
        get
        {
            return m_height;
        }
    }

    public PixelFormat PixelFormat
    {
        get
        {
            return m_pixelFormat;
        }
    }

    public byte[] RawData
    {
        get
        {
            return m_data;
        }
    }
    #endregion

    //-----------------------------------------------------
    //
    //  Methods
    //
    //-----------------------------------------------------
    #region Methods
    public static int BytesPerPixel(PixelFormat pf)
    {
        switch (pf)
        {
            case PixelFormat.Undefined:
                throw new NotImplementedException();
            case PixelFormat.R8G8B8:
                return 3;
            case PixelFormat.R8G8B8A8:
                return 4;
            case PixelFormat.R16G16B16F:
                return 6;
            case PixelFormat.R16G16B16A16F:
                return 8;
            case PixelFormat.R32G32B32F:
                return 12;
            case PixelFormat.R32G32B32A32F:
                return 16;
            default:
                throw new NotImplementedException();
        }
    }

    public ColorRGBA ReadPixel(int x, int y)
    {
        int bytesPerPixel = BytesPerPixel(m_pixelFormat);
        int bytesPerRow = bytesPerPixel * m_width;

        // For R8G8B8A8 with width 10, pixel (2,3) gives bytesPerRow 40 and position 40*3 + 2*4 =
        // 128.
        int position = (bytesPerRow * y) + (x * bytesPerPixel);

        switch (m_pixelFormat)
        {
            case PixelFormat.R8G8B8:
                // Dividing by 255 maps byte 0 to 0.0 and 255 to 1.0; the three-argument
                // constructor sets alpha to opaque.
                return new ColorRGBA((float)m_data[position]/255f,
                                     (float)m_data[position+1]/255f,
                                     (float)m_data[position+2]/255f);

            case PixelFormat.R8G8B8A8:
                // Byte/255 always lies within [0,1], so the alpha range check passes.
                return new ColorRGBA((float)m_data[position]/255f,
                                     (float)m_data[position+1]/255f,
                                     (float)m_data[position+2]/255f,
                                     (float)m_data[position+3]/255f);

            default:
                throw new NotImplementedException();
        }
    }
    #endregion

}
} // namespace Jalnetia.Graphics
