// Stand-in for UnityEngine (the Unity engine): object model, components, transforms and the lifecycle
// calls. Not Unity's code: a plain replacement written from what the game's scripts call, run by host/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteAlways : Attribute { }

    public class Object
    {
        internal bool destroyed;
        private string objectName;

        public virtual string name { get => objectName; set => objectName = value; }

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// Gives the bare name, while Unity's ToString also appends the object's type in
        /// parentheses.
        /// </summary>
        public override string ToString() => name;
        internal Object CloneMembers() => (Object)MemberwiseClone();

        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            Engine.ScheduleDestroy(obj, Time.time + t);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Clone(original, parent, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Engine.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => Engine.Clone(original, parent, true, position, rotation);

        /// <summary>Every component of type T on live objects of the scene, active or not.</summary>
        internal static IEnumerable<T> FindAll<T>() where T : Component
        {
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (go.destroyed) continue;
                foreach (Component c in go.components.ToArray())
                {
                    if (c is T t && !c.destroyed) yield return t;
                }
            }
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only constructs the instance, while Unity also calls the new object's Awake and
        /// OnEnable.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        public override string name { get => owner?.name; set { if (owner != null) owner.name = value; } }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
        public bool CompareTag(string t) => owner.CompareTag(t);
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour mb && !destroyed && owner != null && owner.activeInHierarchy && mb.awoken)
                {
                    Engine.Call(mb, value ? "OnEnable" : "OnDisable");
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The first step runs even when the GameObject is inactive, while Unity reports an
            // error and starts nothing for an inactive object.
            Coroutine c = new Coroutine(this, routine);
            Engine.coroutines.Add(c);
            c.Step();
            return c;
        }

        /// <summary>Stops only coroutines started by that name, as Unity does; the game starts none by name.</summary>
        public void StopCoroutine(string methodName) { }
        public void StopCoroutine(Coroutine routine) { routine?.Stop(); }
        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Engine.coroutines.ToArray()) if (c.owner == this) c.Stop();
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        private readonly IEnumerator routine;
        private object waiting;
        private float waitUntil;
        internal bool done;
        internal int lastStepFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        /// <summary>As in Unity, a coroutine it is waiting on goes on.</summary>
        internal void Stop()
        {
            done = true;
        }

        internal bool Ready()
        {
            switch (waiting)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= waitUntil - 1e-5f;
                case WaitWhile w: return !w.predicate();
                case Coroutine c: return c.done;
                default: return true;
            }
        }

        internal void Step()
        {
            lastStepFrame = Engine.frameCount;
            bool more;
            try
            {
                more = routine.MoveNext();
            }
            catch (Exception e)
            {
                Engine.ReportException(e);
                more = false;
            }
            if (!more)
            {
                done = true;
                // As in Unity, a coroutine waiting on this one goes on in the same frame.
                foreach (Coroutine waiter in Engine.coroutines.ToArray())
                {
                    if (waiter.waiting == this && !waiter.done) waiter.Step();
                }
                return;
            }
            object current = routine.Current;
            waiting = current;
            if (current is WaitForSeconds w) waitUntil = Time.time + w.seconds;
            else if (current is IEnumerator nested) waiting = owner.StartCoroutine(nested);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitWhile : YieldInstruction
    {
        internal readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
    }

    public static class Time
    {
        public static float timeScale = 1f;
        public static float time { get; internal set; }
        /// <summary>
        /// Every frame counts as a fixed 1/60 s scaled by timeScale, so at timeScale 0.5 deltaTime
        /// is about 0.00833. Unity measures the real time each frame took.
        /// </summary>
        public static float deltaTime => Engine.FrameTime * timeScale;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformComponent;
        internal bool isAsset;
        internal bool activeSelfValue = true;

        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool withTransform)
        {
            this.name = name;
            if (withTransform) AddComponentInternal(typeof(Transform));
            Engine.objects.Add(this);
        }

        public Transform transform => transformComponent;
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !destroyed && activeSelfValue && (transformComponent?.parent == null || transformComponent.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            List<GameObject> subtree = Engine.Subtree(this);
            List<bool> before = subtree.ConvertAll(g => g.activeInHierarchy);
            activeSelfValue = value;
            for (int i = 0; i < subtree.Count; i++)
            {
                GameObject g = subtree[i];
                if (before[i] == g.activeInHierarchy || g.isAsset) continue;
                if (g.activeInHierarchy) Engine.Wake(g);
                else Engine.Sleep(g);
            }
        }

        /// <summary>
        /// Any string is compared as it stands, while Unity reports an error when the tag is not
        /// defined in the project.
        /// </summary>
        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// RequireComponent attributes on the type are ignored, so no required component is added
        /// with it. Unity adds the required components as well.
        /// </summary>
        public Component AddComponent(Type type)
        {
            Component c = AddComponentInternal(type);
            if (c is MonoBehaviour mb && !isAsset) Engine.Added(mb);
            return c;
        }

        internal Component AddComponentInternal(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.owner = this;
            if (c is Transform t)
            {
                Transform old = transformComponent;
                if (old != null)
                {
                    t.CopyFrom(old);
                    components.Remove(old);
                }
                transformComponent = t;
                components.Insert(0, t);
            }
            else
            {
                components.Add(c);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t && !c.destroyed) return t;
            return default;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components) if (c is T t && !c.destroyed) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            // Subtree lists objects breadth-first, so when several objects match, the component
            // found can differ from the one Unity's depth-first search returns.
            foreach (GameObject g in Engine.Subtree(this))
            {
                if (!g.activeInHierarchy && !g.isAsset) continue;
                T t = g.GetComponent<T>();
                if (t != null) return t;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> list = new List<T>();
            // Results come in Subtree's breadth-first order, not in the depth-first order Unity
            // uses.
            foreach (GameObject g in Engine.Subtree(this))
            {
                if (!g.activeInHierarchy && !g.isAsset) continue;
                list.AddRange(g.GetComponents<T>());
            }
            return list.ToArray();
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject g in Engine.objects) if (!g.destroyed && g.tag == tag && g.activeInHierarchy) return g;
            return null;
        }
    }

    public class Transform : Component
    {
        private Vector3 localPositionValue;
        private Quaternion localRotationValue = Quaternion.identity;
        private Vector3 localScaleValue = new Vector3(1f, 1f, 1f);
        private Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();

        internal void CopyFrom(Transform other)
        {
            localPositionValue = other.localPositionValue;
            localRotationValue = other.localRotationValue;
            localScaleValue = other.localScaleValue;
            parentValue = other.parentValue;
            if (parentValue != null) parentValue.children[parentValue.children.IndexOf(other)] = this;
            children.AddRange(other.children);
        }

        public Vector3 localPosition { get => localPositionValue; set => localPositionValue = value; }
        public Quaternion localRotation { get => localRotationValue; set => localRotationValue = value; }
        public Vector3 localScale { get => localScaleValue; set => localScaleValue = value; }

        public Vector3 position
        {
            get => parentValue == null ? localPositionValue : parentValue.TransformPoint(localPositionValue);
            set => localPositionValue = parentValue == null ? value : parentValue.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentValue == null ? localRotationValue : parentValue.rotation * localRotationValue;
            set => localRotationValue = parentValue == null ? value : Inverse(parentValue.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value.x, value.y, value.z); }

        public Vector3 lossyScale => parentValue == null ? localScaleValue : Scale(parentValue.lossyScale, localScaleValue);
        public Vector3 right => rotation * new Vector3(1f, 0f, 0f);
        public Vector3 up => rotation * new Vector3(0f, 1f, 0f);

        public Transform parent { get => parentValue; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPositionValue + localRotationValue * Scale(localScaleValue, p);
            return parentValue == null ? local : parentValue.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 world)
        {
            Vector3 p = parentValue == null ? world : parentValue.InverseTransformPoint(world);
            Vector3 q = Inverse(localRotationValue) * (p - localPositionValue);
            return new Vector3(Div(q.x, localScaleValue.x), Div(q.y, localScaleValue.y), Div(q.z, localScaleValue.z));
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            parentValue?.children.Remove(this);
            parentValue = newParent;
            newParent?.children.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
            Vector3 ps = newParent == null ? new Vector3(1f, 1f, 1f) : newParent.lossyScale;
            localScaleValue = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
        }

        internal void DetachFromParent()
        {
            parentValue?.children.Remove(this);
            parentValue = null;
        }

        private static float Div(float a, float b) => b == 0f ? 0f : a / b;
        private static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        private static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// Reads and writes only the local position's x and y and takes no account of anchors or
        /// pivot, which Unity's anchoredPosition is measured against.
        /// </summary>
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
    }

    /// <summary>The stand-in's own state: the scene's objects, the frame loop and the lifecycle calls.</summary>
    internal static class Engine
    {
        internal const float FrameTime = 1f / 60f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        internal static readonly List<MonoBehaviour> pendingWake = new List<MonoBehaviour>();
        private static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        internal static int loading;
        internal static int frameCount;
        internal static string pendingScene;

        internal static void Clear()
        {
            foreach (GameObject g in objects.ToArray()) g.destroyed = true;
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            pendingWake.Clear();
            loading = 0;
            frameCount = 0;
            pendingScene = null;
            Time.time = 0f;
            Time.timeScale = 1f;
        }

        internal static List<GameObject> Subtree(GameObject root)
        {
            List<GameObject> list = new List<GameObject> { root };
            for (int i = 0; i < list.Count; i++)
            {
                foreach (Transform child in list[i].transform.children) list.Add(child.gameObject);
            }
            return list;
        }

        internal static MethodInfo Find(Type type, string methodName)
        {
            if (methodCache.TryGetValue((type, methodName), out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (found != null) break;
            }
            methodCache[(type, methodName)] = found;
            return found;
        }

        internal static void Call(MonoBehaviour mb, string methodName)
        {
            MethodInfo m = Find(mb.GetType(), methodName);
            if (m == null) return;
            try
            {
                object result = m.Invoke(mb, null);
                if (result is IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                ReportException(e.InnerException ?? e);
            }
        }

        internal static void ReportException(Exception e)
        {
            Console.Error.WriteLine(e);
            StandInHost.Report("exception: " + e.GetType().Name + ": " + e.Message);
        }

        internal static void Added(MonoBehaviour mb)
        {
            behaviours.Add(mb);
            if (loading > 0) pendingWake.Add(mb);
            else if (mb.gameObject.activeInHierarchy) WakeOne(mb);
        }

        private static void WakeOne(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable");
        }

        internal static void Wake(GameObject g)
        {
            if (loading > 0) return;
            foreach (Component c in g.components.ToArray()) if (c is MonoBehaviour mb) WakeOne(mb);
        }

        internal static void Sleep(GameObject g)
        {
            foreach (Component c in g.components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.awoken && mb.enabled) Call(mb, "OnDisable");
                    foreach (Coroutine co in coroutines) if (co.owner == mb) co.done = true;
                }
            }
        }

        internal static void EndLoading()
        {
            if (--loading > 0) return;
            List<MonoBehaviour> list = new List<MonoBehaviour>(pendingWake);
            pendingWake.Clear();
            foreach (MonoBehaviour mb in list)
            {
                if (!mb.destroyed && mb.gameObject.activeInHierarchy) WakeOne(mb);
            }
        }

        internal static void ScheduleDestroy(Object obj, float at)
        {
            pendingDestroy.Add((obj, at));
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject g)
            {
                List<GameObject> subtree = Subtree(g);
                foreach (GameObject s in subtree)
                {
                    bool active = s.activeInHierarchy;
                    foreach (Component c in s.components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb.awoken)
                        {
                            if (active && mb.enabled) Call(mb, "OnDisable");
                            Call(mb, "OnDestroy");
                        }
                    }
                }
                g.transform.DetachFromParent();
                foreach (GameObject s in subtree)
                {
                    foreach (Component c in s.components) c.destroyed = true;
                    s.destroyed = true;
                    objects.Remove(s);
                }
            }
            else if (obj is Component c)
            {
                // Destroying a Transform silently does nothing here. Unity also keeps the
                // Transform but logs an error.
                if (c is Transform) return;
                if (c is MonoBehaviour mb && mb.awoken)
                {
                    if (mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "OnDisable");
                    Call(mb, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        internal static void Frame()
        {
            frameCount++;
            Time.time += Time.deltaTime;
            UnityEngine.InputSystem.InputRuntime.BeginFrame();

            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (Runs(mb) && !mb.started)
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
            foreach (MonoBehaviour mb in behaviours.ToArray()) if (Runs(mb) && mb.started) Call(mb, "Update");
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || c.lastStepFrame == frameCount) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)
                {
                    c.done = true;
                    continue;
                }
                if (c.Ready()) c.Step();
            }
            coroutines.RemoveAll(c => c.done);
            foreach (MonoBehaviour mb in behaviours.ToArray()) if (Runs(mb) && mb.started) Call(mb, "LateUpdate");

            foreach (var entry in pendingDestroy.ToArray())
            {
                if (entry.at > Time.time + 1e-5f) continue;
                pendingDestroy.Remove(entry);
                DestroyNow(entry.obj);
            }
            behaviours.RemoveAll(mb => mb.destroyed);

            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                StandInHost.LoadScene(scene);
            }
        }

        private static bool Runs(MonoBehaviour mb) => !mb.destroyed && mb.awoken && mb.enabled && mb.gameObject.activeInHierarchy;

        internal static void DestroyScene()
        {
            foreach (GameObject g in objects.ToArray())
            {
                if (!g.destroyed && g.transform.parent == null) DestroyNow(g);
            }
            coroutines.Clear();
            pendingDestroy.Clear();
            behaviours.RemoveAll(mb => mb.destroyed);
        }

        internal static T Clone<T>(T original, Transform parent, bool placed, Vector3 position, Quaternion rotation) where T : Object
        {
            // A ScriptableObject comes back as the same instance, while Unity's Instantiate
            // returns a new copy of it.
            if (original is ScriptableObject) return original;
            GameObject source = original is GameObject go ? go : (original as Component).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneObject(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Value is Component c && !(c is Transform)) Remap(c, map);
            }
            List<GameObject> made = Subtree(root);
            if (parent != null) root.transform.SetParent(parent, false);
            if (placed)
            {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
            root.name = source.name + "(Clone)";
            loading++;
            foreach (GameObject g in made)
            {
                foreach (Component c in g.components) if (c is MonoBehaviour mb) Added(mb);
            }
            EndLoading();
            return (T)map[original];
        }

        private static GameObject CloneObject(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject clone = new GameObject(source.name, false);
            clone.layer = source.layer;
            clone.tag = source.tag;
            clone.activeSelfValue = source.activeSelf;
            map[source] = clone;
            foreach (Component c in source.components)
            {
                Component copy;
                if (c is Transform t)
                {
                    Transform nt = (Transform)clone.AddComponentInternal(t.GetType());
                    nt.localPosition = t.localPosition;
                    nt.localRotation = t.localRotation;
                    nt.localScale = t.localScale;
                    copy = nt;
                }
                else
                {
                    // MemberwiseClone copies every field, private and unserialized ones included,
                    // and any reference that Remap does not replace stays shared with the
                    // original. Unity's Instantiate copies only serialized fields, deep-copies
                    // serializable classes and gives the other fields their initial values.
                    copy = (Component)c.CloneMembers();
                    copy.owner = clone;
                    copy.destroyed = false;
                    if (copy is MonoBehaviour mb)
                    {
                        mb.awoken = false;
                        mb.started = false;
                    }
                    clone.components.Add(copy);
                }
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childClone = CloneObject(child.gameObject, map);
                childClone.transform.SetParent(clone.transform, false);
            }
            return clone;
        }

        private static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        private static List<FieldInfo> Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out List<FieldInfo> list)) return list;
            list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.FieldType.IsValueType && !f.IsInitOnly) list.Add(f);
                }
            }
            fieldCache[type] = list;
            return list;
        }

        private static void Remap(Component c, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(c.GetType()))
            {
                object value = f.GetValue(c);
                if (value == null) continue;
                if (value is Object o)
                {
                    if (map.TryGetValue(o, out Object mapped)) f.SetValue(c, mapped);
                }
                else if (value is Array array)
                {
                    Array copy = (Array)array.Clone();
                    for (int i = 0; i < copy.Length; i++)
                    {
                        if (copy.GetValue(i) is Object e && map.TryGetValue(e, out Object m)) copy.SetValue(m, i);
                    }
                    f.SetValue(c, copy);
                }
                else if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
                {
                    IList copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object e in list) copy.Add(e is Object eo && map.TryGetValue(eo, out Object m) ? m : e);
                    f.SetValue(c, copy);
                }
            }
        }
    }
}
