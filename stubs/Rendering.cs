// A stand-in for the game engine's post-processing, not the renderer: a volume whose profile holds
// effect settings as plain values.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public class Volume : Behaviour
    {
        /// <summary>
        /// A plain property here, unlike Unity's Volume.profile, whose getter makes an instance
        /// copy of the shared profile on first read.
        /// </summary>
        public VolumeProfile profile { get; set; }
    }

    public class VolumeProfile : ScriptableObject
    {
        private readonly List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }

        /// <summary>For the host: adds that effect to the profile.</summary>
        public T Add<T>() where T : VolumeComponent, new()
        {
            var component = new T();
            components.Add(component);
            return component;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active { get; set; } = true;
    }

    public class VolumeParameter<T>
    {
        public T value { get; set; }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class Vignette : VolumeComponent
    {
        public VolumeParameter<float> intensity { get; } = new VolumeParameter<float>();
        public VolumeParameter<float> smoothness { get; } = new VolumeParameter<float>();
        public VolumeParameter<Color> color { get; } = new VolumeParameter<Color>();
    }

    public class ChromaticAberration : VolumeComponent
    {
        public VolumeParameter<float> intensity { get; } = new VolumeParameter<float>();
    }

    public class DepthOfField : VolumeComponent
    {
        public VolumeParameter<float> focusDistance { get; } = new VolumeParameter<float>();
        public VolumeParameter<float> aperture { get; } = new VolumeParameter<float>();
        public VolumeParameter<float> focalLength { get; } = new VolumeParameter<float>();
    }
}
