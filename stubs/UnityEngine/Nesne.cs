/*
 * Unity motorunun yerine geçen kitaplığın bir parçası: nesneler, bileşenler ve dönüşüm ağacı.
 * Unity'nin null kuralı korunur: yok edilmiş bir nesne null'a eşittir ve false sayılır.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { Self }
    public enum PrimitiveType { Cube, Quad }
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        internal bool yok;
        internal string ad = "";

        public string name
        {
            get { return this is Component c && c.gameObject is not null ? c.gameObject.ad : ad; }
            set { if (this is Component c && c.gameObject is not null) c.gameObject.ad = value; else ad = value; }
        }

        internal Object Klon() => (Object)MemberwiseClone();

        public static implicit operator bool(Object o) => o is not null && !o.yok;
        public static bool operator ==(Object a, Object b)
        {
            bool ay = !a, by = !b;
            return ay || by ? ay && by : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object n ? this == n : o is null && !this;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        public static void Destroy(Object o, float gecikme = 0f) => Motor.Sil(o, gecikme);
        public static void DestroyImmediate(Object o) => Motor.Yoket(o);
        /// <summary>
        /// Does nothing in this stub, while Unity marks the object to survive the loading of a new
        /// scene.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }
        public static T Instantiate<T>(T asil) where T : Object => Motor.Kopyala(asil, null);
        public static T Instantiate<T>(T asil, Transform ebeveyn) where T : Object => Motor.Kopyala(asil, ebeveyn);

        /// <summary>
        /// The sort mode is ignored in this stub: results follow the order of Motor.nesneler and of
        /// each object's component list, while Unity sorts by instance ID when InstanceID is asked
        /// for.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive pasif, FindObjectsSortMode sira) where T : Object
        {
            var l = new List<T>();
            foreach (var g in Motor.nesneler.ToArray())
                if (pasif == FindObjectsInactive.Include || g.activeInHierarchy)
                    foreach (var c in g.bilesenler) if (c is T t && t) l.Add(t);
            return l.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> bilesenler = new List<Component>();
        bool aktif = true;
        public int layer;
        public Transform transform { get; internal set; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] turler)
        {
            ad = name;
            transform = Ekle(Array.IndexOf(turler, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
            Motor.nesneler.Add(this);
            foreach (var t in turler) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        T Ekle<T>(T c) where T : Component
        {
            c.gameObject = this;
            bilesenler.Add(c);
            return c;
        }

        public bool activeSelf => aktif;
        public bool activeInHierarchy => aktif && !yok && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool a)
        {
            aktif = a;
            if (a) Motor.Uyandir(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            var c = Ekle((Component)Activator.CreateInstance(t, true));
            // Unity'nin kendiliğinden eklediği eşler.
            if (c is ParticleSystem) Ekle(new ParticleSystemRenderer());
            if (c is MonoBehaviour m && activeInHierarchy) Motor.Uyandir(m);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in bilesenler) if (c is T t && c) return t;
            return default;
        }

        public T GetComponentInChildren<T>(bool pasifDe = false)
        {
            var l = GetComponentsInChildren<T>(pasifDe);
            return l.Length > 0 ? l[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool pasifDe = false)
        {
            var l = new List<T>();
            Topla(transform, pasifDe, l);
            return l.ToArray();
        }

        static void Topla<T>(Transform t, bool pasifDe, List<T> l)
        {
            if (!pasifDe && !t.gameObject.activeInHierarchy) return;
            foreach (var c in t.gameObject.bilesenler) if (c is T b && c) l.Add(b);
            foreach (var k in t.cocuklar) Topla(k, pasifDe, l);
        }

        /// <summary>
        /// Unlike Unity, no MeshFilter is added, and a Quad gets a BoxCollider of zero depth where
        /// Unity gives it a MeshCollider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType tur)
        {
            var g = new GameObject(tur.ToString());
            var boy = tur == PrimitiveType.Cube ? Vector3.one : new Vector3(1, 1, 0);
            g.AddComponent<MeshRenderer>().olcu = boy;
            g.AddComponent<BoxCollider>().size = boy;
            return g;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool pasifDe = false) => gameObject.GetComponentInChildren<T>(pasifDe);
        public T[] GetComponentsInChildren<T>(bool pasifDe = false) => gameObject.GetComponentsInChildren<T>(pasifDe);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool uyandi, basladi;
        public Coroutine StartCoroutine(IEnumerator e) => Motor.RutinBaslat(this, e);
    }

    public class Transform : Component, IEnumerable
    {
        Transform ebeveyn;
        internal List<Transform> cocuklar = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent => ebeveyn;

        /// <summary>
        /// Only position and rotation are restored when dunyaKalsin is true and local scale is left
        /// as it is, while Unity also adjusts it to keep the world scale.
        /// </summary>
        public void SetParent(Transform p, bool dunyaKalsin = true)
        {
            Vector3 dp = position;
            Quaternion dr = rotation;
            ebeveyn?.cocuklar.Remove(this);
            ebeveyn = p;
            p?.cocuklar.Add(this);
            if (dunyaKalsin) { position = dp; rotation = dr; }
            if (p) Motor.Uyandir(gameObject);
        }

        public Vector3 position
        {
            get { return ebeveyn ? ebeveyn.TransformPoint(localPosition) : localPosition; }
            set { localPosition = ebeveyn ? ebeveyn.InverseTransformPoint(value) : value; }
        }

        public Quaternion rotation
        {
            get { return ebeveyn ? ebeveyn.rotation * localRotation : localRotation; }
            set { localRotation = ebeveyn ? Quaternion.Inverse(ebeveyn.rotation) * value : value; }
        }

        public Vector3 lossyScale => ebeveyn ? Vector3.Scale(ebeveyn.lossyScale, localScale) : localScale;
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale, y = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x != 0 ? y.x / s.x : 0, s.y != 0 ? y.y / s.y : 0, s.z != 0 ? y.z / s.z : 0);
        }
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public void Rotate(Vector3 eksen, float aci, Space uzay) => localRotation = localRotation * Quaternion.AngleAxis(aci, eksen);

        public void SetPositionAndRotation(Vector3 p, Quaternion r)
        {
            position = p;
            rotation = r;
        }

        public IEnumerator GetEnumerator() => cocuklar.ToArray().GetEnumerator();
    }
}
