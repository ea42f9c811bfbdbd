// A stand-in for the game engine, not the engine: plain components and assets that only hold their
// data; nothing is lit, drawn or heard.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public class ParticleSystem : Component
    {
        private float startSize = 1f;

        public bool isPlaying { get; private set; }
        public MainModule main => new MainModule(this);

        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;

        /// <summary>A view on its system: what is set on a copy is kept by the system.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) => this.system = system;

            public float startSize
            {
                get => system.startSize;
                set => system.startSize = value;
            }
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        /// <summary>The first live camera.</summary>
        public static Camera main => FindObjectOfType<Camera>();
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying { get; private set; }

        /// <summary>For the host: each one-shot played, with its volume scale.</summary>
        public List<(AudioClip clip, float volumeScale)> oneShots { get; } = new List<(AudioClip, float)>();

        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;

        public void PlayOneShot(AudioClip clip, float volumeScale) => oneShots.Add((clip, volumeScale));
    }

    /// <summary>A blank placeholder with a name.</summary>
    public class AudioClip : Object
    {
    }

    /// <summary>A blank placeholder with a name.</summary>
    public class Sprite : Object
    {
    }

    /// <summary>A blank placeholder with a name.</summary>
    public class Texture2D : Object
    {
    }
}
