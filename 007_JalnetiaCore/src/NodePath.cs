using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Jalnetia.Core
{
	/// <summary>
	/// Class for identifying a particular node in a scene either by path or
	/// unique identifier.
	///
	/// The basic path unit is a node, identified either by the nodes name or array index.
	/// Path is made up by identifying descendant nodes (if relative path) or
	/// case sensitive path syntax (see code).
	/// </summary>
	[Serializable]
	public sealed class NodePath
	{
		#region Contruction and Decontruction & Methods

		/// <summary>
		/// Indicates if the specified node name consists of any reserved character.
		/// </summary>
		/// <param name="c">The character to check.</param>
		/// <returns>true= if the specified character is a reserved character.</returns>
		static private bool isReservedChar(char c)
		{
			bool reserved = false;
			switch (c)
			{
				case '#':
				case '.':
				case '/':
				case '[':
				case '\\':
				case ']':
					reserved = true;
					break;
				default:
					reserved = false;
					break;
			}
			return reserved;
		}

		/// <summary>
		/// Splits a path in string form into a path array (decode).
		/// </summary>
		/// <param name="path">The path in string form.</param>
		/// <returns>Array with path elements.</returns>
		static private NodePathPart[] splitDecodePath(string path)
		{
			// Parts are collected in order; a leading '/' becomes a Root part, so "/a/b" yields
			// Root, Name "a", Name "b".
			List<NodePathPart> a = new List<NodePathPart>();
			char[] cparr = path.ToCharArray(); // current path string in char array form.
			int i = 0; // running index of cparr

			if ((cparr.Length > 0)
				&& (cparr[0] == '/'))
			{
				a.Add(new NodePathPart(NodePathPart.PartType.Root));
				i++;
			}

			StringBuilder part = new StringBuilder();
			NodePathPart.PartType curtype = NodePathPart.PartType.Name;
			// Parsing starts past the root slash, if any. The part type changes on each separator,
			// and text builds up until the next separator ends the part.
			for (int j = i; j < cparr.Length;j++)
			{
				switch (cparr[j])
				{
					// A closing bracket only ends index text, so it is dropped; "a[3]" gives Name
					// "a" and Index "3".
					case ']':
						continue;
					case '/':
						// A slash always ends the current part, even an empty one, so "a//b"
						// yields an empty Name part between "a" and "b".
						a.Add(new NodePathPart(curtype, part.ToString()));
						part = new StringBuilder();
						curtype = NodePathPart.PartType.Name;
						break;
					case '.':
						// A second dot straight after a dot ("..") turns the pending empty
						// Property into AnyParent.
						if ((curtype == NodePathPart.PartType.Property)
							&& (part.Length == 0))
						{
							curtype = NodePathPart.PartType.AnyParent;
							break;
						}
						else if (((curtype == NodePathPart.PartType.Name)
								&& (part.Length > 0))
							|| ((curtype == NodePathPart.PartType.Id)
								|| (curtype == NodePathPart.PartType.Property) || (curtype == NodePathPart.PartType.Index)))
						{
							a.Add(new NodePathPart(curtype, part.ToString()));
						}
						part = new StringBuilder();
						curtype = NodePathPart.PartType.Property;
						break;
					case '[':
						a.Add(new NodePathPart(curtype, part.ToString()));
						part = new StringBuilder();
						curtype = NodePathPart.PartType.Index;
						break;
					case '#':
						curtype = NodePathPart.PartType.Id;
						break;
					// A backslash escapes the next character, so "a\.b" is one name "a.b". A
					// trailing backslash reads past the end of the array and throws.
					case '\\':
						j++;
						part.Append(cparr[j]);
						break;
					default:
						// Text after ".." makes it a NamedParent, so "..x" names a specific parent
						// rather than any parent.
						if (curtype == NodePathPart.PartType.AnyParent)
						{
							curtype = NodePathPart.PartType.NamedParent;
						}
						part.Append(cparr[j]);
						break;
				}
			}

			// A trailing ".." has no text but still has to be emitted as AnyParent. Any other
			// empty trailing part is dropped.
			if ((part.Length > 0) || (curtype == NodePathPart.PartType.AnyParent))
			{
				a.Add(new NodePathPart(curtype, part.ToString()));
			}

			return a.ToArray();
		}

		/// <summary>
		/// Encode a string in literal format (used for names).
		/// </summary>
		/// <param name="s">The string in literal format.</param>
		/// <returns>The string in sting format</returns>
		static internal string encode(string s)
		{
			StringBuilder encodedPart = new StringBuilder();
			char[] separatedChars = s.ToCharArray();
			for (int j = 0; j < separatedChars.Length; j++)
			{
				if (isReservedChar(separatedChars[j]))
				{
					encodedPart.Append('\\');
				}
				encodedPart.Append(separatedChars[j]);
			}
			return encodedPart.ToString();
		}

		/// <summary>
		/// Assembles path elements into path in string format (encode).
		/// </summary>
		static private string joinEncodePath(NodePathPart[] patharray)
		{
			StringBuilder arrangedpath = new StringBuilder();
			for (int i = 0; i < patharray.Length; i++)
			{
				string formattedpart = patharray[i].getStringFormat();
				if (i > 0)
				{
					if ((patharray[i-1].Type == NodePathPart.PartType.AnyParent)
						|| (patharray[i - 1].Type == NodePathPart.PartType.Id)
						|| (((patharray[i - 1].Type == NodePathPart.PartType.Index)
							&& (patharray[i].Type != NodePathPart.PartType.Property))
						|| (((patharray[i - 1].Type == NodePathPart.PartType.Name)
							&& (patharray[i].Type != NodePathPart.PartType.Property)
							&& (patharray[i].Type != NodePathPart.PartType.Index))
						|| ((patharray[i - 1].Type == NodePathPart.PartType.NamedParent)
						|| ((patharray[i - 1].Type == NodePathPart.PartType.Property)
							&& (patharray[i].Type != NodePathPart.PartType.Index)
							&& (patharray[i].Type != NodePathPart.PartType.Property))))))
					{
						arrangedpath.Append('/');
					}
				}
				arrangedpath.Append(formattedpart);
			}
			return arrangedpath.ToString();
		}

		/// <summary>
		/// Constructor of an empty path.
		/// </summary>
		public NodePath()
		{
			m_pathParts = new NodePathPart[0];
		}

		/// <summary>
		/// Constructor of a path in string format.
		/// </summary>
		/// <param name="path">Path in string form.</param>
		public NodePath(string path)
		{
			m_pathParts = splitDecodePath(path);
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="srcPath">Source path.</param>
		public NodePath(NodePath srcPath)
		{
			if (srcPath == null)
			{
				throw new ArgumentNullException("srcPath");
			}
			// The parts array is shared with the source path, not copied.
			m_pathParts = srcPath.m_pathParts;
		}

		/// <summary>
		/// Path constructor from array with path parts.
		/// </summary>
		/// <param name="parts">Array with path parts.</param>
		public NodePath(NodePathPart[] parts)
		{
			if (parts == null)
			{
				throw new ArgumentNullException("parts");
			}
			m_pathParts = parts;
		}

		/// <summary>
		/// Path constructor from collection with path parts.
		/// </summary>
		/// <param name="parts">The collection.</param>
		public NodePath(ICollection<NodePathPart> parts)
		{
			if (parts == null)
			{
				throw new ArgumentNullException("parts");
			}
			m_pathParts = new NodePathPart[parts.Count];
			int i = 0;
			foreach (NodePathPart p in parts)
			{
				m_pathParts[i] = p;
				i++;
			}
		}

		#endregion

		#region Properties and Get-Methods

		/// <summary>
		/// Indicates of the path is absolute.
		/// </summary>
		public bool Absolute
		{
			// An Id part at the start anchors the path on its own, so it counts as absolute just
			// like Root.
			get { return ((m_pathParts.Length > 0)
					&& ((m_pathParts[0].Type == NodePathPart.PartType.Root)
						|| (m_pathParts[0].Type == NodePathPart.PartType.Id)));
			}
		}

		/// <summary>
		/// Indicates if the path is relative, i.e. is not absolute.
		/// </summary>
		public bool Relative
		{
			get { return !Absolute; }
		}

		/// <summary>
		/// Gets an array with all the path parts.
		/// </summary>
		public NodePathPart[] PathParts()
		{
			return m_pathParts;
		}

		/// <summary>
		/// Parts enumerator.
		/// </summary>
		public IEnumerable<NodePathPart> Parts
		{
			get
			{
				for (int i = 0; i < m_pathParts.Length; i++)
				{
					yield return m_pathParts[i];
				}
			}
		}

		/// <summary>
		/// Gets path in string format (encode).
		/// </summary>
		/// <returns>Path in string format.</returns>
		public string GetPathString()
		{
			return joinEncodePath(m_pathParts);
		}

		/// <summary>
		/// Returns the encoded path.
		/// </summary>
		public override string ToString()
		{
			return GetPathString();
		}

		/// <summary>
		/// Indexer method, returns a path part by specifying an index.
		/// </summary>
		/// <param name="index">The indexer.</param>
		/// <returns>The path part.</returns>
		public NodePathPart this[int index]
		{
			get { return m_pathParts[index]; }
		}

		/// <summary>
		/// Returns the number of path parts.
		/// </summary>
		/// <returns>Number of path parts.</returns>
		public int Length
		{
			get
			{
				return m_pathParts.Length;
			}
		}

		/// <summary>
		/// Determines if the path is empty, i.e. has no path parts.
		/// </summary>
		public bool Empty
		{
			get
			{
				// Null is also treated as empty, although every constructor shown sets the array.
				return ((m_pathParts == null) || (m_pathParts.Length == 0));
			}
		}

		/// <summary>
		/// Check if the specified path name is valid.
		/// </summary>
		/// <param name="nameToCheck">The name to check.</param>
		public static bool IsPathNameValid(string nameToCheck)
		{
			if (nameToCheck == null)
			{
				throw new ArgumentNullException("nameToCheck");
			}

			char[] separatedChars = nameToCheck.ToCharArray();
			foreach (char c in separatedChars)
			{
				if (isReservedChar(c))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Make a path name valid.
		/// </summary>
		/// <param name="pathName">The path name to check.</param>
		/// <param name="substituteChar">If not valid, substitute the invalid character.</param>
		public static string MakePathNameValid(string pathName, char substituteChar)
		{
			if (pathName == null)
			{
				throw new ArgumentNullException("pathName");
			}

			char[] separatedChars = pathName.ToCharArray();
			for (int i = 0; i < separatedChars.Length; i++)
			{
				// Each reserved character is replaced one for one, so the result has the same
				// length as the input.
				if (isReservedChar(separatedChars[i]))
				{
					separatedChars[i] = substituteChar; 
				}
			}
			return new String(separatedChars);
		}
		#endregion

		#region Members

		/// <summary>
		/// Stores the path parts.
		/// </summary>
		private NodePathPart[] m_pathParts;
		#endregion
	}
}
