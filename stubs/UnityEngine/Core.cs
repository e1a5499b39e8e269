// Stand-in of the Unity engine (UnityEngine): the object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform, RectTransform), coroutines and yield instructions, script attributes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    /// <summary>
    /// Only two of Unity's load types exist here; Unity also has others, such as
    /// AfterAssembliesLoaded and SubsystemRegistration.
    /// </summary>
    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1 }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute() { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
        public RuntimeInitializeLoadType loadType { get; private set; }
    }
    public interface ISerializationCallbackReceiver { void OnBeforeSerialize(); void OnAfterDeserialize(); }

    public class Object
    {
        static int s_nextId;
        internal bool m_dead;
        internal readonly int m_id = ++s_nextId;
        string m_name = string.Empty;

        public virtual string name { get { return m_name; } set { m_name = value; } }
        public int GetInstanceID() { return m_id; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override bool Equals(object o) { return o is Object ob ? this == ob : (o == null && m_dead); }
        public override int GetHashCode() { return m_id; }

        static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.m_dead; }
        public static bool operator ==(Object a, Object b) { return ReferenceEquals(a, b) || (!Alive(a) && !Alive(b)); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return Alive(o); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (Alive(obj)) Engine.ScheduleDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { if (Alive(obj)) Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Unity acts only on root objects and warns otherwise, but this stub flags the root of
            // whatever hierarchy the target is in, so a child passed here marks its whole tree.
            if (Alive(go)) go.transform.root.gameObject.m_keep = true;
        }

        public static Object Instantiate(Object original) { return Engine.Clone(original, null, false, null); }
        public static Object Instantiate(Object original, Transform parent) { return Engine.Clone(original, parent, false, null); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Engine.Clone(original, parent, instantiateInWorldSpace, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Clone(original, null, true, new Pose(position, rotation)); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Engine.Clone(original, parent, true, new Pose(position, rotation)); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

        public static Object FindObjectOfType(Type type) { Object[] all = FindObjectsOfType(type); return all.Length > 0 ? all[0] : null; }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in Engine.AllObjects(true))
            {
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.m_components) if (type.IsInstanceOfType(c)) found.Add(c);
            }
            return found.ToArray();
        }
        public static T[] FindObjectsOfType<T>() where T : Object { return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o); }
    }

    internal struct Pose
    {
        public Vector3 position; public Quaternion rotation;
        public Pose(Vector3 p, Quaternion r) { position = p; rotation = r; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true, m_keep;
        string m_tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Transform(), true) { }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }
        internal GameObject(string name, Transform t, bool root)
        {
            this.name = name;
            m_transform = t;
            t.m_gameObject = this;
            m_components.Add(t);
            if (root) Engine.s_roots.Add(this);
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is accepted here, unlike Unity, which throws for a tag that is not defined in
        /// the project's tag list.
        /// </summary>
        public string tag { get { return m_tag; } set { m_tag = value; } }
        public bool CompareTag(string t) { return m_tag == t; }
        public bool activeSelf { get { return m_activeSelf; } }
        public bool activeInHierarchy
        {
            get { return !m_dead && m_activeSelf && (ReferenceEquals(m_transform.m_parent, null) || m_transform.m_parent.m_gameObject.activeInHierarchy); }
        }
        public void SetActive(bool value)
        {
            if (m_dead || m_activeSelf == value) return;
            m_activeSelf = value;
            Engine.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return m_transform;
            if (type == typeof(RectTransform))
            {
                if (m_transform is RectTransform) return m_transform;
                RectTransform rt = new RectTransform();
                m_transform.MoveTo(rt);
                return rt;
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            Engine.Attach(this, c);
            Engine.RefreshComponent(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components) if (type.IsInstanceOfType(c) && !c.m_dead) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in m_components) if (c is T t && !c.m_dead) list.Add(t);
            return list.ToArray();
        }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(GameObject go, bool inactive, List<T> list)
        {
            if (!inactive && !go.activeInHierarchy) return;
            foreach (Component c in go.m_components) if (c is T t && !c.m_dead) list.Add(t);
            foreach (Transform ch in go.m_transform.m_children) Collect(ch.m_gameObject, inactive, list);
        }
        public T GetComponentInParent<T>()
        {
            // Every object up the chain is searched whether it is active or not, unlike Unity's
            // GetComponentInParent, which by default skips components on inactive objects.
            for (Transform t = m_transform; !ReferenceEquals(t, null); t = t.m_parent)
            {
                T c = t.m_gameObject.GetComponent<T>();
                if (c != null && !(c is Object o && !o)) return c;
            }
            return default(T);
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.AllObjects(true))
            {
                // With a slash, any active object whose full path ends in the given text matches,
                // even when that text begins partway through a name, and a leading slash is simply
                // dropped; Unity compares whole names along the path, and a leading slash there
                // limits the match to a root object.
                if (name.IndexOf('/') < 0) { if (go.name == name) return go; }
                else if (go.transform.Path().EndsWith(name.TrimStart('/'), StringComparison.Ordinal)) return go;
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_shownActive;

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject == null ? null : m_gameObject.m_transform; } }
        public override string name { get { return m_gameObject == null ? base.name : m_gameObject.name; } set { if (m_gameObject != null) m_gameObject.name = value; } }
        public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }
        public bool CompareTag(string t) { return m_gameObject.CompareTag(t); }
        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }

        // Engine hooks of the built-in components.
        internal virtual void EngineAttach() { }
        internal virtual void EngineDetach() { }
        internal virtual void EngineActive(bool active) { }
        internal virtual void EngineCloned(Component original) { }
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;
        internal bool m_awoken, m_on, m_started, m_startQueued;

        public bool enabled
        {
            get { return m_enabled; }
            set { if (m_enabled == value) return; m_enabled = value; Engine.RefreshComponent(this); }
        }
        internal bool enabledRaw { get { return m_enabled; } set { m_enabled = value; } }
        public bool isActiveAndEnabled { get { return m_on; } }

        internal virtual void EngineAwake() { }
        internal virtual void EngineEnable() { }
        internal virtual void EngineDisable() { }
        internal virtual void EngineStart() { }
        internal virtual void EngineDestroy() { }
    }

    public class MonoBehaviour : Behaviour
    {
        internal Scripts.Info m_info;
        internal Scripts.Info info { get { return m_info ?? (m_info = Scripts.Get(GetType())); } }

        internal override void EngineAwake() { Scripts.Call(this, info.Awake); }
        internal override void EngineEnable() { Scripts.Call(this, info.OnEnable); }
        internal override void EngineDisable() { Scripts.Call(this, info.OnDisable); }
        internal override void EngineDestroy() { Scripts.Call(this, info.OnDestroy); }
        internal override void EngineStart()
        {
            if (info.Start == null) return;
            object r = Scripts.Call(this, info.Start);
            if (r is IEnumerator e && gameObject.activeInHierarchy) StartCoroutine(e);
        }

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            System.Reflection.MethodInfo m = Scripts.Find(GetType(), methodName, null);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            object r = m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { value });
            return Engine.StartCoroutine(this, r as IEnumerator, methodName);
        }
        public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, c => c.m_name == methodName); }
        public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutines(this, c => c.m_root == routine); }
        public void StopCoroutine(Coroutine routine) { Engine.StopCoroutines(this, c => c == routine); }
        public void StopAllCoroutines() { Engine.StopCoroutines(this, c => true); }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_root;
        internal string m_name;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        internal object m_wait;
        internal int m_frame;
        internal float m_until;
    }
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_done;
        public bool isDone { get { return m_done; } }
        public float progress { get { return m_done ? 1f : 0.9f * m_progress; } }
        internal float m_progress;
        internal void Finish() { m_done = true; m_progress = 1f; }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_pos;
        internal Quaternion m_rot = Quaternion.identity;
        internal Vector3 m_scale = Vector3.one;

        internal void MoveTo(Transform t)
        {
            GameObject go = m_gameObject;
            t.m_gameObject = go; t.m_parent = m_parent; t.m_pos = m_pos; t.m_rot = m_rot; t.m_scale = m_scale;
            t.m_children.AddRange(m_children);
            foreach (Transform c in m_children) c.m_parent = t;
            if (!ReferenceEquals(m_parent, null)) m_parent.m_children[m_parent.m_children.IndexOf(this)] = t;
            go.m_components[go.m_components.IndexOf(this)] = t;
            go.m_transform = t;
            m_dead = true;
        }

        public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, null) || p.m_dead) p = null;
            if (ReferenceEquals(p, m_parent)) return;
            for (Transform a = p; a != null; a = a.m_parent) if (ReferenceEquals(a, this)) return;
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            if (ReferenceEquals(m_parent, null)) Engine.s_roots.Remove(m_gameObject); else m_parent.m_children.Remove(this);
            m_parent = p;
            if (p == null) Engine.s_roots.Add(m_gameObject); else p.m_children.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                m_scale = new Vector3(D(ws.x, ps.x), D(ws.y, ps.y), D(ws.z, ps.z));
            }
            Engine.RefreshTree(m_gameObject);
        }
        static float D(float a, float b) { return b == 0 ? a : a / b; }

        public Vector3 localPosition { get { return m_pos; } set { m_pos = value; } }
        public Quaternion localRotation { get { return m_rot; } set { m_rot = value; } }
        public Vector3 localScale { get { return m_scale; } set { m_scale = value; } }
        public Vector3 position
        {
            get { return m_parent == null ? m_pos : m_parent.TransformPoint(m_pos); }
            set { m_pos = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return m_parent == null ? m_rot : m_parent.rotation * m_rot; }
            set { m_rot = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }
        public Vector3 lossyScale { get { return m_parent == null ? m_scale : Vector3.Scale(m_parent.lossyScale, m_scale); } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 q = m_pos + m_rot * Vector3.Scale(m_scale, p);
            return m_parent == null ? q : m_parent.TransformPoint(q);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (m_parent != null) p = m_parent.InverseTransformPoint(p);
            Vector3 q = Quaternion.Inverse(m_rot) * (p - m_pos);
            return new Vector3(D(q.x, m_scale.x), D(q.y, m_scale.y), D(q.z, m_scale.z));
        }

        public Transform root { get { Transform t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public int childCount { get { return m_children.Count; } }
        public Transform GetChild(int index) { return m_children[index]; }
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.m_children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }
        internal string Path() { return m_parent == null ? name : m_parent.Path() + "/" + name; }
    }

    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// Only anchors, size delta and pivot are modelled, and rect and anchoredPosition are
        /// computed from them alone; there is no offsetMin, offsetMax or layout rebuild as in
        /// Unity.
        /// </summary>
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        Rect ParentRect { get { return m_parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0); } }
        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 size = sizeDelta + Vector2.Scale(anchorMax - anchorMin, pr.size);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
        Vector2 AnchorRef
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 a = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
                return pr.position + Vector2.Scale(a, pr.size);
            }
        }
        public Vector2 anchoredPosition
        {
            get { return (Vector2)localPosition - AnchorRef; }
            set { Vector2 v = value + AnchorRef; localPosition = new Vector3(v.x, v.y, localPosition.z); }
        }
    }
}
