// Stand-in for Unity's Input System (UnityEngine.InputSystem): the keyboard, mouse and gamepad
// with the controls the plug-in reads. The host presses and releases them.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        public static Keyboard current { get; set; }
        public readonly ButtonControl leftArrowKey = new ButtonControl();
        public readonly ButtonControl rightArrowKey = new ButtonControl();
        public readonly ButtonControl shiftKey = new ButtonControl();
    }

    public class Mouse
    {
        public static Mouse current { get; set; }
        public readonly Vector2Control position = new Vector2Control();
    }

    public class Gamepad
    {
        public readonly ButtonControl leftTrigger = new ButtonControl();
        public readonly ButtonControl rightTrigger = new ButtonControl();
        public readonly StickControl leftStick = new StickControl();
        public readonly StickControl dpad = new StickControl();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        public bool isPressed;
    }

    public class Vector2Control
    {
        public Vector2 value;

        public Vector2 ReadValue() => value;
    }

    // A stick or d-pad, by its directions.
    public class StickControl
    {
        public readonly ButtonControl left = new ButtonControl();
        public readonly ButtonControl right = new ButtonControl();
    }
}
