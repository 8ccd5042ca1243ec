/*
 * Unity motorunun yerine geçen kitaplığın bir parçası: çizim, ses ve canlandırma yalnızca veri
 * olarak. Hiçbir şey ekrana çizilmez ya da duyulmaz; ekran görüntüleri ekran boyutunda boş
 * resimlerdir (PNG ya da JPEG).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public class Renderer : Component
    {
        internal Vector3 olcu = Vector3.one;
        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        Material mat;
        public Material material
        {
            get { return mat ? mat : mat = new Material(); }
            set { mat = value; }
        }
        public Bounds bounds => Fizik.Sinir(transform, Vector3.zero, olcu);
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public int positionCount { get; set; }
        public float widthMultiplier { get; set; } = 1f;
        public Gradient colorGradient { get; set; } = new Gradient();
        public Vector3[] noktalar = new Vector3[0];
        public void SetPositions(Vector3[] p) { noktalar = (Vector3[])p.Clone(); positionCount = p.Length; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> degerler = new Dictionary<string, object>();
        internal Material() { }
        public Material(Material kaynak)
        {
            if (!kaynak) throw new ArgumentNullException(nameof(kaynak));
            name = kaynak.name;
            degerler = new Dictionary<string, object>(kaynak.degerler);
        }
        public void SetColor(string ad, Color c) { degerler[ad] = c; }
        public Color GetColor(string ad) => degerler.TryGetValue(ad, out var c) ? (Color)c : Color.white;
        public void SetTexture(string ad, Texture t) { degerler[ad] = t; }
        public Color color
        {
            get { return GetColor("_BaseColor"); }
            set { SetColor("_BaseColor", value); }
        }
        public Texture mainTexture
        {
            get { return degerler.TryGetValue("_MainTex", out var t) ? (Texture)t : null; }
            set { SetTexture("_MainTex", value); }
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Font : Object { }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>PNG ya da JPEG başlığından boyutları okur; resim değilse false.</summary>
        public bool LoadImage(byte[] v)
        {
            var t = Oku(v);
            if (!t) return false;
            width = t.width;
            height = t.height;
            return true;
        }

        internal static Texture2D Oku(byte[] v)
        {
            int Be(int i) => v[i] << 8 | v[i + 1];
            if (v.Length > 24 && v[0] == 0x89 && v[1] == 'P' && v[2] == 'N' && v[3] == 'G')
                return new Texture2D(Be(16) << 16 | Be(18), Be(20) << 16 | Be(22));
            if (v.Length < 4 || v[0] != 0xFF || v[1] != 0xD8) return null;
            for (int i = 2; i + 9 < v.Length; i += 2 + Be(i + 2))
            {
                if (v[i] != 0xFF) return null;
                byte m = v[i + 1];
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) return new Texture2D(Be(i + 7), Be(i + 5));
            }
            return null;
        }

        /// <summary>
        /// Unity encodes the texture's own pixels; this stub always writes an 8-bit RGB image of
        /// width by height with every pixel black.
        /// </summary>
        public byte[] EncodeToPNG()
        {
            var ms = new MemoryStream();
            ms.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var ihdr = new byte[13];
            Yaz(ihdr, 0, width); Yaz(ihdr, 4, height);
            ihdr[8] = 8; ihdr[9] = 2;
            Parca(ms, "IHDR", ihdr);
            var z = new MemoryStream();
            using (var d = new ZLibStream(z, CompressionLevel.Fastest, true))
            {
                // Her satır: süzgeç baytı 0 ve siyah pikseller.
                var satir = new byte[width * 3 + 1];
                for (int y = 0; y < height; y++) d.Write(satir);
            }
            Parca(ms, "IDAT", z.ToArray());
            Parca(ms, "IEND", new byte[0]);
            return ms.ToArray();
        }

        /// <summary>Düz gri, en sade temel JPEG: her blokta DC farkı 0 ve blok sonu.</summary>
        public byte[] EncodeToJPG(int kalite = 75)
        {
            // The quality argument is ignored here, whereas Unity's EncodeToJPG uses it to set
            // compression.
            var ms = new MemoryStream();
            ms.Write(new byte[] { 0xFF, 0xD8, 0xFF, 0xDB, 0, 67, 0 });
            ms.Write(Enumerable.Repeat((byte)1, 64).ToArray());
            ms.Write(new byte[] { 0xFF, 0xC0, 0, 11, 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 1, 1, 0x11, 0 });
            foreach (byte sinif in new byte[] { 0x00, 0x10 })
            {
                ms.Write(new byte[] { 0xFF, 0xC4, 0, 20, sinif, 1 });
                ms.Write(new byte[16]);
            }
            ms.Write(new byte[] { 0xFF, 0xDA, 0, 8, 1, 1, 0, 0, 63, 0 });
            long bit = 2L * ((width + 7) / 8) * ((height + 7) / 8);
            var veri = new byte[(bit + 7) / 8];
            if (bit % 8 != 0) veri[veri.Length - 1] = (byte)((1 << (int)(8 - bit % 8)) - 1);
            ms.Write(veri);
            ms.Write(new byte[] { 0xFF, 0xD9 });
            return ms.ToArray();
        }

        static void Yaz(byte[] b, int i, int v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }

        static void Parca(Stream s, string tur, byte[] veri)
        {
            var b = new byte[4];
            Yaz(b, 0, veri.Length);
            s.Write(b);
            var tv = System.Text.Encoding.ASCII.GetBytes(tur).Concat(veri).ToArray();
            s.Write(tv);
            uint crc = 0xFFFFFFFF;
            foreach (byte x in tv)
            {
                crc ^= x;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            Yaz(b, 0, (int)~crc);
            s.Write(b);
        }
    }

    public static class ScreenCapture
    {
        /// <summary>
        /// Unity fills the texture with the rendered screen; here it only has the scaled screen
        /// size and no pixel content.
        /// </summary>
        public static Texture2D CaptureScreenshotAsTexture(int buyut = 1) => new Texture2D(Screen.width * buyut, Screen.height * buyut);

        /// <summary>Dosya kare sonunda yazılır.</summary>
        public static void CaptureScreenshot(string yol, int buyut = 1)
        {
            Motor.kareSonu.Add(() => File.WriteAllBytes(yol, CaptureScreenshotAsTexture(buyut).EncodeToPNG()));
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float aspect => Screen.width / (float)Screen.height;

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var y = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float t = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f) * y.z;
            return new Vector3(0.5f + y.x / (t * aspect) / 2f, 0.5f + y.y / t / 2f, y.z);
        }

        public Ray ScreenPointToRay(Vector3 ekran)
        {
            float t = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            var yon = new Vector3((ekran.x / Screen.width * 2f - 1f) * t * aspect, (ekran.y / Screen.height * 2f - 1f) * t, 1f);
            // The ray starts at the camera position here; Unity starts it on the camera's near
            // clip plane.
            return new Ray(transform.position, transform.rotation * yon);
        }
    }

    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public float range { get; set; } = 10f;
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public LightShadows shadows { get; set; }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemShapeType { Sphere, Cone, Box }
    public enum ParticleSystemRenderMode { Billboard, Stretch, Mesh }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
    }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float min, max;
            public MinMaxCurve(float v) { min = max = v; }
            public MinMaxCurve(float min, float max) { this.min = min; this.max = max; }
            public static implicit operator MinMaxCurve(float v) => new MinMaxCurve(v);
        }

        public struct MinMaxGradient
        {
            public Color min, max;
            public Gradient gradient;
            public MinMaxGradient(Color min, Color max) { this.min = min; this.max = max; gradient = null; }
            public static implicit operator MinMaxGradient(Gradient g) => new MinMaxGradient { gradient = g };
        }

        public class MainModule
        {
            public bool playOnAwake = true, loop = true;
            public ParticleSystemSimulationSpace simulationSpace;
            public int maxParticles = 1000;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, gravityModifier = 0f;
            public MinMaxGradient startColor;
        }
        public class EmissionModule { public MinMaxCurve rateOverTime = 10f; }
        public class ShapeModule { public ParticleSystemShapeType shapeType; public float radius = 1f; }
        public class ColorOverLifetimeModule { public bool enabled; public MinMaxGradient color; }

        public struct EmitParams
        {
            public Vector3 position, velocity;
            public float startSize, startLifetime;
            public Color startColor;
            public bool applyShapeToPosition;
        }

        public MainModule main { get; } = new MainModule();
        public EmissionModule emission { get; } = new EmissionModule();
        public ShapeModule shape { get; } = new ShapeModule();
        public ColorOverLifetimeModule colorOverLifetime { get; } = new ColorOverLifetimeModule();

        // Parçacıklar yalnızca bitiş zamanlarıyla tutulur.
        readonly List<float> bitis = new List<float>();
        public int particleCount { get { bitis.RemoveAll(t => t <= Time.time); return bitis.Count; } }

        /// <summary>
        /// Particles appear only through Emit in this stub; Unity also spawns them on its own from
        /// emission.rateOverTime while the system plays.
        /// </summary>
        public void Emit(int n)
        {
            for (int i = 0; i < n && particleCount < main.maxParticles; i++)
                bitis.Add(Time.time + Random.Range(main.startLifetime.min, main.startLifetime.max));
        }

        public void Emit(EmitParams p, int n)
        {
            // Each particle lives exactly p.startLifetime, so EmitParams without it give
            // zero-second particles gone at the next count; Unity falls back to the main module's
            // values for fields not set.
            for (int i = 0; i < n && particleCount < main.maxParticles; i++) bitis.Add(Time.time + p.startLifetime);
        }

        /// <summary>
        /// The children flag is ignored; Unity also stops child systems when it is true.
        /// </summary>
        public void Stop(bool cocuklar, ParticleSystemStopBehavior d)
        {
            if (d == ParticleSystemStopBehavior.StopEmittingAndClear) bitis.Clear();
        }
    }

    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => samples / (float)frequency;
        float[] veri;

        public static AudioClip Create(string ad, int ornek, int kanal, int hz, bool akis) =>
            new AudioClip { name = ad, samples = ornek, channels = kanal, frequency = hz, veri = new float[ornek * kanal] };

        public bool SetData(float[] v, int kayma)
        {
            Array.Copy(v, 0, veri, kayma, Math.Min(v.Length, veri.Length - kayma));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public bool playOnAwake { get; set; } = true;
        bool caliyor;
        float bas;

        /// <summary>Döngüde Stop'a dek, değilse klip uzunluğu bölü perde geçene dek çalar.</summary>
        public bool isPlaying => caliyor && clip && enabled && gameObject.activeInHierarchy &&
                                 (loop || Time.time - bas < clip.length / Mathf.Abs(pitch));
        public void Play() { caliyor = true; bas = Time.time; }
        public void Stop() { caliyor = false; }
    }

    public enum WrapMode { Default, Once, Loop, PingPong, ClampForever }
    public enum PlayMode { StopSameLayer, StopAll }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
    }

    public class AnimationClip : Object
    {
        public float length { get; private set; }
        public void SetCurve(string yol, Type tur, string ozellik, AnimationCurve egri) =>
            length = Math.Max(length, egri.keys.Length > 0 ? egri.keys.Max(k => k.time) : 0f);
    }

    public class AnimationState
    {
        public string name { get; internal set; }
        public WrapMode wrapMode { get; set; }
        public int layer { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float length { get; internal set; }
        public bool enabled { get; set; }
    }

    /// <summary>Klipler veri olarak: hangisinin oynadığı ve sırada ne olduğu tutulur, kareler ilerlemez.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> durumlar = new List<AnimationState>();
        public List<string> sirada = new List<string>();

        public AnimationState this[string ad] => durumlar.FirstOrDefault(d => d.name == ad);
        public void AddClip(AnimationClip klip, string ad) => durumlar.Add(new AnimationState { name = ad, length = klip.length });
        public bool IsPlaying(string ad) => this[ad]?.enabled == true;

        public bool Play(string ad)
        {
            // Every other state is disabled whatever its layer; Unity's default mode stops only
            // states on the same layer.
            foreach (var d in durumlar) d.enabled = d.name == ad;
            sirada.Clear();
            return this[ad] != null;
        }

        /// <summary>
        /// Fade time and mode are ignored and the clip switches at once, whereas Unity blends over
        /// the fade time.
        /// </summary>
        public void CrossFade(string ad, float sure = 0.3f, PlayMode kip = PlayMode.StopSameLayer) => Play(ad);
        public AnimationState CrossFadeQueued(string ad, float sure = 0.3f)
        {
            sirada.Add(ad);
            return this[ad];
        }

        public IEnumerator GetEnumerator() => durumlar.ToArray().GetEnumerator();
    }
}
