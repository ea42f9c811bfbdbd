// A stand-in for the game engine's input system, not the input system: actions that the host
// performs, raised only while enabled.
using System;

namespace UnityEngine.InputSystem
{
    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; set; }
    }

    public class InputAction
    {
        private bool enabled;

        public event Action<CallbackContext> performed;

        public void Enable() => enabled = true;

        public void Disable() => enabled = false;

        /// <summary>For the host: raises performed with that value, only while the action is enabled.</summary>
        public void Perform<T>(T value) where T : struct
        {
            if (enabled)
                performed?.Invoke(new CallbackContext(value));
        }

        public readonly struct CallbackContext
        {
            private readonly object value;

            internal CallbackContext(object value) => this.value = value;

            public T ReadValue<T>() where T : struct => (T)value;
        }
    }
}
