// Stand-in of the Unity engine (UnityEngine): Time, Input, Screen, Application, PlayerPrefs, SystemInfo,
// Resources, TextAsset, WWW and Debug, all on the simulated clock and the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        internal static double s_time, s_fixedTime, s_unscaled;
        internal static float s_delta, s_unscaledDelta;
        internal static bool s_inFixed;
        static float s_timeScale = 1f;
        internal static void Reset() { s_time = s_fixedTime = s_unscaled = 0; s_delta = s_unscaledDelta = 0; s_inFixed = false; s_timeScale = 1f; fixedDeltaTime = 0.02f; }
        internal static void BeginFrame(float dt)
        {
            s_unscaledDelta = dt; s_unscaled += dt;
            s_delta = dt * s_timeScale; s_time += s_delta;
        }
        public static float time { get { return (float)(s_inFixed ? s_fixedTime : s_time); } }
        public static float fixedTime { get { return (float)s_fixedTime; } }
        public static float deltaTime { get { return s_inFixed ? fixedDeltaTime : s_delta; } }
        public static float unscaledDeltaTime { get { return s_unscaledDelta; } }
        public static float unscaledTime { get { return (float)s_unscaled; } }
        /// <summary>
        /// This advances only with simulated frames, like unscaledTime. Unity's
        /// realtimeSinceStartup follows the wall clock even while no frame runs.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)s_unscaled; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get { return s_timeScale; } set { s_timeScale = Math.Max(0, value); } }
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276
    }

    public static class Input
    {
        static bool s_hostDown, s_beganPending, s_held;
        static Vector2 s_hostPos, s_pos, s_lastPos;
        static Touch[] s_touches = new Touch[0];
        static bool s_mouseDown, s_mouseUp;
        static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>(), s_pendDown = new HashSet<KeyCode>(), s_pendUp = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_down = new HashSet<KeyCode>(), s_up = new HashSet<KeyCode>();

        internal static void Reset()
        {
            s_hostDown = s_beganPending = s_held = s_mouseDown = s_mouseUp = false;
            s_hostPos = s_pos = s_lastPos = Vector2.zero; s_touches = new Touch[0];
            s_keys.Clear(); s_pendDown.Clear(); s_pendUp.Clear(); s_down.Clear(); s_up.Clear();
        }
        internal static void HostTouch(float x, float y) { if (!s_hostDown) s_beganPending = true; s_hostDown = true; s_hostPos = new Vector2(x, y); }
        internal static void HostRelease() { s_hostDown = false; }
        internal static void HostKey(KeyCode k, bool down)
        {
            if (down) { if (s_keys.Add(k)) s_pendDown.Add(k); }
            else if (s_keys.Remove(k) || s_pendDown.Contains(k)) s_pendUp.Add(k);
        }
        internal static void BeginFrame()
        {
            s_down = new HashSet<KeyCode>(s_pendDown); s_up = new HashSet<KeyCode>(s_pendUp);
            s_pendDown.Clear(); s_pendUp.Clear();
            s_mouseDown = s_mouseUp = false;
            TouchPhase phase;
            if (s_beganPending || (!s_held && s_hostDown))
            {
                s_beganPending = false; s_held = true; s_mouseDown = true; phase = TouchPhase.Began;
                s_lastPos = s_pos = s_hostPos;
            }
            else if (s_held && !s_hostDown) { s_held = false; s_mouseUp = true; phase = TouchPhase.Ended; s_lastPos = s_pos; }
            else if (s_held) { s_lastPos = s_pos; s_pos = s_hostPos; phase = s_pos == s_lastPos ? TouchPhase.Stationary : TouchPhase.Moved; }
            else { s_touches = new Touch[0]; return; }
            // There is only ever one touch here, fed by the host pointer, with fingerId 0 and
            // tapCount fixed at 1. Unity counts repeated quick taps in tapCount.
            s_touches = new[] { new Touch { fingerId = 0, position = s_pos, deltaPosition = s_pos - s_lastPos, deltaTime = Time.unscaledDeltaTime, tapCount = 1, phase = phase } };
        }

        public static Vector3 mousePosition { get { return new Vector3(s_pos.x, s_pos.y, 0); } }
        /// <summary>
        /// Buttons other than 0 always give false in this stub. Unity also tracks the right and
        /// middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && s_held; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_mouseDown; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && s_mouseUp; }
        public static int touchCount { get { return s_touches.Length; } }
        public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }
        public static Touch GetTouch(int index) { return s_touches[index]; }
        public static bool GetKey(KeyCode key) { return s_keys.Contains(key) || s_down.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_up.Contains(key); }
    }

    public static class Screen
    {
        internal static void Reset() { width = 640; height = 1136; }
        public static int width { get; private set; } = 640;
        public static int height { get; private set; } = 1136;
        /// <summary>
        /// This applies at once and ignores fullscreen. Unity makes the switch only after the
        /// current frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
    }


    public static class Application
    {
        public static string persistentDataPath { get { return Engine.DataPath; } }
        /// <summary>
        /// This only prints the URL. Unity hands it to the system's browser or URL handler.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("[OpenURL] " + url); }
        public static void Quit() { Engine.s_quit = true; Console.WriteLine("[Quit]"); }
    }

    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }
        static Store s_store;
        static string s_file;
        static bool s_dirty;

        static Store Data
        {
            get
            {
                if (s_store != null) return s_store;
                // Prefs live in a playerprefs.json file in the data folder, and an unreadable file
                // is logged and replaced by an empty store. Unity keeps them in platform storage
                // instead.
                s_file = Path.Combine(Engine.DataPath, "playerprefs.json");
                try { s_store = File.Exists(s_file) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(s_file)) : null; }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs unreadable: " + e.Message); }
                return s_store ?? (s_store = new Store());
            }
        }
        internal static void Reset() { s_store = null; s_dirty = false; }
        internal static void Flush()
        {
            if (!s_dirty || s_store == null) return;
            s_dirty = false;
            File.WriteAllText(s_file, JsonConvert.SerializeObject(s_store, Formatting.Indented));
        }
        static void Remove(string key) { Data.ints.Remove(key); Data.floats.Remove(key); Data.strings.Remove(key); }

        public static void SetInt(string key, int value) { Remove(key); Data.ints[key] = value; s_dirty = true; }
        public static void SetFloat(string key, float value) { Remove(key); Data.floats[key] = value; s_dirty = true; }
        public static void SetString(string key, string value) { Remove(key); Data.strings[key] = value ?? ""; s_dirty = true; }
        public static int GetInt(string key, int defaultValue = 0) { int v; return Data.ints.TryGetValue(key, out v) ? v : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { float v; return Data.floats.TryGetValue(key, out v) ? v : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { string v; return Data.strings.TryGetValue(key, out v) ? v : defaultValue; }
        public static bool HasKey(string key) { return Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key); }
        public static void DeleteKey(string key) { Remove(key); s_dirty = true; }
        public static void DeleteAll() { s_store = new Store(); s_dirty = true; s_file = Path.Combine(Engine.DataPath, "playerprefs.json"); }
        public static void Save() { if (s_store != null) { s_dirty = true; Flush(); } }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Unity derives this value from the device. This stub makes a random GUID once and keeps
        /// it in a device-id file in the data folder.
        /// </summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                string file = Path.Combine(Engine.DataPath, "device-id");
                if (File.Exists(file)) { string id = File.ReadAllText(file).Trim(); if (id.Length > 0) return id; }
                string n = Guid.NewGuid().ToString("N");
                File.WriteAllText(file, n);
                return n;
            }
        }
        public static string deviceModel { get { return "Stand-in Device"; } }
        public static string operatingSystem { get { return "Android OS (stand-in) / " + Environment.OSVersion.VersionString; } }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_bytes = bytes; }
        public string text
        {
            get
            {
                int skip = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
                return System.Text.Encoding.UTF8.GetString(m_bytes, skip, m_bytes.Length - skip);
            }
        }
        public byte[] bytes { get { return (byte[])m_bytes.Clone(); } }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
        internal static void Reset() { s_cache.Clear(); }
        static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        /// <summary>
        /// This reads loose files from a Resources folder beside the executable, turning a .wav
        /// into an AudioClip and any other extension into a TextAsset. Unity loads assets built
        /// into the player.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path)) return null;
            path = path.Replace('\\', '/').Trim('/');
            Object o;
            if (!s_cache.TryGetValue(path, out o) || !o)
            {
                o = null;
                string dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
                string name = Path.GetFileName(path);
                if (Directory.Exists(dir))
                {
                    foreach (string f in Directory.GetFiles(dir, name + ".*"))
                    {
                        if (Path.GetFileNameWithoutExtension(f) != name || f.EndsWith(".meta")) continue;
                        if (f.EndsWith(".wav", StringComparison.OrdinalIgnoreCase)) o = AudioClip.FromWav(name, File.ReadAllBytes(f));
                        else o = new TextAsset(File.ReadAllBytes(f));
                        if (o == null) continue;
                        o.name = name;
                        if (systemTypeInstance.IsInstanceOfType(o)) break;
                    }
                }
                if (o != null) s_cache[path] = o;
            }
            return o != null && systemTypeInstance.IsInstanceOfType(o) ? o : null;
        }
        public static void UnloadAsset(Object assetToUnload)
        {
            if (ReferenceEquals(assetToUnload, null)) return;
            foreach (KeyValuePair<string, Object> e in new List<KeyValuePair<string, Object>>(s_cache))
                if (ReferenceEquals(e.Value, assetToUnload)) s_cache.Remove(e.Key);
        }
        /// <summary>
        /// This finishes at once and frees nothing. Unity unloads assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { AsyncOperation op = new AsyncOperation(); op.Finish(); return op; }
    }

    public sealed class WWW : CustomYieldInstruction, IDisposable
    {
        readonly byte[] m_bytes;
        public WWW(string url)
        {
            this.url = url;
            try
            {
                if (!url.StartsWith("file://")) error = "Unsupported URL (no network in this player): " + url;
                else m_bytes = File.ReadAllBytes(Uri.UnescapeDataString(url.Substring(7)));
            }
            catch (Exception e) { error = e.Message; }
        }
        public string url { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
        public override bool keepWaiting { get { return false; } }
        public byte[] bytes { get { return m_bytes ?? new byte[0]; } }
        public string text { get { return m_bytes == null ? "" : System.Text.Encoding.UTF8.GetString(m_bytes); } }
        public AudioClip GetAudioClip(bool threeD, bool stream) { return m_bytes == null ? null : AudioClip.FromWav(Path.GetFileNameWithoutExtension(url), m_bytes); }
        public AudioClip GetAudioClip(bool threeD) { return GetAudioClip(threeD, false); }
        public void Dispose() { }
    }

    public static class Debug
    {
        static string Ctx(Object c) { return ReferenceEquals(c, null) ? "" : " [" + c.name + "]"; }
        public static void Log(object message) { Console.Error.WriteLine("[Log] " + message); }
        public static void Log(object message, Object context) { Console.Error.WriteLine("[Log] " + message + Ctx(context)); }
        public static void LogWarning(object message) { Console.Error.WriteLine("[Warning] " + message); }
        public static void LogWarning(object message, Object context) { Console.Error.WriteLine("[Warning] " + message + Ctx(context)); }
        public static void LogError(object message) { Console.Error.WriteLine("[Error] " + message); }
        public static void LogError(object message, Object context) { Console.Error.WriteLine("[Error] " + message + Ctx(context)); }
        public static void LogException(Exception exception) { Console.Error.WriteLine("[Exception] " + exception); }
        public static void LogException(Exception exception, Object context) { Console.Error.WriteLine("[Exception]" + Ctx(context) + " " + exception); }
    }
}
