// A stand-in for the game engine, not the engine: the host's frame loop over one static world, with
// time, coroutines, key presses, the player log and random numbers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> added = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int frameCount;
        internal static bool inFrame;
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Runs frames of 1/60 s for that many seconds.</summary>
        public static void Run(float seconds)
        {
            for (int i = (int)Math.Round(seconds * 60); i > 0; i--)
                Frame(1f / 60);
        }

        /// <summary>
        /// One frame: Awake and OnEnable to behaviours added since the last frame, Start to those not
        /// yet started, Update to the enabled ones of active objects, then coroutines, then the keys
        /// are forgotten and a pending scene load is carried out.
        /// </summary>
        public static void Frame(float seconds)
        {
            Time.unscaledDeltaTime = seconds;
            Time.deltaTime = seconds * Time.timeScale;
            frameCount++;
            inFrame = true;

            MonoBehaviour[] fresh = added.ToArray();
            added.Clear();
            foreach (MonoBehaviour behaviour in fresh)
            {
                behaviours.Add(behaviour);
                Call(behaviour, "Awake");
                if (behaviour.enabled)
                    Call(behaviour, "OnEnable");
            }
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (!behaviour.started && behaviour.enabled)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.started && behaviour.enabled && behaviour.gameObject.activeSelf)
                    Call(behaviour, "Update");
            }
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.startFrame < frameCount && coroutines.Contains(coroutine))
                    coroutine.Advance();
            }

            Input.pressed.Clear();
            inFrame = false;
            SceneManager.LoadPending();
        }

        /// <summary>Drops the world: OnDisable to every enabled behaviour, then every object and coroutine.</summary>
        internal static void Clear()
        {
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.enabled)
                    Call(behaviour, "OnDisable");
            }
            objects.Clear();
            added.Clear();
            behaviours.Clear();
            coroutines.Clear();
        }

        private static void Call(MonoBehaviour behaviour, string name)
        {
            var key = (behaviour.GetType(), name);
            if (!methods.TryGetValue(key, out MethodInfo method))
                methods[key] = method = key.Item1.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public static class Time
    {
        /// <summary>The frame's seconds times timeScale.</summary>
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly int startFrame = Engine.frameCount;
        private readonly IEnumerator routine;
        private object waitingFor;
        private float waited;
        private bool finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal void Advance()
        {
            if (waitingFor is WaitForSeconds wait && (waited += Time.deltaTime) < wait.seconds)
                return;
            if (waitingFor is Coroutine inner && !inner.finished)
                return;
            Step();
        }

        internal void Step()
        {
            waited = 0f;
            if (routine.MoveNext())
            {
                waitingFor = routine.Current;
                return;
            }
            finished = true;
            Engine.coroutines.Remove(this);
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public enum KeyCode
    {
        Space = 32
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);

        /// <summary>For the host: the key reads as pressed during the next frame only.</summary>
        public static void Press(KeyCode key) => pressed.Add(key);
    }

    /// <summary>Writes to the player log, which is standard error.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);

        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>An int from min up to, but not including, max.</summary>
        public static int Range(int min, int max) => random.Next(min, max);
    }
}
