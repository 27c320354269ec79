/*
 * Turns keyboard input into three node events: KeyPressed and KeyReleased from the peripheral
 * keyboard device, and Character from the window manager's translated characters. Subscriptions to
 * both sources are added in OnStart and removed in OnPause and OnStop, so input is forwarded only
 * between start and pause or stop. Each incoming event is wrapped in a new argument object before
 * it is raised. KeyboardSensorNodeKeyEventArgs keeps the modifier keys as one bit set and exposes
 * each modifier as a boolean. The recreate hook is attached at construction and acts only on a
 * started node.
 */
using System;

using Jalnetia.Input;

namespace Jalnetia.Core.Sensors
{
	/// <summary>
	/// Carries a character code and its repeat count as read-only values.
	/// </summary>
	public class KeyboardSensorNodeCharEventArgs : EventArgs
	{
		private int myCharacterCode;
		private int myRepeatCount;

		public KeyboardSensorNodeCharEventArgs(int aCharacterCode,
		                                       int aRepeatCount)
		{
			myCharacterCode = aCharacterCode;
			myRepeatCount = aRepeatCount;
		}

		/// <summary>
		/// Copies both values from another instance, so a null source throws ArgumentNullException
		/// rather than producing zeroed values.
		/// </summary>
		public KeyboardSensorNodeCharEventArgs(KeyboardSensorNodeCharEventArgs e)
		{
			if (e == null)
			{
				throw new System.ArgumentNullException("e");
			}
			myCharacterCode = e.myCharacterCode;
			myRepeatCount = e.myRepeatCount;
		}

		public int CharacterCode
		{
			get
			{
				return myCharacterCode;
			}
		}

		public int RepeatCount
		{
			get
			{
				return myRepeatCount;
			}
		}
	}

	/// <summary>
	/// Carries a key constant plus the modifier keys held with it; the modifiers live in a single
	/// AcceleratorKeys bit set, and ShiftState, CtrlState and AltState each read or write one bit
	/// of it.
	/// </summary>
	public class KeyboardSensorNodeKeyEventArgs : EventArgs
	{
		private AcceleratorKeys myAcceleratorKeys;
		private KeyConstant myKeyConstant;

		public KeyboardSensorNodeKeyEventArgs(AcceleratorKeys someAcceleratorKeys,
		                                      KeyConstant aKeyConstant)
		{
			myAcceleratorKeys = someAcceleratorKeys;
			myKeyConstant = aKeyConstant;
		}

		public KeyboardSensorNodeKeyEventArgs(KeyboardSensorNodeKeyEventArgs e)
		{
			if (e == null)
			{
				throw new System.ArgumentNullException("e");
			}
			myKeyConstant = e.KeyConstant;
			myAcceleratorKeys = e.myAcceleratorKeys;
		}

		public KeyConstant KeyConstant
		{
			get
			{
				return myKeyConstant;
			}

			set
			{
				myKeyConstant = value;
			}
		}

		public bool ShiftState
		{
			get
			{
				return ((myAcceleratorKeys & AcceleratorKeys.Shift) != 0);
			}

			set
			{
				// Setting touches only the Shift bit: with Ctrl|Shift stored, ShiftState = false
				// leaves Ctrl, and true on Ctrl alone gives Ctrl|Shift.
				if (value)
				{
					myAcceleratorKeys |= AcceleratorKeys.Shift;
				}
				else
				{
					myAcceleratorKeys &= ~AcceleratorKeys.Shift;
				}
			}
		}

		public bool CtrlState
		{
			get
			{
				return ((myAcceleratorKeys & AcceleratorKeys.Ctrl) != 0);
			}

			set
			{
				if (value)
				{
					myAcceleratorKeys |= AcceleratorKeys.Ctrl;
				}
				else
				{
					myAcceleratorKeys &= ~AcceleratorKeys.Ctrl;
				}
			}
		}

		public bool AltState
		{
			get
			{
				return ((myAcceleratorKeys & AcceleratorKeys.Alt) != 0);
			}

			set
			{
				if (value)
				{
					myAcceleratorKeys |= AcceleratorKeys.Alt;
				}
				else
				{
					myAcceleratorKeys &= ~AcceleratorKeys.Alt;
				}
			}
		}
	}

	[Node]
	public class KeyboardSensorNode : Node
	{
		#region Members
		public KeyboardSensorNode()
			: base()
		{
			Init();
		}

		public KeyboardSensorNode(string name)
			: base(name)
		{
			Init();
		}

		public event EventHandler<KeyboardSensorNodeCharEventArgs> Character;

		public event EventHandler<KeyboardSensorNodeKeyEventArgs> KeyReleased;

