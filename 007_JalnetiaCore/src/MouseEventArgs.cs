/*
 * Carries one mouse event: the cursor position, the pressed state of the left, middle and right
 * buttons and of Shift and Ctrl, the MouseButton the event concerns, and a Handled flag.
 * Everything except Handled is fixed at construction. The copy constructor copies all nine fields,
 * so a copy starts with the source's Handled value.
 */
using System;

namespace Jalnetia.Core
{
	[Serializable]
	public class MouseEventArgs : EventArgs
	{
		private MouseButton m_button = MouseButton.None;

		private bool m_handled = false;
		private int m_cursorPositionX;
		private int m_cursorPositionY;
		private bool m_lMouseBtnState;
		private bool m_mMouseBtnState;
		private bool m_rMouseBtnState;
		private bool m_shiftState;
		private bool m_ctrlState;

		public MouseEventArgs(MouseEventArgs e)
		{
			if (e == null) {
				throw new System.ArgumentNullException("e");
			}

			this.m_cursorPositionX = e.m_cursorPositionX;
			this.m_cursorPositionY = e.m_cursorPositionY;
			this.m_lMouseBtnState = e.m_lMouseBtnState;
			this.m_mMouseBtnState = e.m_mMouseBtnState;
			this.m_rMouseBtnState = e.m_rMouseBtnState;
			this.m_shiftState = e.m_shiftState;
			this.m_ctrlState = e.m_ctrlState;
			this.m_button = e.m_button;
			this.m_handled = e.m_handled;
		}

		/// <summary>
		/// Handled is not a parameter here and starts false. The three button-state flags and
		/// mouseButton are stored separately, with no check that they agree.
		/// </summary>
		public MouseEventArgs(int xPos, int yPos, bool lBtn, bool mBtn, bool rBtn, bool shift, bool ctrl, MouseButton mouseButton)
		{
			m_cursorPositionX = xPos;
			m_cursorPositionY = yPos;
			m_lMouseBtnState = lBtn;
			m_mMouseBtnState = mBtn;
			m_rMouseBtnState = rBtn;
			m_shiftState = shift;
			m_ctrlState = ctrl;
			m_button = mouseButton;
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

		public int CursorXPosition
		{
			get {
				return m_cursorPositionX;
			}
		}

		public int CursorYPosition
		{
			get {
				return m_cursorPositionY;
			}
		}

		public bool LeftMouseButtonState
		{
			get {
				return m_lMouseBtnState;
			}
		}

		public bool MiddleMouseButtonState
		{
			get {
				return m_mMouseBtnState;
			}
		}

		public bool RightMouseButtonState
		{
			get {
				return m_rMouseBtnState;
			}
		}

		public bool ShiftButtonState
		{
			get {
				return m_shiftState;
			}
		}

		public bool CtrlButtonState
		{
			get {
				return m_ctrlState;
			}
		}

		/// <summary>
		/// Returns exactly the MouseButton passed to the constructor, or the one copied from the
		/// source event.
		/// </summary>
		public MouseButton Button
		{
			get {
				return m_button;
			}
		}
	}
}
