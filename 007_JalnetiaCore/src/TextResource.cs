using System;
using System.IO;
using Jalnetia.Graphics;

namespace Jalnetia.Core
{
	/// <summary>
	/// A resource used to hold a text.
	/// </summary>
	public class TextResource : Resource
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public TextResource()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="text">Text.</param>
		public TextResource(string text)
		{
			m_text = text;
		}

		/// <summary>
		/// Constructor from stream.
		/// </summary>
		/// <param name="s">The stream.</param>
		public TextResource(Stream s)
		{
			if(s == null)
			{
				throw new ArgumentNullException("s");
			}

			// Reads the whole stream as text and then closes the caller's stream.
			StreamReader sr = new StreamReader(s);
			m_text = sr.ReadToEnd();
			
			s.Close();
		}

		/// <summary>
		/// The text.
		/// </summary>
		public string Text
		{
			get
			{
				return m_text;
			}
		}

		private string m_text;
	}
}