		public event EventHandler<KeyboardSensorNodeKeyEventArgs> KeyPressed;
		#endregion Members

		#region Methods

		/// <summary>
		/// The recreate hook is attached once, here, and only when a runtime exists; the handler
		/// itself then filters on run state.
		/// </summary>
		private void Init()
		{
			if (Runtime.Instance != null)
			{
				PeripheralService.Instance.InputSystemsRecreated += new EventHandler<EventArgs>(Instance_InputSystemsRecreated);
			}
		}

		/// <summary>
		/// This adds handlers without removing any, and only while the node is started.
		/// </summary>
		private void Instance_InputSystemsRecreated(object sender, EventArgs e)
		{
			if (CurrentRunState != Jalnetia.RunStateSystem.RunState.Started)
			{
				return;
			}
			PeripheralService.Instance.Keyboard.KeyboardPressEvent += new EventHandler<MouseKeyboardEventData>(myKeyboardDevice_KeyboardPressEvent);
			PeripheralService.Instance.Keyboard.KeyboardReleaseEvent += new EventHandler<MouseKeyboardEventData>(myKeyboardDevice_KeyboardReleaseEvent);
		}

		/// <summary>
		/// Hooks the device press and release events and the window-manager character event before
		/// the base start runs; OnPause and OnStop remove exactly these three, and a freshly
		/// created delegate removes them because delegates compare equal when their target and
		/// method match.
		/// </summary>
		protected override bool OnStart()
		{
			PeripheralService.Instance.Keyboard.KeyboardPressEvent += new EventHandler<MouseKeyboardEventData>(myKeyboardDevice_KeyboardPressEvent);
			PeripheralService.Instance.Keyboard.KeyboardReleaseEvent += new EventHandler<MouseKeyboardEventData>(myKeyboardDevice_KeyboardReleaseEvent);
			WindowManagerService.Instance.KeyboardEvent += new EventHandler<KeyboardEventArgs>(myWindowManagerService_KeyboardEvent);
			return base.OnStart();
		}

		protected override bool OnPause()
		{
			PeripheralService.Instance.Keyboard.KeyboardPressEvent -= new EventHandler<MouseKeyboardEventData>(myKeyboardDevice_KeyboardPressEvent);
			PeripheralService.Instance.Keyboard.KeyboardReleaseEvent -= new EventHandler<MouseKeyboardEventData>(myKeyboardDevice_KeyboardReleaseEvent);
			WindowManagerService.Instance.KeyboardEvent -= new EventHandler<KeyboardEventArgs>(myWindowManagerService_KeyboardEvent);
			return base.OnPause();
		}

		protected override bool OnStop()
		{
			PeripheralService.Instance.Keyboard.KeyboardPressEvent -= new EventHandler<MouseKeyboardEventData>(myKeyboardDevice_KeyboardPressEvent);
			PeripheralService.Instance.Keyboard.KeyboardReleaseEvent -= new EventHandler<MouseKeyboardEventData>(myKeyboardDevice_KeyboardReleaseEvent);
			WindowManagerService.Instance.KeyboardEvent -= new EventHandler<KeyboardEventArgs>(myWindowManagerService_KeyboardEvent);
			return base.OnStop();
		}

		/// <summary>
		/// Forwards the window manager's translated character, not the raw key, together with its
		/// repeat count.
		/// </summary>
		private void myWindowManagerService_KeyboardEvent(object aSender, KeyboardEventArgs someArgs)
		{
			KeyboardSensorNodeCharEventArgs SNCEA = new KeyboardSensorNodeCharEventArgs(someArgs.CharacterCode,
			                                                                            someArgs.RepeatCount);
			if (Character != null)
			{
				Character(this, SNCEA);
			}
		}

		private void myKeyboardDevice_KeyboardReleaseEvent(object aSender, MouseKeyboardEventData someData)
		{
			// myFlags supplies the modifier bits and myKey the key; press events below are built
			// the same way.
			KeyboardSensorNodeKeyEventArgs KSNKEA = new KeyboardSensorNodeKeyEventArgs(someData.myKeyboardData.myFlags,
			                                                                           someData.myKeyboardData.myKey);
			if (KeyReleased != null)
			{
				KeyReleased(this, KSNKEA);
			}
		}

		private void myKeyboardDevice_KeyboardPressEvent(object aSender, MouseKeyboardEventData someData)
		{
			KeyboardSensorNodeKeyEventArgs KSNKEA = new KeyboardSensorNodeKeyEventArgs(someData.myKeyboardData.myFlags,
			                                                                           someData.myKeyboardData.myKey);
			if (KeyPressed != null)
			{
				KeyPressed(this, KSNKEA);
			}
		}
		#endregion Methods
	}
}
