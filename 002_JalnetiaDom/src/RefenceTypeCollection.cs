/*
 * Holds reference type tags as an ordered string list and prints them comma-joined, so scene and
 * link print as scene,link.
 */
using System.Collections.ObjectModel;

namespace Jalnetia.Dom
{
	public class RefenceTypeCollection : Collection<string>
	{
		public override string ToString()
		{
			string[] arr;
			
			arr = ToArray();
			return string.Join(",", arr);
		}

		public string[] ToArray()
		{
			string[] arr = new string[Count];
			
			for (int i = 0; i < Count; ++i)
			{
				arr[i] = this[i];
			}
			
			return arr;
		}
	}
}
