/*
 * Carries one keyboard event's character code and repeat count, both fixed at construction, plus a
 * Handled flag that receivers may set; the copy constructor copies all three, Handled included.
 */
using System;

namespace Jalnetia.Core
{
	[Serializable]
	public class KeyboardEventArgs : EventArgs
	{
		private int myCharacterCode;
		private int myRepeatCount;
		private bool m_handled = false;

		public KeyboardEventArgs(int aCharacterCode, int aRepeatCount)
		{
			myCharacterCode = aCharacterCode;
			myRepeatCount = aRepeatCount;
		}

		/// <summary>
		/// A null source throws ArgumentNullException rather than yielding a default copy.
		/// </summary>
		public KeyboardEventArgs(KeyboardEventArgs e)
		{
			if (e == null) {
				throw new System.ArgumentNullException("e");
			}

			m_handled = e.m_handled;
			myCharacterCode = e.myCharacterCode;
			myRepeatCount = e.myRepeatCount;
		}

		public bool Handled
		{
			set {
				m_handled = value;

			}

			get {
				return m_handled;
			}
		}

		public int CharacterCode
		{
			get {
				return myCharacterCode;
			}
		}

		public int RepeatCount
		{
			get {
				return myRepeatCount;
			}
		}
	}
}
