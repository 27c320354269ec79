/*
 * Defines the argument types passed with MouseSensorNode's Moved and button events; each value is
 * set once in the constructor and exposed only through getters.
 */
using System;

using Jalnetia.Input;

namespace Jalnetia.Core.Sensors
{
	public class MouseSensorNodeMoveEventArgs : EventArgs
	{
		/// <summary>
		/// Window cursor position, which MouseSensorNode fills from its cache of the last cursor
		/// move.
		/// </summary>
		private int myCursorXPos;
		private int myCursorYPos;
		/// <summary>
		/// Free axis values taken from the mouse device data, separate from the window cursor
		/// position.
		/// </summary>
		private int myXAxisPos;
		private int myYAxisPos;
		private bool myCtrlState;
		private bool myShiftState;

		public MouseSensorNodeMoveEventArgs(int aCursorXPos,
		                                    int aCursorYPos,
		                                    int anXAxisPos,
		                                    int aYAxisPos,
		                                    bool aCtrlState,
		                                    bool aShiftState)
		{
			myCursorXPos = aCursorXPos;
			myCursorYPos = aCursorYPos;
			myXAxisPos = anXAxisPos;
			myYAxisPos = aYAxisPos;
			myCtrlState = aCtrlState;
			myShiftState = aShiftState;
		}

		public int CursorXPosition
		{
			get
			{
				return myCursorXPos;
			}
		}

		public int CursorYPosition
		{
			get
			{
				return myCursorYPos;
			}
		}

		public int XAxisPosition
		{
			get
			{
				return myXAxisPos;
			}
		}

		public int YAxisPosition
		{
			get
			{
				return myYAxisPos;
			}
		}

		public bool CtrlState
		{
			get
			{
				return myCtrlState;
			}
		}

		public bool ShiftState
		{
			get
			{
				return myShiftState;
			}
		}
	}

	public class MouseSensorNodeButtonEventArgs : EventArgs
	{
		/// <summary>
		/// Holds 0, 1 or 2 as assigned by MouseSensorNode, standing for left, middle and right in
		/// clicks, or for the LeftMeta, RightMeta and Menu keys in presses and releases.
		/// </summary>
		private int myButton;
		private int myCursorXPos;
		private int myCursorYPos;
		private bool myCtrlState;
		private bool myShiftState;

		public MouseSensorNodeButtonEventArgs(int aButton,
		                                      int aCursorXPos,
		                                      int aCursorYPos,
		                                      bool aCtrlState,
		                                      bool aShiftState)
		{
			myButton = aButton;
			myCursorXPos = aCursorXPos;
			myCursorYPos = aCursorYPos;
			myCtrlState = aCtrlState;
			myShiftState = aShiftState;
		}

		public int Button
		{
			get
			{
				return myButton;
			}
		}

		public int CursorXPosition
		{
			get
			{
				return myCursorXPos;
			}
		}

		public int CursorYPosition
		{
			get
			{
				return myCursorYPos;
			}
		}

		public bool CtrlState
		{
			get
			{
				return myCtrlState;
			}
		}

		public bool ShiftState
		{
			get
			{
				return myShiftState;
			}
		}

	}
}
