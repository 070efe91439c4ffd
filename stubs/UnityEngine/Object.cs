// Stand-in for the Unity engine (plain stand-in, not Unity's code): objects, game objects,
// components, transforms, the fixed time step, Start/FixedUpdate and coroutines. No rendering,
// physics or scenes beyond what the plug-in runs through.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("RoR2")]
[assembly: InternalsVisibleTo("R2API")]
[assembly: InternalsVisibleTo("BepInEx")]

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // Like Unity, a destroyed object tests false and compares equal to null.
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => !a && !b || (bool)a && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T Instantiate<T>(T original) where T : Object => (T)Copy(original, true, null, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Copy(original, true, null, position, rotation);

        public static void DontDestroyOnLoad(Object target) => ((target as Component)?.gameObject ?? (GameObject)target).persistent = true;

        /// <summary>
        /// This returns components of every live game object, inactive ones included, unlike Unity,
        /// which leaves out objects on inactive game objects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object => EngineHost.objects.SelectMany(o => o.components.OfType<T>()).ToArray();

        /// <summary>
        /// Destruction takes effect at once here, with OnDisable and OnDestroy run inside the call,
        /// much as DestroyImmediate does; Unity's Destroy waits until after the current update
        /// loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray())
                {
                    Destroy(child.gameObject);
                }
                foreach (var component in go.components.ToArray().Reverse())
                {
                    Destroy(component);
                }
                go.transform.parent = null;
                EngineHost.objects.Remove(go);
            }
            else if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
                if (c is MonoBehaviour b && c.gameObject.live)
                {
                    EngineHost.behaviours.Remove(b);
                    if (b.enabled)
                    {
                        EngineHost.Call(b, "OnDisable");
                    }
                    EngineHost.Call(b, "OnDestroy");
                }
            }
            obj.destroyed = true;
        }

        internal virtual Object CloneObject()
        {
            var copy = (Object)MemberwiseClone();
            copy.name = name + "(Clone)";
            return copy;
        }

        /// <summary>
        /// Copies an object; a game object is copied with its whole hierarchy and components, and
        /// references that lead into the copied hierarchy are pointed at their copies. A live copy
        /// runs Awake on its behaviours; a prefab copy runs nothing.
        /// </summary>
        internal static Object Copy(Object original, bool live, string name, Vector3? position, Quaternion? rotation)
        {
            if (!(original is GameObject go))
            {
                // A component is copied alone and shallowly, without a game object of its own;
                // Unity's Instantiate of a component copies its whole game object and returns the
                // matching component.
                return original.CloneObject();
            }
            var map = new Dictionary<Object, Object>();
            var root = CopyTree(go, map, live);
            root.name = name ?? go.name + "(Clone)";
            foreach (var component in map.Values.OfType<Component>())
            {
                RemapFields(component, map);
            }
            root.transform.parent = null;
            root.transform.localPosition = position ?? go.transform.position;
            root.transform.rotation = rotation ?? go.transform.rotation;
            if (live)
            {
                foreach (var component in map.Values.OfType<Component>().ToArray())
                {
                    // Awake runs here even when the copied object is inactive; Unity waits until
                    // the object is activated.
                    EngineHost.Awaken(component);
                }
            }
            return root;
        }

        static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map, bool live)
        {
            var go = new GameObject(original.name, live) { layer = original.layer };
            go.activeSelf = original.activeSelf;
            go.components.Clear();
            map[original] = go;
            foreach (var component in original.components)
            {
                var copy = (Component)component.MemberwiseClone();
                go.components.Add(copy);
                map[component] = copy;
            }
            go.transform = (Transform)go.components[0];
            foreach (var child in original.transform.children)
            {
                CopyTree(child.gameObject, map, live);
            }
            return go;
        }

        static void RemapFields(object target, Dictionary<Object, Object> map)
        {
            for (var type = target.GetType(); type != null && type != typeof(Object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.FieldType.IsPrimitive && !field.FieldType.IsEnum && field.FieldType != typeof(string))
                    {
                        field.SetValue(target, Remap(field.GetValue(target), map));
                    }
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var copy) ? copy : o;
                case Array array:
                    var newArray = (Array)array.Clone();
                    for (int i = 0; i < newArray.Length; i++)
                    {
                        newArray.SetValue(Remap(newArray.GetValue(i), map), i);
                    }
                    return newArray;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                    {
                        newList.Add(Remap(item, map));
                    }
                    return newList;
            }
            if (value.GetType().IsValueType && !value.GetType().IsPrimitive)
            {
                RemapFields(value, map);
            }
            return value;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool live;
        internal bool persistent;
        public int layer;
        public Transform transform { get; internal set; }
        public bool activeSelf { get; internal set; } = true;

        public GameObject(string name) : this(name, true)
        {
        }

        /// <summary>
        /// A game object that is not live is a prefab: nothing on it runs.
        /// </summary>
        internal GameObject(string name, bool live)
        {
            this.name = name;
            this.live = live;
            transform = AddComponent<Transform>();
            if (live)
            {
                EngineHost.objects.Add(this);
            }
        }

        /// <summary>
        /// This only sets the flag: Start, FixedUpdate and coroutines still run on an inactive
        /// object here, while Unity stops them and calls OnDisable or OnEnable on its behaviours.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            components.Add(component);
            if (live)
            {
                EngineHost.Awaken(component);
            }
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Changing this calls neither OnEnable nor OnDisable, and Awaken never calls OnEnable;
        /// Unity calls them after Awake and on each change.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.Run(this, routine);
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Unlike Unity, this stub runs no Awake or OnEnable on the new instance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public sealed class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Vector3 position
        {
            // Only the parent's position is added; Unity also applies the parent's rotation and
            // scale, and rotation here is not combined with the parent's.
            get => parentTransform ? parentTransform.position + localPosition : localPosition;
            set => localPosition = parentTransform ? value - parentTransform.position : value;
        }

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Transform parent
        {
            get => parentTransform;
            internal set
            {
                // localPosition is kept, so the world position moves with the new parent; Unity's
                // parent setter keeps the world position instead.
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// Finds a child by name; a path such as "a/b" walks down several levels.
        /// </summary>
        public Transform Find(string n)
        {
            var found = this;
            foreach (var part in n.Split('/'))
            {
                found = found?.children.FirstOrDefault(child => child.gameObject.name == part);
            }
            return found;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
        public static float time { get; internal set; }
    }

    /// <summary>
    /// The host's side of the engine, used only by the example and the tests: it steps game time
    /// and keeps the log of errors.
    /// </summary>
    public static class EngineHost
    {
        public static readonly List<string> Log = new List<string>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// Advances game time by whole fixed steps. Each step runs pending Starts, then every
        /// FixedUpdate, then the coroutines whose wait is over.
        /// </summary>
        public static void Step(float seconds)
        {
            for (int i = (int)Math.Ceiling(seconds / Time.fixedDeltaTime - 0.001f); i > 0; i--)
            {
                Time.time += Time.fixedDeltaTime;
                foreach (var b in behaviours.ToArray())
                {
                    Begin(b);
                }
                foreach (var b in behaviours.ToArray())
                {
                    if (b && b.enabled)
                    {
                        Begin(b);
                        Call(b, "FixedUpdate");
                    }
                }
                foreach (var r in routines.ToArray())
                {
                    if (r.resumeAt <= Time.time + 0.0001f)
                    {
                        Advance(r);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the Start of every behaviour that has not started yet.
        /// </summary>
        internal static void RunPendingStarts()
        {
            foreach (var b in behaviours.ToArray())
            {
                Begin(b);
            }
        }

        /// <summary>
        /// A new scene: every live object not kept with DontDestroyOnLoad is destroyed.
        /// </summary>
        internal static void LoadScene()
        {
            foreach (var go in objects.ToArray())
            {
                if (!go.persistent && !go.transform.parent)
                {
                    Object.Destroy(go);
                }
            }
        }

        internal static void LogError(string message)
        {
            Log.Add(message);
            Console.WriteLine("[Error] " + message);
        }

        internal static void Awaken(Component component)
        {
            if (component is MonoBehaviour b)
            {
                b.started = false;
                behaviours.Add(b);
                Call(b, "Awake");
            }
        }

        static void Begin(MonoBehaviour b)
        {
            if (b && b.enabled && !b.started)
            {
                b.started = true;
                Call(b, "Start");
            }
        }

        /// <summary>
        /// Calls a lifecycle method found by name, private ones too, as Unity does; an exception is
        /// logged and the game goes on.
        /// </summary>
        internal static void Call(MonoBehaviour b, string name)
        {
            if (!methods.TryGetValue((b.GetType(), name), out var method))
            {
                for (var type = b.GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[(b.GetType(), name)] = method;
            }
            try
            {
                method?.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                LogError(e.InnerException.ToString());
            }
        }

        internal static Coroutine Run(MonoBehaviour owner, IEnumerator routine)
        {
            var r = new Coroutine { owner = owner, routine = routine };
            routines.Add(r);
            Advance(r);
            return r;
        }

        /// <summary>
        /// Runs a coroutine to its next yield; it ends with its owner.
        /// </summary>
        static void Advance(Coroutine r)
        {
            bool more;
            try
            {
                more = r.owner && r.routine.MoveNext();
            }
            catch (Exception e)
            {
                LogError(e.ToString());
                more = false;
            }
            if (!more)
            {
                routines.Remove(r);
                return;
            }
            // A yield of anything but WaitForSeconds, null included, waits half a fixed step and
            // so resumes on the next Step; Unity resumes such yields on the next frame, which this
            // stub does not have.
            r.resumeAt = Time.time + (r.routine.Current is WaitForSeconds wait ? wait.seconds : Time.fixedDeltaTime / 2);
        }
    }
}
