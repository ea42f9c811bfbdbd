// A stand-in for the game engine, not the engine: UI components that only hold their data, the
// readme's style sheet and the audio namespace.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public float fillAmount { get; set; } = 1f;
        public Sprite sprite { get; set; }
    }

    public class Text : Behaviour
    {
        public string text { get; set; } = "";
        public Color color { get; set; }
    }

    public class Button : Behaviour
    {
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public class ButtonClickedEvent
        {
            private readonly List<Action> listeners = new List<Action>();

            public void AddListener(Action call) => listeners.Add(call);

            public void Invoke()
            {
                foreach (Action listener in listeners.ToArray())
                    listener();
            }
        }
    }
}

namespace UnityEngine.UIElements
{
    public class StyleSheet : ScriptableObject
    {
    }
}

namespace UnityEngine.Audio
{
    /// <summary>An empty placeholder, only so that the namespace exists.</summary>
    public class AudioMixer : Object
    {
    }
}
