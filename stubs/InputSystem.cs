// Stand-in for the Unity engine: the Input System parts that src/ calls. The host holds the pads:
// it sets a stick with Set and presses a button with Press.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    public class StickControl
    {
        Vector2 value;

        public void Set(Vector2 value)
        {
            this.value = value;
        }

        public Vector2 ReadValue()
        {
            return value;
        }
    }

    public class ButtonControl
    {
        int pressedFrame = -1;

        // Seen in the frame that follows the press.
        public void Press()
        {
            pressedFrame = EngineHost.frameCount + 1;
        }

        public bool wasPressedThisFrame => pressedFrame == EngineHost.frameCount;
    }
}

namespace UnityEngine.InputSystem
{
    public class InputDevice
    {
    }

    public class Gamepad : InputDevice
    {
        public StickControl leftStick { get; } = new StickControl();
        public ButtonControl buttonSouth { get; } = new ButtonControl();
        public ButtonControl buttonEast { get; } = new ButtonControl();
    }

    public class InputAction
    {
        readonly InputActionAsset asset;
        readonly StickControl control;

        internal InputAction(InputActionAsset asset, StickControl control)
        {
            this.asset = asset;
            this.control = control;
        }

        // A disabled action reads nothing.
        public T ReadValue<T>() where T : struct
        {
            return asset.enabled ? (T)(object)control.ReadValue() : default;
        }
    }

    public class InputActionAsset
    {
        readonly Dictionary<string, InputAction> actions = new Dictionary<string, InputAction>();

        public bool enabled { get; private set; }

        public void Enable()
        {
            enabled = true;
        }

        public InputAction this[string actionName] => actions[actionName];

        public InputAction AddAction(string name, StickControl binding)
        {
            return actions[name] = new InputAction(this, binding);
        }
    }

    // Enables its actions when it wakes, as Unity's PlayerInput does.
    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions = new InputActionAsset();
        public List<InputDevice> devices = new List<InputDevice>();

        void Awake()
        {
            actions.Enable();
        }
    }
}
