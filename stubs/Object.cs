// A stand-in for the game engine, not the engine: objects, components and behaviours of one static
// world that Engine runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Unlike Unity, which returns only objects on active GameObjects, this stub also finds
        /// components of inactive ones.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object =>
            Engine.objects.SelectMany(o => o.components).OfType<T>().FirstOrDefault();
    }

    public class ScriptableObject : Object
    {
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = Attach(new Transform());
            Engine.objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// Only sets the flag, unlike Unity, which also calls OnEnable or OnDisable on behaviours
        /// and changes the children's active state in the hierarchy.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>For the host: every component of that type, in the order added.</summary>
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T AddComponent<T>() where T : Component, new()
        {
            T component = Attach(new T());
            GiveSerializerDefaults(component);
            if (component is MonoBehaviour behaviour)
                Engine.added.Add(behaviour);
            return component;
        }

        private T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        /// <summary>
        /// As the engine's loader does: a serialized field left null that holds a string, list, array,
        /// curve or [Serializable] class gets an empty one; references to engine objects stay null.
        /// </summary>
        private static void GiveSerializerDefaults(Component component)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(flags))
                {
                    if (!(field.IsPublic || field.IsDefined(typeof(SerializeField))) || field.GetValue(component) != null)
                        continue;
                    Type t = field.FieldType;
                    if (t == typeof(string))
                        field.SetValue(component, "");
                    else if (t.IsArray)
                        field.SetValue(component, Array.CreateInstance(t.GetElementType(), 0));
                    else if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t))
                        field.SetValue(component, Activator.CreateInstance(t));
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            Engine.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) => Engine.coroutines.Remove(routine);

        public void StopAllCoroutines() => Engine.coroutines.RemoveAll(c => c.owner == this);
    }

    public class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();
        private Transform parent;

        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 localPosition { get; set; }

        /// <summary>A direct child by name, or null.</summary>
        public Transform Find(string name) => children.Find(c => c.gameObject.name == name);

        /// <summary>
        /// Keeps localPosition and localScale as they are, unlike Unity's SetParent, which by
        /// default changes them to keep the world position.
        /// </summary>
        public void SetParent(Transform parent)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }
    }
}
