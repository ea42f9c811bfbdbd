// A stand-in for the game engine's scene loading, not the engine: the host registers a builder for
// each build index, and a load drops the old world and runs the builder.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        private static Scene activeScene;
        private static int? pending;

        /// <summary>For the host: the scene builders, by build index.</summary>
        public static List<Action> builders { get; } = new List<Action>();

        public static Scene GetActiveScene() => activeScene;

        /// <summary>Called during a frame, the load happens at its end; between frames, at once.</summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            pending = sceneBuildIndex;
            if (!Engine.inFrame)
                LoadPending();
        }

        internal static void LoadPending()
        {
            if (pending is not int index)
                return;
            pending = null;
            Engine.Clear();
            activeScene = new Scene { buildIndex = index };
            builders[index]();
        }
    }
}
