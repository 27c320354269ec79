using System;
using System.Drawing;
using System.IO;

using Jalnetia.Graphics;
using Jalnetia.Deployment;

namespace Jalnetia.Core
{
	/// <summary>
	/// A resource used to hold an graphic image in a pixel format.
	/// </summary>
	public class ImageResource : Resource
	{
		/// <summary>
		/// Describes the format of the image source.
		/// </summary>
		private enum SourceFormat
		{
			/// <summary>
			/// Unknown.
			/// </summary>
			Undefined = 0,
			/// <summary>
			/// Use an old fashioned binary file.
			/// </summary>
			MemoryFile = 1,
			/// <summary>
			/// Use raw pixels.
			/// </summary>
			Raw = 2,
			/// <summary>
			/// Use a graphic image.
			/// </summary>
			Image = 3
		}

		/// <summary>
		/// Constructor.		
		/// </summary>
		public ImageResource()
		{
		}

		/// <summary>
		/// Constructor. Constructs image from pixel array.
		/// </summary>
		/// <param name="width">Horizontal size.</param>
		/// <param name="height">Vertical size.</param>
		/// <param name="format">Pixel format.</param>
		/// <param name="data">Byte array of pixel's data.</param>
		/// <param name="filename">Original filename of resource.</param>
		public ImageResource(int width, int height, PixelFormat format, byte[] data, string filename)
		{
			m_filename = filename;
			m_sourceFormat = SourceFormat.Raw;
			m_width = width;
			m_height = height;
			m_data = new RawImage(width, height, format, data);
		}
		
		/// <summary>
		/// Constructor. Constructs image from raw image.
		/// </summary>
		/// <param name="rawImage">The raw pixels.</param>
		public ImageResource(RawImage rawImage)
		{
			if (rawImage == null)
			{
				throw new ArgumentNullException("rawImage");
			}
			m_sourceFormat = SourceFormat.Raw;
			m_width = rawImage.Width;
			m_height = rawImage.Height;
			m_data = rawImage;
		}

		/// <summary>
		/// Constructor. Constructs image from graphic image.
		/// </summary>
		/// <param name="image">The image.</param>
		public ImageResource(Image image)
		{
			if (image == null)
			{
				throw new ArgumentNullException("image");
			}
			m_sourceFormat = SourceFormat.Image;
			m_width = image.Size.Width;
			// The image itself is kept as the resource data; MemoryFile stays
			// null.
			m_height = image.Size.Height;
			m_data = image;
		}
		
		/// <summary>
		/// Constructor. Constructs image from memory stream (not containing null).
		/// </summary>
		/// <param name="s">The memory stream.</param>
		public ImageResource(Stream s) : this(s, "")
		{
		}

		/// <summary>
		/// Constructor. Constructs image from memory stream (not containing null) and filename
		/// </summary>
		/// <param name="s">The memory stream.</param>
		/// <param name="filename">The filename.</param>
		/// <exception cref="NotSupportedException">If file is too big to read into a memory stream.</exception>
		/// <exception cref="ArgumentNullException">If stream is null.</exception>
		public ImageResource(Stream s, string filename)
		{
			m_filename = filename;
			if (s == null)
			{
				throw new ArgumentNullException("s");
			}

			m_sourceFormat = SourceFormat.MemoryFile;
			// Seeking back to the start requires a seekable stream. The whole stream is read, and
			// then the caller's stream is closed.
			s.Seek(0, SeekOrigin.Begin);

			// read the data
			if (s.Length > Int32.MaxValue)
			{
				throw new NotSupportedException("Image file too large");
			}

			// A zero-length stream is rejected here. MeshResource does not reject one.
			if (s.Length <= 0)
			{
				throw new NotSupportedException("Image file too small");
			}

			int streamLength = (int)s.Length;
			byte[] streamData = new byte[streamLength];
			s.Read(streamData, 0, streamLength);
			s.Close();

			m_fileData = streamData;
		}

		/// <summary>
		/// Gets the memory file.
		/// </summary>
		/// <value>The memory file.</value>
		public byte[] MemoryFile
		{
			get { return m_fileData; }
		}

		/// <summary>
		/// Gets the filename.
		/// </summary>
		/// <value>The filename.</value>
		public string Filename
		{
			get { return m_filename; }
		}

		#region Members
		private object m_data;
		private SourceFormat m_sourceFormat = SourceFormat.MemoryFile;
		private int m_width;
		private int m_height;
		private byte[] m_fileData;
		private string m_filename;
		#endregion
	}
}
