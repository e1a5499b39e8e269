// Stand-in of the Unity engine (UnityEngine): Camera (orthographic screen/world mapping), renderers,
// sprites, textures, materials, shaders, TextMesh and a counting particle system. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{

    public sealed class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f;
        float m_aspect = -1;

        public static Camera main
        {
            get
            {
                Camera named = null;
                foreach (GameObject go in Engine.AllObjects(true))
                {
                    Camera c = go.GetComponent<Camera>();
                    if (c == null || !c.enabled) continue;
                    if (go.CompareTag("MainCamera")) return c;
                    // The fallback to an enabled camera named "Main Camera" is extra. Unity's
                    // Camera.main only returns a camera tagged MainCamera, and gives null
                    // otherwise.
                    if (named == null && go.name == "Main Camera") named = c;
                }
                return named;
            }
        }
        public float aspect { get { return m_aspect > 0 ? m_aspect : (float)Screen.width / Screen.height; } set { m_aspect = value; } }

        // Orthographic: the screen spans 2 * orthographicSize world units vertically around the camera.
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            // The orthographic flag is never read, so every camera maps as orthographic. In Unity,
            // perspective cameras map through their projection instead.
            float hh = orthographicSize, hw = hh * aspect;
            Vector3 local = new Vector3((p.x / Screen.width * 2f - 1f) * hw, (p.y / Screen.height * 2f - 1f) * hh, p.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            float hh = orthographicSize, hw = hh * aspect;
            Vector3 local = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            return new Vector3((local.x / hw + 1f) * 0.5f * Screen.width, (local.y / hh + 1f) * 0.5f * Screen.height, local.z);
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// This always returns a new shader with the given name. Unity's Shader.Find returns null
        /// when no shader has that name.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name;
            m_floats = new Dictionary<string, float>(source.m_floats);
            m_colors = new Dictionary<string, Color>(source.m_colors);
        }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public void SetFloat(string n, float v) { m_floats[n] = v; }
        public float GetFloat(string n) { float v; return m_floats.TryGetValue(n, out v) ? v : 0f; }
        public void SetColor(string n, Color v) { m_colors[n] = v; }
        public Color GetColor(string n) { Color v; return m_colors.TryGetValue(n, out v) ? v : Color.white; }
    }

    public class Renderer : Component
    {
        Material m_material;
        bool m_own;
        public bool enabled = true;

        // Like Unity, reading .material gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                // The copy keeps the shared material's name unchanged. Unity's instanced copy gets
                // " (Instance)" appended to its name.
                if (!m_own) { m_material = m_material == null ? new Material((Shader)null) { name = "Default" } : new Material(m_material); m_own = true; }
                return m_material;
            }
            set { m_material = value; m_own = true; }
        }
        public Material sharedMaterial { get { return m_material; } set { m_material = value; m_own = false; } }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
        internal override void EngineCloned(Component original)
        {
            if (m_own && m_material != null) m_material = new Material(m_material);
        }
    }


    // A sprite is 1 x 1 world units unless made by Sprite.Create (rect size / pixelsPerUnit).
    public sealed class Sprite : Object
    {
        Vector2 m_size = Vector2.one, m_pivot = new Vector2(0.5f, 0.5f);
        public Sprite() { }
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; } = new Rect(0, 0, 100, 100);
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector2 pivot { get { return Vector2.Scale(m_pivot, rect.size); } }
        public Bounds bounds { get { return new Bounds(Vector2.Scale(new Vector2(0.5f, 0.5f) - m_pivot, m_size), new Vector3(m_size.x, m_size.y, 0)); } }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, m_pivot = pivot, m_size = rect.size / pixelsPerUnit, name = texture == null ? "" : texture.name };
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return new Bounds(transform.position, Vector3.zero);
                Bounds b = sprite.bounds;
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.TransformPoint(b.center), new Vector3(Math.Abs(b.size.x * s.x), Math.Abs(b.size.y * s.y), 0));
            }
        }
    }


    public sealed class TextMesh : Component
    {
        public string text = "Hello World";
        public Color color = Color.white;
        public int fontSize;
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin, constantMax;
            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
            public float constant { get { return constantMax; } set { constantMin = constantMax = value; } }
            /// <summary>
            /// Every mode other than Constant yields the midpoint of the two constants, and Curve
            /// modes are treated the same way. In Unity, TwoConstants picks a random value in the
            /// range for each particle or evaluation, and Curve modes read their curves.
            /// </summary>
            public float Evaluate(float t) { return mode == ParticleSystemCurveMode.Constant ? constantMax : constantMin + (constantMax - constantMin) * 0.5f; }
            public static implicit operator MinMaxCurve(float v) { return new MinMaxCurve(v); }
        }
        public struct EmissionModule
        {
            readonly ParticleSystem m_ps;
            internal EmissionModule(ParticleSystem ps) { m_ps = ps; }
            public bool enabled { get { return m_ps.m_emission; } set { m_ps.m_emission = value; } }
            public MinMaxCurve rateOverTime { get { return m_ps.m_rate; } set { m_ps.m_rate = value; } }
            public MinMaxCurve rate { get { return m_ps.m_rate; } set { m_ps.m_rate = value; } }
        }
        public struct MainModule
        {
            readonly ParticleSystem m_ps;
            internal MainModule(ParticleSystem ps) { m_ps = ps; }
            public float duration { get { return m_ps.m_duration; } set { m_ps.m_duration = value; } }
            public bool loop { get { return m_ps.m_loop; } set { m_ps.m_loop = value; } }
            public bool playOnAwake { get { return m_ps.m_playOnAwake; } set { m_ps.m_playOnAwake = value; } }
            public MinMaxCurve startLifetime { get { return m_ps.m_lifetime; } set { m_ps.m_lifetime = value; } }
        }

        static readonly List<ParticleSystem> s_systems = new List<ParticleSystem>();
        internal bool m_emission = true, m_loop = true, m_playOnAwake = true;
        internal float m_duration = 5f;
                internal MinMaxCurve m_rate = 10f, m_lifetime = 5f;
        bool m_playing, m_paused;
        float m_time, m_acc;
        readonly List<float> m_ages = new List<float>();

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public bool isPlaying { get { return m_playing && !m_paused; } }
        public bool isEmitting { get { return isPlaying && m_emission && (m_loop || m_time < m_duration); } }
        public bool isStopped { get { return !m_playing && m_ages.Count == 0; } }
        public int particleCount { get { return m_ages.Count; } }

        List<ParticleSystem> Family(bool withChildren) { return withChildren ? new List<ParticleSystem>(GetComponentsInChildren<ParticleSystem>(true)) : new List<ParticleSystem> { this }; }
        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem p in Family(withChildren))
            {
                if (!p.m_playing) { p.m_time = 0; p.m_acc = 0; }
                p.m_playing = p.gameObject.activeInHierarchy; p.m_paused = false;
            }
        }
        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem p in Family(withChildren))
            {
                p.m_playing = p.m_paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) p.m_ages.Clear();
            }
        }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { foreach (ParticleSystem p in Family(withChildren)) p.m_ages.Clear(); }
        public void Emit(int count) { for (int i = 0; i < count && m_ages.Count < 1000; i++) m_ages.Add(0f); }
        public bool IsAlive() { return IsAlive(true); }
        public bool IsAlive(bool withChildren) { foreach (ParticleSystem p in Family(withChildren)) if (p.m_playing || p.m_ages.Count > 0) return true; return false; }

        internal override void EngineAttach() { s_systems.Add(this); }
        internal override void EngineDetach() { s_systems.Remove(this); }
        internal override void EngineActive(bool active)
        {
            if (active) { if (m_playOnAwake) { m_playing = false; Play(false); } }
            else { m_playing = m_paused = false; m_ages.Clear(); }
        }
        internal override void EngineCloned(Component original) { m_playing = m_paused = false; m_ages.Clear(); m_time = m_acc = 0; }

        internal static void Tick(float dt)
        {
            foreach (ParticleSystem p in s_systems.ToArray())
            {
                if (p.m_dead || !p.m_shownActive || p.m_paused) continue;
                float d = dt, life = Math.Max(0.0001f, p.m_lifetime.Evaluate(0));
                for (int i = p.m_ages.Count - 1; i >= 0; i--) { p.m_ages[i] += d; if (p.m_ages[i] >= life) p.m_ages.RemoveAt(i); }
                if (!p.m_playing) continue;
                if (p.isEmitting)
                {
                    p.m_acc += p.m_rate.Evaluate(0) * d;
                    int n = (int)p.m_acc;
                    p.m_acc -= n;
                    p.Emit(n);
                }
                p.m_time += d;
                if (!p.m_loop && p.m_time >= p.m_duration && p.m_ages.Count == 0) p.m_playing = false;
            }
        }
        internal static void Reset() { s_systems.Clear(); }
    }
}
