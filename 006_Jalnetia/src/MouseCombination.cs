/*
 * Holds a mouse button together with Shift and Ctrl flags, each reachable through both a public
 * field and a property that reads and writes that same field.
 */
using System.ComponentModel;

namespace Jalnetia
{
    /// <summary>
    /// ExpandableObjectConverter lets a property grid show ButtonState, ShiftState and CtrlState as
    /// expandable child rows, and the Description text is shown for the collapsed entry.
    /// </summary>
    [Description("Expand to see the mouse combination members."), TypeConverter(typeof(ExpandableObjectConverter))]
    public class MouseCombination
    {
        public MouseCombination(MouseButton aButton, bool aShiftState, bool aCtrlState)
        {
            myMouseButton = aButton;
            myShiftState = aShiftState;
            myCtrlState = aCtrlState;
        }

        public MouseButton myMouseButton;
        public MouseButton MouseButton
        {
            get { return myMouseButton; }
            set { myMouseButton = value; }
        }

        public bool myShiftState;
        public bool ShiftState
        {
            get { return myShiftState; }
            set { myShiftState = value; }
        }

        public bool myCtrlState;
        public bool CtrlState
        {
            get { return myCtrlState; }
            set { myCtrlState = value; }
        }
    }
}
