/*
 * Checks the colour and image types: clamping into 0..1, conversion between linear scRGB and
 * gamma-encoded sRGB with alpha left alone, parsing and formatting of colour text with rejection
 * of malformed input, and reading pixels out of raw byte buffers of several formats.
 */
using System;
using System.ComponentModel;
using Jalnetia.Graphics;
using Xunit;

namespace Jalnetia.Tests.Graphics
{
	public class GraphicsTests
	{
		[Fact]
		public void ClampingAndColourSpaceConversions()
		{
			Assert.Equal(new[] { 1f, 0f, 0.4f }, ColorRGB.CreateClamp(1.5f, -0.2f, 0.4f).GetArray());
			Assert.Equal(new[] { 1f, 0f, 0.5f, 1f }, ColorRGBA.CreateClamp(2f, -1f, 0.5f, 1.2f).GetArray());
			// 0.002 falls in the linear segment of the sRGB curve, so it becomes 12.92 × 0.002 ≈
			// 0.0258; 0.5 takes the power segment, 1.055 × 0.5^(1/2.4) − 0.055 ≈ 0.735.
			ColorRGB s = ColorRGB.sRGBFromscRGB(new ColorRGB(0.002f, 0.5f, 1f));
			Assert.Equal(0.0258, s.Red, 3);
			Assert.Equal(0.735, s.Green, 3);
			ColorRGB back = ColorRGB.scRGBFromsRGB(s);
			Assert.Equal(0.5, back.Green, 5);
			Assert.Equal(0.002, back.Red, 5);
			// Alpha is opacity: each direction keeps it.
			ColorRGBA a = ColorRGBA.sRGBFromscRGB(new ColorRGBA(0.5f, 0.5f, 0.5f, 0.5f));
			Assert.Equal(0.5, a.Alpha, 5);
			Assert.Equal(0.5, ColorRGBA.scRGBFromsRGB(new ColorRGBA(0.5f, 0.5f, 0.5f, 0.5f)).Alpha, 5);
			// RGB drops alpha, and the default format writes the components space-separated
			// without trailing zeros.
			Assert.Equal("0.25 0.5 1", new ColorRGBA(0.25f, 0.5f, 1f, 0.5f).RGB.ToString(null, null));
		}

		[Theory]
		[InlineData(typeof(ColorRGB), "0.25 0.5 1")]
		[InlineData(typeof(ColorRGBA), "0.25 0.5 1 0.75")]
		public void TypeConvertersRoundTripThroughParse(Type type, string text)
		{
			// Reuses the round-trip check written for the math types.
			new Math.MathTests().TypeConverterRoundTrips(type, text);
		}

		[Fact]
		public void MalformedColourTextIsRejected()
		{
			Assert.Throws<FormatException>(() => ColorRGB.Parse("1 0"));
			Assert.Throws<FormatException>(() => ColorRGBA.Parse("1 0 0 0.5 9"));
			// Text with the right number of parts but alpha 2, outside 0..1, gives a range error
			// instead of a format error.
			Assert.Throws<ArgumentOutOfRangeException>(() => TypeDescriptor.GetConverter(typeof(ColorRGBA)).ConvertFromInvariantString("1 0 0 2"));
			Assert.Throws<FormatException>(() => new ColorRGB().ToString("q", null));
		}

		[Fact]
		public void RawImageReadsPixelsRowMajor()
		{
			byte[] rgb = new byte[4 * 3 * 3];
			// Rows are 4 pixels of 3 bytes, so pixel (1, 2) starts at (2 × 4 + 1) × 3 = 27; 51 /
			// 255 = 0.2, and a format without alpha reads as opaque.
			rgb[27] = 255; rgb[28] = 51; rgb[29] = 0;
			ColorRGBA p = new RawImage(4, 3, PixelFormat.R8G8B8, rgb).ReadPixel(1, 2);
			Assert.Equal(new[] { 1f, 0.2f, 0f, 1f }, p.GetArray());

			byte[] rgba = new byte[2 * 2 * 4];
			// Pixel (1, 1) of a 2-wide, 4-byte image starts at (1 × 2 + 1) × 4 = 12; 102 / 255 =
			// 0.4.
			rgba[12] = 0; rgba[13] = 255; rgba[14] = 0; rgba[15] = 102;
			Assert.Equal(new[] { 0f, 1f, 0f, 0.4f }, new RawImage(2, 2, PixelFormat.R8G8B8A8, rgba).ReadPixel(1, 1).GetArray());

			// Four 16-bit channels take 8 bytes.
			Assert.Equal(8, RawImage.BytesPerPixel(PixelFormat.R16G16B16A16F));
			// A format can have a known size while reading its pixels still throws.
			Assert.Throws<NotImplementedException>(() => new RawImage(1, 1, PixelFormat.R32G32B32F, new byte[12]).ReadPixel(0, 0));
			Assert.Throws<NotImplementedException>(() => RawImage.BytesPerPixel(PixelFormat.Undefined));
		}
	}
}
