// Stand-in of the Unity engine (UnityEngine): the host class that boots and steps the simulated player
// (frame loop in Unity's order, lifecycle calls by reflection, coroutines, destruction, cloning, domain
// reload), and lets a host press buttons, set toggles, type, touch and list what is on screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    internal static class Scripts
    {
        internal sealed class Info
        {
            public MethodInfo Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy,
                OnApplicationPause, OnCollisionEnter2D, OnGUI;
        }
        static readonly Dictionary<Type, Info> s_cache = new Dictionary<Type, Info>();
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static MethodInfo Find(Type t, string name, Type[] args)
        {
            for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(All))
                {
                    if (m.Name != name) continue;
                    if (args == null) return m;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == args.Length && ps.Select(p => p.ParameterType).SequenceEqual(args)) return m;
                }
            }
            return null;
        }
        static MethodInfo Find(Type t, string name) { return Find(t, name, System.Type.EmptyTypes); }

        internal static Info Get(Type t)
        {
            Info i;
            if (s_cache.TryGetValue(t, out i)) return i;
            // Only these messages are looked up and sent; Unity also dispatches others, such as
            // OnApplicationQuit, OnApplicationFocus and the trigger callbacks, which are never
            // called in this stub.
            i = new Info
            {
                Awake = Find(t, "Awake"), OnEnable = Find(t, "OnEnable"), Start = Find(t, "Start"),
                Update = Find(t, "Update"), FixedUpdate = Find(t, "FixedUpdate"), LateUpdate = Find(t, "LateUpdate"),
                OnDisable = Find(t, "OnDisable"), OnDestroy = Find(t, "OnDestroy"), OnGUI = Find(t, "OnGUI"),
                OnApplicationPause = Find(t, "OnApplicationPause", new[] { typeof(bool) }),
                OnCollisionEnter2D = Find(t, "OnCollisionEnter2D", new[] { typeof(Collision2D) }) ?? Find(t, "OnCollisionEnter2D"),
            };
            s_cache[t] = i;
            return i;
        }

        static readonly Dictionary<MethodInfo, bool> s_takesArg = new Dictionary<MethodInfo, bool>();
        internal static object Call(MonoBehaviour mb, MethodInfo m, object arg = null)
        {
            if (m == null) return null;
            bool takes;
            if (!s_takesArg.TryGetValue(m, out takes)) s_takesArg[m] = takes = m.GetParameters().Length > 0;
            try { return m.Invoke(mb, takes ? new[] { arg } : null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); }
            return null;
        }
    }

    public static class Engine
    {
        internal static readonly List<GameObject> s_roots = new List<GameObject>();
        static readonly List<MonoBehaviour> s_scripts = new List<MonoBehaviour>();
        static readonly List<Behaviour> s_startQueue = new List<Behaviour>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, double>> s_destroyQueue = new List<KeyValuePair<Object, double>>();
        static readonly List<Action> s_nextFrame = new List<Action>();
        internal static int s_frame;
        static string s_dataPath;
        internal static bool s_quit;

        public static string DataPath
        {
            get
            {
                if (s_dataPath == null)
                {
                    string env = Environment.GetEnvironmentVariable("GAME_DATA");
                    s_dataPath = System.IO.Path.GetFullPath(string.IsNullOrEmpty(env) ? System.IO.Path.Combine(Environment.CurrentDirectory, "data") : env);
                }
                System.IO.Directory.CreateDirectory(s_dataPath);
                return s_dataPath;
            }
        }
        public static bool QuitRequested { get { return s_quit; } }

        // ---- host API ----

        public static void Boot(string dataPath = null)
        {
            for (int pass = 0; pass < 8 && s_roots.Count > 0; pass++)
                foreach (GameObject go in s_roots.ToArray()) DestroyNow(go);
            PlayerPrefs.Flush();
            s_roots.Clear(); s_scripts.Clear(); s_startQueue.Clear(); s_coroutines.Clear();
            s_destroyQueue.Clear(); s_nextFrame.Clear();
            s_frame = 0; s_quit = false;
            s_dataPath = dataPath == null ? null : System.IO.Path.GetFullPath(dataPath);
            Time.Reset(); Input.Reset(); Screen.Reset(); PlayerPrefs.Reset(); Resources.Reset();
            SceneManager.Reset(); Physics2D.Reset(); ParticleSystem.Reset(); AudioSource.Reset(); GUILayout.Reset(); Social.Reset(); Random.Reset();
            LoadScriptAssemblies();
            ResetStatics();
            List<MethodInfo> inits = new List<MethodInfo>();
            foreach (System.Type t in ScriptTypes())
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false) && m.GetParameters().Length == 0 && !m.ContainsGenericParameters)
                        inits.Add(m);
            // Both load types run here before the first scene is loaded, whereas Unity runs
            // AfterSceneLoad methods only after the first scene has loaded and its objects have
            // received Awake.
            foreach (MethodInfo m in inits.OrderBy(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>().loadType == RuntimeInitializeLoadType.BeforeSceneLoad ? 0 : 1))
            {
                try { m.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
            SceneManager.LoadNow("Loading", LoadSceneMode.Single);
            Step();
        }

        public static void Step()
        {
            s_frame++;
            // Each step advances time by a fixed 1/60 second whatever the real time taken, unlike
            // Unity, where the frame delta follows the actual frame duration; Run relies on this
            // to turn seconds into steps, so 0.5 s becomes 30 steps.
            Time.BeginFrame(1f / 60f);
            Input.BeginFrame();
            RunStarts();
            while (Time.s_fixedTime + Time.fixedDeltaTime <= Time.s_time + 1e-6)
            {
                Time.s_fixedTime += Time.fixedDeltaTime;
                Time.s_inFixed = true;
                foreach (MonoBehaviour mb in Running(i => i.FixedUpdate)) Scripts.Call(mb, mb.info.FixedUpdate);
                Physics2D.Simulate(Time.fixedDeltaTime);
                Time.s_inFixed = false;
            }
            Action[] actions = s_nextFrame.ToArray();
            s_nextFrame.Clear();
            foreach (Action a in actions)
            {
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            }
            RunStarts();
            foreach (MonoBehaviour mb in Running(i => i.Update)) Scripts.Call(mb, mb.info.Update);
            ResumeCoroutines(false);
            foreach (MonoBehaviour mb in Running(i => i.LateUpdate)) Scripts.Call(mb, mb.info.LateUpdate);
            AudioSource.Tick(Time.unscaledDeltaTime);
            ParticleSystem.Tick(Time.deltaTime);
            GUILayout.BeginPass();
            // OnGUI is called once per step here, whereas Unity calls it once for each GUI event,
            // which is at least a layout and a repaint pass every frame.
            foreach (MonoBehaviour mb in Running(i => i.OnGUI)) Scripts.Call(mb, mb.info.OnGUI);
            GUILayout.EndPass();
            ResumeCoroutines(true);
            ProcessDestroys();
            PlayerPrefs.Flush();
            SceneManager.ApplyPending();
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds * 60f - 1e-3f);
            for (int i = 0; i < frames; i++) Step();
        }

        public static void NextFrame(Action action) { if (action != null) s_nextFrame.Add(action); }

        public static void SendApplicationPause(bool paused)
        {
            foreach (MonoBehaviour mb in s_scripts.ToArray())
                if (!mb.m_dead && mb.gameObject.activeInHierarchy && mb.info.OnApplicationPause != null)
                    Scripts.Call(mb, mb.info.OnApplicationPause, paused);
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in AllObjects(true)) if (go.name == name) return go;
            return null;
        }

        public static bool Click(string name)
        {
            foreach (GameObject go in AllObjects(true))
            {
                if (go.name != name) continue;
                Button b = go.GetComponent<Button>();
                if (b != null && b.isActiveAndEnabled && b.interactable) { b.onClick.Invoke(); return true; }
            }
            return GUILayout.Click(name);
        }

        public static bool SetToggle(string name, bool on)
        {
            foreach (GameObject go in AllObjects(true))
            {
                Toggle t = go.name == name ? go.GetComponent<Toggle>() : null;
                if (t != null && t.isActiveAndEnabled) { t.isOn = on; return true; }
            }
            return false;
        }

        public static bool Type(string name, string text)
        {
            foreach (GameObject go in AllObjects(true))
            {
                InputField f = go.name == name ? go.GetComponent<InputField>() : null;
                if (f != null && f.isActiveAndEnabled && f.interactable)
                {
                    f.text = text;
                    f.onEndEdit.Invoke(f.text);
                    return true;
                }
            }
            return GUILayout.Type(name, text);
        }

        public static void Touch(float x, float y) { Input.HostTouch(x, y); }
        public static void Release() { Input.HostRelease(); }
        public static void Key(KeyCode key, bool down) { Input.HostKey(key, down); }

        public static List<string> Show()
        {
            List<string> lines = new List<string>();
            foreach (GameObject go in AllObjects(true))
            {
                foreach (Component c in go.m_components)
                {
                    if (c is Text t && t.isActiveAndEnabled) lines.Add("Text   " + go.name + ": " + Flat(t.text));
                    else if (c is TextMesh tm) lines.Add("Text   " + go.name + ": " + Flat(tm.text));
                    else if (c is Button b) lines.Add("Button " + go.name + (b.isActiveAndEnabled && b.interactable ? "" : " (disabled)"));
                    else if (c is Toggle tg) lines.Add("Toggle " + go.name + ": " + (tg.isOn ? "on" : "off"));
                    else if (c is InputField f) lines.Add("Input  " + go.name + ": " + Flat(f.text));
                }
            }
            foreach (string g in GUILayout.s_shown) lines.Add("GUI    " + g);
            return lines;
        }
        static string Flat(string s) { return (s ?? "").Replace("\r", "").Replace("\n", " "); }

        // ---- object model ----

        internal static IEnumerable<GameObject> AllObjects(bool activeOnly)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in s_roots) Walk(go, activeOnly, list);
            return list;
        }
        static void Walk(GameObject go, bool activeOnly, List<GameObject> list)
        {
            if (go.m_dead || (activeOnly && !go.m_activeSelf)) return;
            list.Add(go);
            foreach (Transform c in go.m_transform.m_children) Walk(c.m_gameObject, activeOnly, list);
        }

        internal static void Attach(GameObject go, Component c)
        {
            c.m_gameObject = go;
            go.m_components.Add(c);
            if (c is MonoBehaviour mb) s_scripts.Add(mb);
            c.EngineAttach();
        }

        internal static void RefreshComponent(Component c)
        {
            if (c.m_dead || c.m_gameObject == null) return;
            bool active = c.m_gameObject.activeInHierarchy;
            if (c is Behaviour b)
            {
                if (active && !b.m_awoken)
                {
                    b.m_awoken = true;
                    b.EngineAwake();
                    if (b.m_dead) return;
                    active = c.m_gameObject.activeInHierarchy;
                }
                bool on = active && b.enabledRaw;
                if (on && !b.m_on)
                {
                    b.m_on = true;
                    b.EngineEnable();
                    if (!b.m_started && !b.m_startQueued && b is MonoBehaviour) { b.m_startQueued = true; s_startQueue.Add(b); }
                }
                else if (!on && b.m_on)
                {
                    b.m_on = false;
                    b.EngineDisable();
                }
                if (!active && b is MonoBehaviour mb) StopCoroutines(mb, x => true);
            }
            if (active != c.m_shownActive)
            {
                c.m_shownActive = active;
                c.EngineActive(active);
            }
        }

        internal static void RefreshTree(GameObject go)
        {
            if (go.m_dead) return;
            foreach (Component c in go.m_components.ToArray()) RefreshComponent(c);
            foreach (Transform t in go.m_transform.m_children.ToArray()) RefreshTree(t.m_gameObject);
        }

        static void RunStarts()
        {
            for (int guard = 0; guard < 100 && s_startQueue.Count > 0; guard++)
            {
                Behaviour[] batch = s_startQueue.ToArray();
                s_startQueue.Clear();
                foreach (Behaviour b in batch)
                {
                    b.m_startQueued = false;
                    if (b.m_dead || b.m_started || !b.m_on) continue;
                    b.m_started = true;
                    b.EngineStart();
                }
            }
        }

        static List<MonoBehaviour> Running(Func<Scripts.Info, MethodInfo> pick)
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            // Scripts run in the order they entered s_scripts, which is the order they were
            // attached or cloned; Unity orders them by its script execution order settings, which
            // have no counterpart here.
            foreach (MonoBehaviour mb in s_scripts) if (mb.m_on && mb.m_started && pick(mb.info) != null) list.Add(mb);
            return list;
        }
        internal static List<MonoBehaviour> ScriptsOn(GameObject go)
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (Component c in go.m_components) if (c is MonoBehaviour mb && !mb.m_dead) list.Add(mb);
            return list;
        }

        internal static void ScheduleDestroy(Object o, float t)
        {
            s_destroyQueue.Add(new KeyValuePair<Object, double>(o, Time.s_time + Math.Max(0, t)));
        }

        static void ProcessDestroys()
        {
            for (int i = 0; i < s_destroyQueue.Count; i++)
            {
                KeyValuePair<Object, double> e = s_destroyQueue[i];
                if (e.Value > Time.s_time + 1e-6) continue;
                s_destroyQueue.RemoveAt(i--);
                if (!e.Key.m_dead) DestroyNow(e.Key);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.m_dead) return;
            if (o is GameObject go)
            {
                List<GameObject> all = new List<GameObject>();
                Walk(go, false, all);
                foreach (GameObject g in all)
                    foreach (Component c in g.m_components.ToArray()) Disable(c);
                foreach (GameObject g in all)
                    foreach (Component c in g.m_components.ToArray()) Kill(c);
                Transform p = go.m_transform.m_parent;
                if (ReferenceEquals(p, null)) s_roots.Remove(go); else p.m_children.Remove(go.m_transform);
                foreach (GameObject g in all) g.m_dead = true;
            }
            else if (o is Transform t) DestroyNow(t.m_gameObject);
            else if (o is Component c)
            {
                Disable(c);
                Kill(c);
                c.m_gameObject.m_components.Remove(c);
            }
            else o.m_dead = true;
        }
        static void Disable(Component c)
        {
            if (c is Behaviour b && b.m_on) { b.m_on = false; b.EngineDisable(); }
            if (c.m_shownActive) { c.m_shownActive = false; c.EngineActive(false); }
        }
        static void Kill(Component c)
        {
            if (c.m_dead) return;
            if (c is MonoBehaviour mb) StopCoroutines(mb, x => true);
            if (c is Behaviour b && b.m_awoken) b.EngineDestroy();
            c.EngineDetach();
            c.m_dead = true;
            if (c is MonoBehaviour m) s_scripts.Remove(m);
        }

        // ---- Instantiate: copies the hierarchy, fields re-pointed into the copy ----

        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>(), s_allFields = new Dictionary<Type, FieldInfo[]>();
        static FieldInfo[] FieldsOf(Type type, bool engine)
        {
            FieldInfo[] fs;
            Dictionary<Type, FieldInfo[]> cache = engine ? s_fields : s_allFields;
            if (cache.TryGetValue(type, out fs)) return fs;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (engine && (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform))) break;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsLiteral) list.Add(f);
            }
            fs = list.ToArray();
            cache[type] = fs;
            return fs;
        }

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Pose? pose)
        {
            if (ReferenceEquals(original, null) || original.m_dead) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.m_gameObject;
            if (src == null)
            {
                Object copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
                // No constructor runs and every field, serialized or not, is copied by reference,
                // whereas Unity clones such an object through serialization, deep-copying
                // serialized data and leaving other fields at their constructed values.
                foreach (FieldInfo f in FieldsOf(original.GetType(), false)) f.SetValue(copy, f.GetValue(original));
                typeof(Object).GetField("m_dead", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(copy, false);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<Component> originals = new List<Component>();
            GameObject root = Shell(src, map, originals);
            root.name = src.name + "(Clone)";
            foreach (Component oc in originals)
            {
                Component cc = (Component)map[oc];
                // Every instance field of the script type is copied, including private fields
                // without SerializeField, and this overwrites whatever the constructor set; Unity
                // copies only serialized fields and leaves the rest at their constructed values,
                // so delegates, dictionaries and plain private state reach the clone here but not
                // in Unity.
                foreach (FieldInfo f in FieldsOf(oc.GetType(), true)) f.SetValue(cc, CopyValue(f.GetValue(oc), map));
                if (oc is Behaviour ob) ((Behaviour)cc).enabledRaw = ob.enabledRaw;
                cc.EngineCloned(oc);
            }
            Transform rt = root.m_transform;
            if (parent != null && !parent.m_dead) { rt.m_parent = parent; parent.m_children.Add(rt); }
            else s_roots.Add(root);
            if (pose.HasValue) { rt.position = pose.Value.position; rt.rotation = pose.Value.rotation; }
            else if (parent != null && worldSpace) { rt.position = src.m_transform.position; rt.rotation = src.m_transform.rotation; }
            foreach (Component cc in map.Values.OfType<Component>()) if (cc is MonoBehaviour mb) s_scripts.Add(mb);
            foreach (Component cc in map.Values.OfType<Component>()) cc.EngineAttach();
            RefreshTree(root);
            return (Object)map[original];
        }

        static GameObject Shell(GameObject src, Dictionary<object, object> map, List<Component> originals)
        {
            Transform t = src.m_transform is RectTransform ? new RectTransform() : new Transform();
            GameObject go = new GameObject(src.name, t, false);
            go.m_activeSelf = src.m_activeSelf; go.tag = src.tag; go.layer = src.layer;
            t.m_pos = src.m_transform.m_pos; t.m_rot = src.m_transform.m_rot; t.m_scale = src.m_transform.m_scale;
            map[src] = go; map[src.m_transform] = t;
            originals.Add(src.m_transform);
            foreach (Component c in src.m_components)
            {
                if (c is Transform || c.m_dead) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.m_gameObject = go;
                go.m_components.Add(cc);
                map[c] = cc;
                originals.Add(c);
            }
            foreach (Transform ch in src.m_transform.m_children)
            {
                GameObject cgo = Shell(ch.m_gameObject, map, originals);
                cgo.m_transform.m_parent = t;
                t.m_children.Add(cgo.m_transform);
            }
            return go;
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            object done;
            if (map.TryGetValue(v, out done)) return done;
            if (v is Object) return v;
            if (v is Delegate d)
            {
                Delegate result = null;
                foreach (Delegate part in d.GetInvocationList())
                {
                    object target;
                    Delegate p = part;
                    if (part.Target is Object && map.TryGetValue(part.Target, out target)) p = Delegate.CreateDelegate(part.GetType(), target, part.Method);
                    result = Delegate.Combine(result, p);
                }
                return result;
            }
            Type type = v.GetType();
            if (v is Array arr)
            {
                Array a = (Array)arr.Clone();
                if (!type.GetElementType().IsValueType) for (int i = 0; i < a.Length; i++) a.SetValue(CopyValue(arr.GetValue(i), map), i);
                return a;
            }
            if (v is IList list && type.GetConstructor(System.Type.EmptyTypes) != null && IsGeneric(type, typeof(List<>)))
            {
                IList l = (IList)Activator.CreateInstance(type);
                map[v] = l;
                foreach (object o in list) l.Add(CopyValue(o, map));
                return l;
            }
            if (v is IDictionary dict && type.GetConstructor(System.Type.EmptyTypes) != null && IsGeneric(type, typeof(Dictionary<,>)))
            {
                IDictionary n = (IDictionary)Activator.CreateInstance(type);
                map[v] = n;
                foreach (DictionaryEntry e in dict) n[CopyValue(e.Key, map)] = CopyValue(e.Value, map);
                return n;
            }
#pragma warning disable SYSLIB0050
            if ((type.Attributes & TypeAttributes.Serializable) != 0 && !type.Assembly.GetName().Name.StartsWith("System") && type.Assembly != typeof(object).Assembly)
            {
                object n = RuntimeHelpers.GetUninitializedObject(type);
                map[v] = n;
                foreach (FieldInfo f in FieldsOf(type, false)) f.SetValue(n, CopyValue(f.GetValue(v), map));
                return n;
            }
            return v;
        }
        static bool IsGeneric(Type t, Type def)
        {
            for (; t != null; t = t.BaseType) if (t.IsGenericType && t.GetGenericTypeDefinition() == def) return true;
            return false;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            if (owner.m_dead || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { m_owner = owner, m_root = routine, m_name = name };
            c.m_stack.Push(routine);
            s_coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
                if (ReferenceEquals(c.m_owner, owner) && !c.m_done && which(c)) { c.m_done = true; s_coroutines.Remove(c); }
        }

        static void Advance(Coroutine c)
        {
            for (int guard = 0; guard < 10000; guard++)
            {
                if (c.m_done) return;
                IEnumerator e = c.m_stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex, c.m_owner); c.m_done = true; s_coroutines.Remove(c); return; }
                if (c.m_done) return;
                if (!more)
                {
                    c.m_stack.Pop();
                    if (c.m_stack.Count == 0) { c.m_done = true; s_coroutines.Remove(c); return; }
                    continue;
                }
                object y = e.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.m_stack.Push(nested); continue; }
                c.m_wait = y;
                c.m_frame = s_frame;
                c.m_until = y is WaitForSeconds w ? (float)(Time.s_time + w.m_seconds) : 0f;
                return;
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            object w = c.m_wait;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (w is WaitForSeconds) return s_frame > c.m_frame && Time.s_time >= c.m_until - 1e-5;
            if (w is Coroutine o) return o.m_done;
            if (w is AsyncOperation op) return op.isDone;
            if (w is CustomYieldInstruction cy) return !cy.keepWaiting;
            return s_frame > c.m_frame;
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
                if (!c.m_done && !c.m_owner.m_dead && Ready(c, endOfFrame)) Advance(c);
        }

        // ---- domain reload ----

        static bool IsScriptAssembly(Assembly a)
        {
            string n = a.GetName().Name;
            if (n == "Game") return true;
            if (n == "Stubs" || n == "Play" || n.EndsWith("Tests", StringComparison.Ordinal) || a.IsDynamic) return false;
            return a.GetReferencedAssemblies().Any(r => r.Name == "Stubs");
        }
        // The game's assembly beside the host, and script assemblies referenced by what is loaded, are loaded first.
        static void LoadScriptAssemblies()
        {
            string game = System.IO.Path.Combine(AppContext.BaseDirectory, "Game.dll");
            if (System.IO.File.Exists(game) && !AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "Game"))
            {
                try { Assembly.Load(AssemblyName.GetAssemblyName(game)); }
                catch (Exception) { try { Assembly.LoadFrom(game); } catch (Exception) { } }
            }
            Queue<Assembly> todo = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            HashSet<string> seen = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
            while (todo.Count > 0)
            {
                Assembly a = todo.Dequeue();
                if (a.IsDynamic) continue;
                foreach (AssemblyName r in a.GetReferencedAssemblies())
                {
                    if (!seen.Add(r.Name) || r.Name.StartsWith("System") || r.Name.StartsWith("Microsoft") || r.Name == "netstandard" || r.Name == "mscorlib") continue;
                    try { Assembly l = Assembly.Load(r); if (IsScriptAssembly(l) || l.GetName().Name == "Stubs") todo.Enqueue(l); }
                    catch (Exception) { }
                }
            }
        }
        static IEnumerable<System.Type> ScriptTypes()
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                bool stubs = a.GetName().Name == "Stubs";
                if (!stubs && !IsScriptAssembly(a)) continue;
                System.Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (System.Type t in types)
                {
                    if (t.ContainsGenericParameters || t.Name.StartsWith("<")) continue;
                    if (stubs && t.Namespace != null && (t.Namespace == "UnityEngine" || t.Namespace.StartsWith("UnityEngine."))) continue;
                    yield return t;
                }
            }
        }
        static void ResetStatics()
        {
            List<System.Type> types = ScriptTypes().ToList();
            foreach (System.Type t in types)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsLiteral || f.IsInitOnly) continue;
                    try { f.SetValue(null, null); } catch (Exception) { }
                }
            foreach (System.Type t in types)
            {
                ConstructorInfo cctor = t.TypeInitializer;
                if (cctor == null) continue;
                // Invoking a type initializer through reflection is a no-op once the type is initialised,
                // so it is called from a small dynamic method instead.
                try
                {
                    System.Reflection.Emit.DynamicMethod dm = new System.Reflection.Emit.DynamicMethod("reinit", null, System.Type.EmptyTypes, t, true);
                    System.Reflection.Emit.ILGenerator il = dm.GetILGenerator();
                    il.Emit(System.Reflection.Emit.OpCodes.Call, cctor);
                    il.Emit(System.Reflection.Emit.OpCodes.Ret);
                    ((Action)dm.CreateDelegate(typeof(Action)))();
                }
                catch (Exception) { }
            }
        }
    }
}
