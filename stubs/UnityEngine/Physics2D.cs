// Stand-in of the Unity engine (UnityEngine): plain 2D physics. Bodies move each fixed step; box and circle
// colliders (axis-aligned, scaled by the lossy scale) make contacts; a dynamic body touching a static or
// kinematic collider is pushed out and reflected; new contacts raise OnCollisionEnter2D.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public sealed class PhysicsMaterial2D : Object
    {
        public float bounciness;
        /// <summary>
        /// Friction is stored but never read by this stub, so contacts lose no sliding speed. Unity
        /// applies friction along each contact.
        /// </summary>
        public float friction = 0.4f;
        public PhysicsMaterial2D() { }
        public PhysicsMaterial2D(string name) { this.name = name; }
    }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float mass = 1f;
        public float gravityScale = 1f;
        public bool simulated = true;
        public RigidbodyType2D bodyType;
        public PhysicsMaterial2D sharedMaterial;
        internal Vector2 m_force;

        public bool isKinematic { get { return bodyType == RigidbodyType2D.Kinematic; } set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; } }
        public Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }
        internal bool Dynamic { get { return bodyType == RigidbodyType2D.Dynamic && simulated; } }

        public void AddForce(Vector2 force) { AddForce(force, ForceMode2D.Force); }
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) velocity += force / mass; else m_force += force;
        }
        internal override void EngineAttach() { Physics2D.s_bodies.Add(this); }
        internal override void EngineDetach() { Physics2D.s_bodies.Remove(this); }
    }

    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset;
        public PhysicsMaterial2D sharedMaterial;
        public Rigidbody2D attachedRigidbody { get { return gameObject.GetComponentInParent<Rigidbody2D>(); } }
        public Bounds bounds { get { Vector2 h = HalfSize; return new Bounds(Center, new Vector3(h.x * 2, h.y * 2, 0)); } }
        internal Vector2 Center { get { return transform.TransformPoint(offset); } }
        /// <summary>
        /// Shapes here stay axis-aligned and ignore the transform's rotation; only the center
        /// follows it through TransformPoint. In Unity, box colliders rotate with their object.
        /// </summary>
        internal abstract Vector2 HalfSize { get; }
        internal override void EngineAttach() { Physics2D.s_colliders.Add(this); }
        internal override void EngineDetach() { Physics2D.s_colliders.Remove(this); }
        internal Vector2 Scale { get { Vector3 s = transform.lossyScale; return new Vector2(Math.Abs(s.x), Math.Abs(s.y)); } }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Vector2 HalfSize { get { return Vector2.Scale(size, Scale) * 0.5f; } }
        internal override void EngineAttach()
        {
            base.EngineAttach();
            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            if (sr != null && sr.sprite != null) { size = sr.sprite.bounds.size; offset = sr.sprite.bounds.center; }
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal float WorldRadius { get { Vector2 s = Scale; return radius * Math.Max(s.x, s.y); } }
        internal override Vector2 HalfSize { get { float r = WorldRadius; return new Vector2(r, r); } }
        internal override void EngineAttach()
        {
            base.EngineAttach();
            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            if (sr != null && sr.sprite != null) { Vector3 s = sr.sprite.bounds.size; radius = Math.Max(s.x, s.y) * 0.5f; offset = sr.sprite.bounds.center; }
        }
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public Vector2 relativeVelocity { get; internal set; }
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
    }

    // Seen from the receiving side: collider/rigidbody/transform/gameObject are the other party's; the
    // contact normal points from the other collider towards the receiver; relativeVelocity is the other
    // body's velocity minus the receiver's, taken before the contact's response.
    public class Collision2D
    {
        internal ContactPoint2D[] m_contacts;
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
        public Rigidbody2D otherRigidbody { get; internal set; }
        public Vector2 relativeVelocity { get; internal set; }
        public Transform transform { get { return rigidbody != null ? rigidbody.transform : collider.transform; } }
        public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : collider.gameObject; } }
        public ContactPoint2D[] contacts { get { return (ContactPoint2D[])m_contacts.Clone(); } }
        public int contactCount { get { return m_contacts.Length; } }
        public ContactPoint2D GetContact(int index) { return m_contacts[index]; }
    }

    public static class Physics2D
    {
        internal static readonly List<Rigidbody2D> s_bodies = new List<Rigidbody2D>();
        internal static readonly List<Collider2D> s_colliders = new List<Collider2D>();
        static HashSet<long> s_touching = new HashSet<long>();
        public static Vector2 gravity = new Vector2(0, -9.81f);
        const float Skin = 0.001f;

        internal static void Reset() { s_bodies.Clear(); s_colliders.Clear(); s_touching.Clear(); gravity = new Vector2(0, -9.81f); }

        struct Hit { public Collider2D a, b; public Vector2 normal, point; public float depth; public Vector2 va, vb; }

        static Vector2 Vel(Rigidbody2D rb) { return rb == null ? Vector2.zero : rb.velocity; }
        static bool Live(Component c) { return !c.m_dead && c.gameObject.activeInHierarchy; }

        internal static void Simulate(float dt)
        {
            List<Rigidbody2D> bodies = s_bodies.FindAll(b => Live(b) && b.simulated && b.bodyType != RigidbodyType2D.Static);
            foreach (Rigidbody2D b in bodies)
            {
                if (b.bodyType == RigidbodyType2D.Dynamic)
                {
                    b.velocity += (gravity * b.gravityScale + b.m_force / b.mass) * dt;
                }
                b.m_force = Vector2.zero;
            }
            List<Collider2D> cols = s_colliders.FindAll(c => Live(c) && c.enabled);
            Rigidbody2D[] owner = new Rigidbody2D[cols.Count];
            for (int i = 0; i < cols.Count; i++) owner[i] = cols[i].attachedRigidbody;

            int steps = 1;
            foreach (Rigidbody2D b in bodies)
            {
                float ext = float.MaxValue;
                for (int i = 0; i < cols.Count; i++) if (ReferenceEquals(owner[i], b)) { Vector2 h = cols[i].HalfSize; ext = Math.Min(ext, Math.Min(h.x, h.y)); }
                if (ext == float.MaxValue || ext <= 0) continue;
                steps = Math.Max(steps, (int)Math.Ceiling(b.velocity.magnitude * dt / ext));
            }
            steps = Math.Min(steps, 32);

            HashSet<long> now = new HashSet<long>();
            List<Hit> begun = new List<Hit>();
            for (int s = 0; s < steps; s++)
            {
                foreach (Rigidbody2D b in bodies) if (b.velocity != Vector2.zero) b.position = b.position + b.velocity * (dt / steps);
                for (int i = 0; i < cols.Count; i++)
                    for (int j = i + 1; j < cols.Count; j++)
                    {
                        Rigidbody2D ra = owner[i], rb = owner[j];
                        if (ReferenceEquals(ra, rb)) continue;
                        bool da = ra != null && ra.Dynamic && Live(ra), db = rb != null && rb.Dynamic && Live(rb);
                        if (!da && !db) continue;
                        Hit h;
                        if (!Overlap(cols[i], cols[j], out h) || h.depth <= -Skin) continue;
                        long key = Key(cols[i], cols[j]);
                        h.va = Vel(ra); h.vb = Vel(rb);
                        if (now.Add(key) && !s_touching.Contains(key)) begun.Add(h);
                        // Two dynamic bodies are detected and reported but never pushed apart or
                        // reflected here, so they pass through each other. Unity separates them.
                        // Only a dynamic body against a collider with no dynamic body is resolved.
                        if (h.depth <= 0 || (da && db)) continue;
                        float e = Bounce(cols[i], ra, cols[j], rb);
                        if (da) Respond(ra, h.normal, h.depth, Vel(rb), e);
                        else Respond(rb, -h.normal, h.depth, Vel(ra), e);
                    }
            }
            s_touching = now;
            // Only OnCollisionEnter2D is raised. Unity also sends OnCollisionStay2D and
            // OnCollisionExit2D, and it has trigger messages, which this stub has no equivalent
            // for.
            foreach (Hit h in begun)
            {
                Send(h.a, x => x.OnCollisionEnter2D, Make(h.a, h.b, h.normal, h.point, h.vb - h.va, h.depth));
                Send(h.b, x => x.OnCollisionEnter2D, Make(h.b, h.a, -h.normal, h.point, h.va - h.vb, h.depth));
            }
        }

        static long Key(Collider2D a, Collider2D b) { return ((long)Math.Min(a.m_id, b.m_id) << 32) | (uint)Math.Max(a.m_id, b.m_id); }

        // Unity's combine: the larger bounciness of the two materials (collider's, else its body's);
        // with no material on either side the bounce is a full reflection.
        static float Bounce(Collider2D a, Rigidbody2D ra, Collider2D b, Rigidbody2D rb)
        {
            PhysicsMaterial2D ma = a.sharedMaterial ?? ra?.sharedMaterial, mb = b.sharedMaterial ?? rb?.sharedMaterial;
            // In Unity a collider without a material uses the default physics material, whose
            // bounciness is 0, so such contacts do not bounce. Here they reflect fully.
            if (ma == null && mb == null) return 1f;
            return Math.Max(ma == null ? 0 : ma.bounciness, mb == null ? 0 : mb.bounciness);
        }

        static void Respond(Rigidbody2D body, Vector2 n, float depth, Vector2 otherVel, float e)
        {
            body.position = body.position + n * depth;
            Vector2 rel = body.velocity - otherVel;
            float vn = Vector2.Dot(rel, n);
            if (vn < 0) body.velocity -= (1 + e) * vn * n;
        }

        static Collision2D Make(Collider2D self, Collider2D other, Vector2 normal, Vector2 point, Vector2 rel, float depth)
        {
            Collision2D c = new Collision2D
            {
                collider = other, otherCollider = self, rigidbody = other.attachedRigidbody, otherRigidbody = self.attachedRigidbody, relativeVelocity = rel
            };
            // Each collision carries exactly one contact point. Unity can report several contacts
            // for one touching pair, such as two corners of a box resting on a floor.
            c.m_contacts = new[] { new ContactPoint2D { point = point, normal = normal, relativeVelocity = rel, collider = other, otherCollider = self } };
            return c;
        }

        static void Send(Collider2D c, Func<Scripts.Info, System.Reflection.MethodInfo> pick, object arg)
        {
            if (!Live(c)) return;
            List<MonoBehaviour> targets = Engine.ScriptsOn(c.gameObject);
            Rigidbody2D rb = c.attachedRigidbody;
            if (rb != null && !ReferenceEquals(rb.gameObject, c.gameObject)) targets.AddRange(Engine.ScriptsOn(rb.gameObject));
            foreach (MonoBehaviour mb in targets)
                if (!mb.m_dead && mb.gameObject.activeInHierarchy && pick(mb.info) != null) Scripts.Call(mb, pick(mb.info), arg);
        }

        // Normal points from b towards a; depth > 0 when they overlap.
        static bool Overlap(Collider2D a, Collider2D b, out Hit h)
        {
            h = new Hit { a = a, b = b };
            CircleCollider2D ca = a as CircleCollider2D, cb = b as CircleCollider2D;
            Vector2 pa = a.Center, pb = b.Center;
            if (ca != null && cb != null)
            {
                Vector2 d = pa - pb;
                float dist = d.magnitude, r = ca.WorldRadius + cb.WorldRadius;
                if (dist > r + Skin) return false;
                h.normal = dist > 1e-6f ? d / dist : Vector2.up;
                h.depth = r - dist;
                h.point = pb + h.normal * cb.WorldRadius;
                return true;
            }
            if (ca != null || cb != null)
            {
                bool flip = ca == null;
                Vector2 c = flip ? pb : pa, bc = flip ? pa : pb, half = flip ? a.HalfSize : b.HalfSize;
                float r = flip ? cb.WorldRadius : ca.WorldRadius;
                Vector2 closest = new Vector2(Mathf.Clamp(c.x, bc.x - half.x, bc.x + half.x), Mathf.Clamp(c.y, bc.y - half.y, bc.y + half.y));
                Vector2 d = c - closest;
                float dist = d.magnitude;
                Vector2 n; float depth;
                if (dist > 1e-6f) { if (dist > r + Skin) return false; n = d / dist; depth = r - dist; }
                else
                {
                    float px = half.x - Math.Abs(c.x - bc.x), py = half.y - Math.Abs(c.y - bc.y);
                    if (px < py) { n = new Vector2(Mathf.Sign(c.x - bc.x), 0); depth = r + px; }
                    else { n = new Vector2(0, Mathf.Sign(c.y - bc.y)); depth = r + py; }
                }
                h.normal = flip ? -n : n; h.depth = depth; h.point = closest;
                return true;
            }
            Vector2 ha = a.HalfSize, hb = b.HalfSize, dd = pa - pb;
            float ox = ha.x + hb.x - Math.Abs(dd.x), oy = ha.y + hb.y - Math.Abs(dd.y);
            if (ox <= -Skin || oy <= -Skin) return false;
            if (ox < oy) { h.normal = new Vector2(Mathf.Sign(dd.x), 0); h.depth = ox; }
            else { h.normal = new Vector2(0, Mathf.Sign(dd.y)); h.depth = oy; }
            h.point = new Vector2((Math.Max(pa.x - ha.x, pb.x - hb.x) + Math.Min(pa.x + ha.x, pb.x + hb.x)) / 2, (Math.Max(pa.y - ha.y, pb.y - hb.y) + Math.Min(pa.y + ha.y, pb.y + hb.y)) / 2);
            return true;
        }
    }
}
