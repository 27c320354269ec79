// Stand-in: the 3D mouse of SpaceMouseInputSystem (see InputDevice). Its input is what is posted
// to it through Move, Press and Release.
using System;

namespace Jalnetia.Input
{
    /// <summary>
    /// A 3D mouse: the cap's motion and its buttons.
    /// </summary>
    public class SpaceMouseDevice : InputDevice, ISpaceMouseDevice
    {
        public event EventHandler<SpacemouseEventData> SpacemouseMoveEvent;

        public event EventHandler<SpacemouseEventData> SpacemousePressEvent;

        public event EventHandler<SpacemouseEventData> SpacemouseReleaseEvent;

        /// <summary>
        /// Posts a motion of the cap along and around its three axes, raised as
        /// SpacemouseMoveEvent on the next update.
        /// </summary>
        public void Move(float anXAxis, float aYAxis, float aZAxis, float anXAxisRot, float aYAxisRot, float aZAxisRot)
        {
            SpacemouseEventData data = new SpacemouseEventData();
            data.myXAxis = anXAxis;
            data.myYAxis = aYAxis;
            data.myZAxis = aZAxis;
            data.myXAxisRot = anXAxisRot;
            data.myYAxisRot = aYAxisRot;
            data.myZAxisRot = aZAxisRot;
            Post(() => Raise(SpacemouseMoveEvent, data));
        }

        public void Press(SpacemouseButton aButton)
        {
            SpacemouseEventData data = new SpacemouseEventData();
            data.myButton = aButton;
            Post(() => Raise(SpacemousePressEvent, data));
        }

        public void Release(SpacemouseButton aButton)
        {
            SpacemouseEventData data = new SpacemouseEventData();
            data.myButton = aButton;
            Post(() => Raise(SpacemouseReleaseEvent, data));
        }
    }
}
