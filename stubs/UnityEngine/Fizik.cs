/*
 * Unity motorunun yerine geçen kitaplığın bir parçası: sade fizik. Kinematik olmayan gövdeler
 * sabit adımlarda yerçekimiyle düşer, eksen eksen ilerler; altındaki açık bir BoxCollider'ın
 * üstüne oturur, yandan çarptığında o eksende durur. İlk temasta OnCollisionEnter çağrılır.
 * Işın atışı açık BoxCollider'ların dünya sınırlarına, katman maskesiyle yapılır.
 */
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only enabled BoxColliders on active objects take part. In each fixed step, every
    /// non-kinematic Rigidbody that shares a GameObject with one of them gains gravity and moves
    /// axis by axis: x, then z, then y. When falling it lands on a floor and stops. Moving sideways
    /// it slides past a shallow corner or stops on that axis. Both sides get OnCollisionEnter on a
    /// new contact. Landing zeroes all velocity, so there is no bounce, friction or momentum
    /// exchange as in Unity.
    /// </summary>
    public enum ForceMode { Force, Impulse, VelocityChange, Acceleration }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        /// <summary>
        /// A collider that is not a BoxCollider gets zero-size bounds at its position here and
        /// never takes part in stepping or raycasts, unlike Unity.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        internal bool Etkin => enabled && this && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => Fizik.Sinir(transform, center, size);
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public float mass { get; set; } = 1f;
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        internal HashSet<Collider> temas = new HashSet<Collider>();

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }
        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }
        public Vector3 worldCenterOfMass { get { var c = GetComponent<BoxCollider>(); return c ? c.bounds.center : position; } }

        public void WakeUp() { }
        /// <summary>
        /// MovePosition sets the position at once here, while Unity applies it during the next
        /// physics step.
        /// </summary>
        public void MovePosition(Vector3 p) { position = p; }
        public void MoveRotation(Quaternion r) { rotation = r; }
        public void AddForce(Vector3 f, ForceMode m = ForceMode.Force) { linearVelocity += Etki(f, m); }
        /// <summary>
        /// Torque changes angular velocity by the same rule as force, using mass where Unity uses
        /// the inertia tensor.
        /// </summary>
        public void AddTorque(Vector3 f, ForceMode m = ForceMode.Force) { angularVelocity += Etki(f, m); }
        Vector3 Etki(Vector3 f, ForceMode m) =>
            m == ForceMode.VelocityChange ? f : m == ForceMode.Impulse ? f / mass :
            m == ForceMode.Acceleration ? f * Time.fixedDeltaTime : f * Time.fixedDeltaTime / mass;
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        public static bool Raycast(Ray r, out RaycastHit h, float uzaklik = float.MaxValue, int maske = ~0) =>
            Raycast(r.origin, r.direction, out h, uzaklik, maske);

        /// <summary>
        /// A ray that starts inside a box hits it at distance 0 here, whereas Unity's raycast does
        /// not detect colliders that contain the ray origin.
        /// </summary>
        public static bool Raycast(Vector3 bas, Vector3 yon, out RaycastHit h, float uzaklik = float.MaxValue, int maske = ~0)
        {
            h = default;
            yon = yon.normalized;
            float en = uzaklik;
            foreach (var c in Fizik.Carpanlar())
            {
                if ((maske & (1 << c.gameObject.layer)) == 0) continue;
                var b = c.bounds;
                // Eksen hizalı kutuya dilim yöntemiyle ışın.
                float t0 = 0f, t1 = en;
                for (int i = 0; i < 3 && t0 <= t1; i++)
                {
                    if (Mathf.Abs(yon[i]) < 1e-8f) { if (bas[i] < b.min[i] || bas[i] > b.max[i]) t0 = float.MaxValue; continue; }
                    float a = (b.min[i] - bas[i]) / yon[i], z = (b.max[i] - bas[i]) / yon[i];
                    t0 = Mathf.Max(t0, Mathf.Min(a, z));
                    t1 = Mathf.Min(t1, Mathf.Max(a, z));
                }
                if (t0 > t1 || t0 >= en) continue;
                en = t0;
                h = new RaycastHit { point = bas + yon * t0, distance = t0, collider = c };
            }
            return h.collider is not null;
        }
    }

    static class Fizik
    {
        internal static Bounds Sinir(Transform t, Vector3 merkez, Vector3 boy)
        {
            Vector3 en = Vector3.one * float.MaxValue, ust = -en;
            for (int i = 0; i < 8; i++)
            {
                var k = t.TransformPoint(merkez + Vector3.Scale(boy / 2f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)));
                en = Vector3.Min(en, k);
                ust = Vector3.Max(ust, k);
            }
            return new Bounds((en + ust) / 2f, ust - en);
        }

        internal static List<BoxCollider> Carpanlar() =>
            Motor.nesneler.ToArray().Where(g => g.activeInHierarchy).SelectMany(g => g.bilesenler.OfType<BoxCollider>()).Where(c => c.Etkin).ToList();

        static bool Ortusur(Bounds a, Bounds b)
        {
            const float e = 1e-4f;
            for (int i = 0; i < 3; i++)
                if (a.min[i] >= b.max[i] - e || a.max[i] <= b.min[i] + e) return false;
            return true;
        }

        static bool Kendi(Transform govde, Transform t)
        {
            for (; t; t = t.parent) if (t == govde) return true;
            return false;
        }

        internal static void Adim(float dt)
        {
            var hepsi = Carpanlar();
            var sinir = hepsi.ToDictionary(c => c, c => c.bounds);
            foreach (var c in hepsi)
            {
                var rb = c.GetComponent<Rigidbody>();
                if (!rb) continue;
                if (rb.isKinematic) { rb.temas.Clear(); continue; }
                rb.linearVelocity += Physics.gravity * dt;
                var w = rb.angularVelocity;
                if (w.sqrMagnitude > 1e-8f) rb.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * rb.rotation;
                var digerleri = hepsi.Where(d => !Kendi(c.transform, d.transform)).ToList();
                var yeni = new HashSet<Collider>();
                var carpma = rb.linearVelocity;
                // Önce yatay eksenler, sonra dikey; her eksende önceden örtüşmeyen yeni engellere bakılır.
                foreach (int ek in new[] { 0, 2, 1 })
                {
                    var v = rb.linearVelocity;
                    if (v[ek] == 0f) continue;
                    var b = c.bounds;
                    var once = digerleri.Where(d => Ortusur(b, sinir[d])).ToList();
                    float taban = b.min.y;
                    var p = rb.position;
                    p[ek] += v[ek] * dt;
                    rb.position = p;
                    b = c.bounds;
                    // Aşağı inerken, alt yüzü üstünden en çok 0.1 aşağıda kalan engele (eğilen
                    // tabana) da oturur; başka eksenlerde yalnız yeni örtüşmeler engeldir.
                    var engel = digerleri.Where(d => Ortusur(b, sinir[d]) &&
                        (ek == 1 && v.y < 0f ? sinir[d].max.y <= taban + 0.1f : !once.Contains(d))).ToList();
                    if (engel.Count == 0) continue;
                    if (ek == 1 && v.y < 0f)
                    {
                        // Altındakinin üstüne oturur ve durur.
                        p.y += engel.Max(d => sinir[d].max.y) - b.min.y;
                        rb.position = p;
                        rb.linearVelocity = Vector3.zero;
                        rb.angularVelocity = Vector3.zero;
                    }
                    else if (ek == 1 || !Kaydir(c, rb, engel, 2 - ek, sinir))
                    {
                        p[ek] -= v[ek] * dt;
                        rb.position = p;
                        v[ek] = 0f;
                        rb.linearVelocity = v;
                    }
                    yeni.UnionWith(engel);
                }
                sinir[c] = c.bounds;
                foreach (var d in yeni)
                    if (!rb.temas.Contains(d))
                    {
                        var dv = d.GetComponent<Rigidbody>();
                        var goreli = carpma - (dv ? dv.linearVelocity : Vector3.zero);
                        Carpisma(c, d, goreli);
                        Carpisma(d, c, goreli);
                    }
                rb.temas = yeni;
            }
        }

        // Bir köşeye az (0.1'den az) giren gövde, öbür yatay eksende kenardan kayarak geçer.
        static bool Kaydir(Collider c, Rigidbody rb, List<BoxCollider> engel, int ek, Dictionary<BoxCollider, Bounds> sinir)
        {
            var b = c.bounds;
            float itme = 0f;
            foreach (var d in engel)
            {
                var s = sinir[d];
                float y = b.center[ek] < s.center[ek] ? s.min[ek] - b.max[ek] : s.max[ek] - b.min[ek];
                if (Mathf.Abs(y) > 0.1f || (itme != 0f && Mathf.Sign(y) != Mathf.Sign(itme))) return false;
                if (Mathf.Abs(y) > Mathf.Abs(itme)) itme = y;
            }
            var p = rb.position;
            p[ek] += itme * 1.001f;
            rb.position = p;
            b = c.bounds;
            if (!engel.Any(d => Ortusur(b, sinir[d]))) return true;
            p[ek] -= itme * 1.001f;
            rb.position = p;
            return false;
        }

        static void Carpisma(Collider kendi, Collider diger, Vector3 goreli)
        {
            var cc = new Collision { collider = diger, relativeVelocity = goreli };
            foreach (var b in kendi.GetComponents())
                if (b.enabled) Motor.Cagir(b, "OnCollisionEnter", cc);
        }

        static IEnumerable<MonoBehaviour> GetComponents(this Collider c) => c.gameObject.bilesenler.OfType<MonoBehaviour>().ToArray();
    }
}
