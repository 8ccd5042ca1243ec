/*
 * Unity motorunun yerine geçen kitaplığın bir parçası: kare döngüsü (Awake, Start, Update,
 * LateUpdate, OnGUI, eş yordamlar, sabit fizik adımları), zaman, giriş, uygulama, ayar kaydı,
 * kaynaklar ve günlük. Motor Unity'de yoktur: oynatıcı ve testler kareleri onunla döndürür.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Motor holds the live GameObjects, pending destroys, coroutines and end-of-frame callbacks.
    /// Each Kare call advances time by one fixed frame and runs as many 0.02 s physics steps as
    /// fit. It then runs Start, Update, coroutines, LateUpdate, OnGUI, the callbacks and due
    /// destroys, in that order. Message methods are found by reflection, and their exceptions are
    /// logged rather than rethrown.
    /// </summary>
    public static class Motor
    {
        internal static List<GameObject> nesneler = new List<GameObject>();
        static List<(Object o, float t)> silinecek = new List<(Object, float)>();
        static List<Coroutine> rutinler = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> yontemler = new Dictionary<(Type, string), MethodInfo>();
        internal static List<Action> kareSonu = new List<Action>();

        /// <summary>Application.Quit çağrıldı mı.</summary>
        public static bool Bitti { get; internal set; }

        /// <summary>Her şeyi ilk haline döndürür (testler için).</summary>
        public static void Sifirla(string veriKlasoru = null)
        {
            foreach (var g in nesneler.ToArray()) Yoket(g);
            nesneler = new List<GameObject>();
            silinecek.Clear();
            rutinler = new List<Coroutine>();
            kareSonu.Clear();
            Bitti = false;
            Time.Sifirla();
            Input.Sifirla();
            GUI.Sifirla();
            Random.InitState(1);
            Application.persistentDataPath = veriKlasoru ?? Application.persistentDataPath;
            PlayerPrefs.Yukle();
        }

        static MethodInfo Yontem(Type t, string ad)
        {
            if (!yontemler.TryGetValue((t, ad), out var m))
                yontemler[(t, ad)] = m = t.GetMethod(ad, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return m;
        }

        internal static void Cagir(MonoBehaviour b, string ad, params object[] a)
        {
            var m = Yontem(b.GetType(), ad);
            if (m == null) return;
            try { m.Invoke(b, m.GetParameters().Length == 0 ? null : a); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void Uyandir(MonoBehaviour b)
        {
            if (b.uyandi) return;
            b.uyandi = true;
            Cagir(b, "Awake");
        }

        internal static void Uyandir(GameObject g)
        {
            if (!g.activeInHierarchy) return;
            foreach (var b in g.GetComponentsInChildren<MonoBehaviour>()) Uyandir(b);
        }

        static IEnumerable<MonoBehaviour> Calisanlar() =>
            nesneler.ToArray().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.bilesenler.OfType<MonoBehaviour>().ToArray()).Where(b => b && b.enabled);

        /// <summary>Bir kare: sabit adımlar, Start, Update, eş yordamlar, LateUpdate, OnGUI, kare sonu.</summary>
        public static void Kare()
        {
            Time.Ilerle();
            Input.KareBasi();
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Fizik.Adim(Time.fixedDeltaTime);
                Surdur(Bekleme.Fizik);
            }
            foreach (var b in Calisanlar())
                if (!b.basladi) { b.basladi = true; Cagir(b, "Start"); }
            foreach (var b in Calisanlar()) if (b.basladi) Cagir(b, "Update");
            Surdur(Bekleme.Kare);
            foreach (var b in Calisanlar()) if (b.basladi) Cagir(b, "LateUpdate");
            GUI.Basla();
            foreach (var b in Calisanlar()) if (b.basladi) Cagir(b, "OnGUI");
            GUI.Bitir();
            Surdur(Bekleme.KareSonu);
            foreach (var a in kareSonu.ToArray()) a();
            kareSonu.Clear();
            foreach (var s in silinecek.ToArray())
                if (s.t <= Time.time) { silinecek.Remove(s); Yoket(s.o); }
        }

        internal static void Sil(Object o, float gecikme)
        {
            if (o) silinecek.Add((o, Time.time + gecikme));
        }

        /// <summary>
        /// Destruction here calls no OnDisable or OnDestroy on the object's scripts, both of which
        /// Unity calls.
        /// </summary>
        internal static void Yoket(Object o)
        {
            if (!o) return;
            if (o is GameObject g)
            {
                foreach (Transform c in g.transform) Yoket(c.gameObject);
                g.transform.SetParent(null, false);
                foreach (var c in g.bilesenler) c.yok = true;
                nesneler.Remove(g);
            }
            else if (o is Component c) c.gameObject.bilesenler.Remove(c);
            o.yok = true;
        }

        internal static T Kopyala<T>(T asil, Transform ebeveyn) where T : Object
        {
            if (!(asil is GameObject) && !(asil is Component)) return (T)asil.Klon();
            var go = asil as GameObject ?? ((Component)(object)asil).gameObject;
            var harita = new Dictionary<Object, Object>();
            var yeni = AgacKopya(go, harita);
            foreach (var kv in harita)
            {
                if (!(kv.Value is Component c)) continue;
                for (var t = c.GetType(); t != typeof(Object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(c) is Object o && harita.TryGetValue(o, out var y) && f.Name != "<gameObject>k__BackingField")
                            f.SetValue(c, y);
            }
            yeni.transform.SetParent(ebeveyn, false);
            Uyandir(yeni);
            return (T)harita[asil];
        }

        static GameObject AgacKopya(GameObject g, Dictionary<Object, Object> harita)
        {
            var y = (GameObject)g.Klon();
            harita[g] = y;
            y.bilesenler = new List<Component>();
            nesneler.Add(y);
            foreach (var c in g.bilesenler)
            {
                var k = (Component)c.Klon();
                k.gameObject = y;
                if (k is MonoBehaviour m) m.uyandi = m.basladi = false;
                if (k is Transform t) { y.transform = t; t.cocuklar = new List<Transform>(); }
                harita[c] = k;
                y.bilesenler.Add(k);
            }
            foreach (Transform c in g.transform)
            {
                var cy = AgacKopya(c.gameObject, harita);
                cy.transform.SetParent(y.transform, false);
            }
            return y;
        }

        internal enum Bekleme { Kare, Zaman, KareSonu, Fizik, Rutin }

        internal static Coroutine RutinBaslat(MonoBehaviour b, IEnumerator e)
        {
            var c = new Coroutine { sahip = b };
            c.yigin.Push(e);
            rutinler.Add(c);
            Ilerlet(c);
            return c;
        }

        static void Ilerlet(Coroutine c)
        {
            while (c.yigin.Count > 0)
            {
                var e = c.yigin.Peek();
                if (!e.MoveNext()) { c.yigin.Pop(); continue; }
                object y = e.Current;
                if (y is IEnumerator ic) { c.yigin.Push(ic); continue; }
                c.kare = Time.frameCount;
                c.bekle = y is WaitForSeconds ? Bekleme.Zaman : y is WaitForEndOfFrame ? Bekleme.KareSonu :
                          y is WaitForFixedUpdate ? Bekleme.Fizik : y is Coroutine ? Bekleme.Rutin : Bekleme.Kare;
                if (y is WaitForSeconds w) c.zaman = Time.time + w.sure;
                c.hedef = y as Coroutine;
                return;
            }
            c.bitti = true;
            rutinler.Remove(c);
        }

        static void Surdur(Bekleme hangi)
        {
            foreach (var c in rutinler.ToArray())
            {
                if (c.bitti) continue;
                // Unity'deki gibi: sahibi yok olan ya da pasifleşen nesnenin eş yordamları durur.
                if (!c.sahip || !c.sahip.gameObject.activeInHierarchy) { c.bitti = true; rutinler.Remove(c); continue; }
                bool hazir = hangi == Bekleme.Kare
                    ? c.kare < Time.frameCount && (c.bekle == Bekleme.Kare || (c.bekle == Bekleme.Zaman && Time.time >= c.zaman) || (c.bekle == Bekleme.Rutin && c.hedef.bitti))
                    : c.bekle == hangi;
                if (hazir) Ilerlet(c);
            }
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float sure;
        public WaitForSeconds(float saniye) { sure = saniye; }
    }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour sahip;
        internal Stack<IEnumerator> yigin = new Stack<IEnumerator>();
        internal Motor.Bekleme bekle;
        internal float zaman;
        internal int kare;
        internal Coroutine hedef;
        internal bool bitti;
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime => deltaTime;
        public static float timeSinceLevelLoad => time;
        public static float fixedDeltaTime => 0.02f;
        public static float fixedTime { get; internal set; }
        public static int frameCount { get; private set; }
        public static int captureFramerate { get; set; }

        internal static void Sifirla() { time = deltaTime = fixedTime = 0; frameCount = captureFramerate = 0; }
        internal static void Ilerle()
        {
            // Each frame advances by a fixed 1/60 s unless captureFramerate is set, regardless of
            // wall time, whereas Unity measures real elapsed time when captureFramerate is 0.
            deltaTime = captureFramerate > 0 ? 1f / captureFramerate : 1f / 60f;
            time += deltaTime;
            frameCount++;
        }
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; private set; }
        static readonly bool[] basili = new bool[3], onceki = new bool[3];
        static Vector3 oncekiKonum;
        static float dx, dy;
        static readonly Queue<Action> bekleyen = new Queue<Action>();

        /// <summary>Oynatıcının fare verisi: konum (piksel) ve düğmeler; bir sonraki karede geçerli olur.</summary>
        public static void Fare(Vector3 konum, int dugme = -1, bool bas = false)
        {
            bekleyen.Enqueue(() => { mousePosition = konum; if (dugme >= 0) basili[dugme] = bas; });
        }

        internal static void Sifirla()
        {
            bekleyen.Clear();
            Array.Clear(basili, 0, 3);
            Array.Clear(onceki, 0, 3);
            mousePosition = oncekiKonum = Vector3.zero;
        }

        internal static void KareBasi()
        {
            Array.Copy(basili, onceki, 3);
            oncekiKonum = mousePosition;
            // Her karede bir girdi işlenir, böylece bas-bırak ayrı karelerde görülür.
            if (bekleyen.Count > 0) bekleyen.Dequeue()();
            dx = (mousePosition.x - oncekiKonum.x) * 0.1f;
            dy = (mousePosition.y - oncekiKonum.y) * 0.1f;
        }

        public static bool GetMouseButton(int d) => basili[d];
        public static bool GetMouseButtonDown(int d) => basili[d] && !onceki[d];
        /// <summary>
        /// Only the two mouse axes are known; every other name, including Unity's default keyboard
        /// axes, returns 0.
        /// </summary>
        public static float GetAxis(string ad) => ad == "Mouse X" ? dx : ad == "Mouse Y" ? dy : 0f;
    }

    public static class Screen
    {
        /// <summary>
        /// The screen size is fixed here; Unity reports the real window or display size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Application
    {
        public static string persistentDataPath { get; internal set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Kargo");
        /// <summary>
        /// Quit only sets Motor.Bitti and nothing closes, unlike Unity, where the player exits.
        /// </summary>
        public static void Quit() { Motor.Bitti = true; }
    }

    public static class Debug
    {
        public static void Log(object m) => Console.WriteLine(m);
        public static void LogWarning(object m) => Console.WriteLine("UYARI: " + m);
        public static void LogError(object m) => Console.Error.WriteLine("HATA: " + m);
        public static void LogException(Exception e) => Console.Error.WriteLine("HATA: " + e);
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live in a tab-separated text file under persistentDataPath and are read only by
        /// Motor.Sifirla; Unity keeps them in platform-specific storage.
        /// </summary>
        static Dictionary<string, string> degerler = new Dictionary<string, string>();
        static string Dosya => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        internal static void Yukle()
        {
            degerler = new Dictionary<string, string>();
            if (!File.Exists(Dosya)) return;
            foreach (var s in File.ReadAllLines(Dosya))
            {
                int i = s.IndexOf('\t');
                if (i > 0) degerler[s.Substring(0, i)] = s.Substring(i + 1);
            }
        }

        public static string GetString(string k, string yok = "") => degerler.TryGetValue(k, out var v) ? v : yok;
        public static void SetString(string k, string v) { degerler[k] = v; }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(Dosya, degerler.Select(kv => kv.Key + "\t" + kv.Value));
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class Resources
    {
        /// <summary>Derlenen kitaplıkların yanındaki Resources klasöründen; yoksa null.</summary>
        public static T Load<T>(string yol) where T : Object
        {
            var kl = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(yol) ?? "");
            if (!Directory.Exists(kl)) return null;
            foreach (var f in Directory.GetFiles(kl, Path.GetFileName(yol) + ".*"))
            {
                string uz = Path.GetExtension(f);
                // Only three kinds are recognized: .mat gives an empty Material, .json or .txt a
                // TextAsset, and .png a Texture2D. Every other type or extension gives null.
                Object o = typeof(T) == typeof(Material) && uz == ".mat" ? new Material() :
                           typeof(T) == typeof(TextAsset) && (uz == ".json" || uz == ".txt") ? new TextAsset { text = File.ReadAllText(f) } :
                           typeof(T) == typeof(Texture2D) && uz == ".png" ? Texture2D.Oku(File.ReadAllBytes(f)) : null;
                if (o) { o.name = Path.GetFileName(yol); return (T)o; }
            }
            return null;
        }

        /// <summary>
        /// This returns a new empty object named after the path, where Unity returns its bundled
        /// asset.
        /// </summary>
        public static T GetBuiltinResource<T>(string yol) where T : Object, new() => new T { name = yol };
    }

    public struct FrameTiming
    {
        public double cpuFrameTime, gpuFrameTime;
    }

    public static class FrameTimingManager
    {
        public static void CaptureFrameTimings() { }
        // Burada ekran kartı yok: zaman ölçümü gelmez.
        public static uint GetLatestTimings(uint sayi, FrameTiming[] zaman) => 0;
    }
}
