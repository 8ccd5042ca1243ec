/*
 * The scene's one object: Awake builds the whole game in code (scene axes, camera, truck, ground,
 * arms, gift actions, screen, connection, timing log and, when asked for, the automatic test).
 * No art ships, so every template and box is a blank placeholder of plain cubes carrying just the
 * children that the other scripts look up. Boxes come from a pool. Once the streamer is ready a
 * loaded truck arrives; clicks grab boxes and throw them out, and an empty bed that stays empty
 * through the countdown counts a WIN and brings the next truck.
 */
using System.Collections;
using System.Collections.Generic;
using ObneRex;
using UnityEngine;

namespace Kargo
{
    // Oyunun kendisi: sahne, koli havuzu, kamyon döngüsü ve tıklamalar.
    public class Oyun : MonoBehaviour
    {
        public static Oyun Ornek;
        /// <summary>
        /// Set first in Awake; every U and Bk conversion below goes through it, so nothing that
        /// uses them may run before it.
        /// </summary>
        public SahneBilgi S { get; private set; }
        public Camera Kamera { get; private set; }
        /// <summary>
        /// The camera's starting forward direction; Bak measures turns against it.
        /// </summary>
        public Vector3 KamIleri0 { get; private set; }
        public Transform Kamyon { get; private set; }
        public Kollar Kol { get; private set; }
        /// <summary>
        /// Every box taken from the pool and not yet returned, whatever its state. The counts below
        /// filter it to boxes still inside.
        /// </summary>
        public readonly List<Koli> Aktif = new List<Koli>();
        public bool KasaAcik { get; private set; }
        /// <summary>
        /// True while the bed has stayed empty and the WIN countdown is running.
        /// </summary>
        public bool BosAninda { get; private set; }
        public int Win { get; private set; }
        /// <summary>
        /// The total weight loaded when the current truck arrived; Yuzde divides by it.
        /// </summary>
        public float TamYuk { get; private set; }

        /// <summary>
        /// Kasa içi ölçüler (U çerçevesi): taban üstü z 1.2, tavan 3.9, x ±1.25, y arka ağız -1.3 ile ön duvar 3.0.
        /// </summary>
        const float TABAN = 1.2f, TAVAN = 3.9f, YAN = 1.25f, ARKA = -1.3f, ON = 3.0f;
        /// <summary>
        /// Seconds the bed must stay empty before a WIN counts.
        /// </summary>
        const float GERI_SAYIM = 3f;
        // Yüklü kamyonun kolileri, sıra sıra bu düzenle dizilir.
        static readonly KoliTur[] DIZI = { KoliTur.Buyuk, KoliTur.Orta, KoliTur.Kucuk, KoliTur.Sandik, KoliTur.Orta, KoliTur.Kucuk, KoliTur.Buyuk, KoliTur.Orta };

        readonly List<Koli> havuz = new List<Koli>();
        readonly Dictionary<string, Transform> sablonlar = new Dictionary<string, Transform>();
        /// <summary>
        /// The box currently being carried by the arms; while set, clicks are refused and the bed
        /// does not count as empty.
        /// </summary>
        Koli tutulan;
        ParticleSystem toz;
        Quaternion kamR0;
        /// <summary>
        /// yaw and pitch are the current look offsets in degrees, kilitBitis is when the arm lock
        /// ends, and bosBitis is when the empty countdown ends.
        /// </summary>
        float yaw, pitch, kilitBitis, bosBitis;
        /// <summary>
        /// Makes sure the first truck is started only once, the first time the streamer is ready.
        /// </summary>
        bool dongu;

        public Vector3 U(float x, float y, float z) => S.U(x, y, z);
        public Vector3 U(Vector3 b) => S.U(b);
        public Vector3 Bk(Vector3 d) => S.B(d);
        /// <summary>
        /// True until the time set by Kilitle; Tikla then only plays the failed-try animation.
        /// </summary>
        public bool Kilitli => Time.time < kilitBitis;
        /// <summary>
        /// Counts only boxes still inside the bed, so held, flying and fallen boxes are left out of
        /// the empty check.
        /// </summary>
        public int KoliSayisi { get { int n = 0; foreach (var k in Aktif) if (k.durum == KoliDurum.Icerde) n++; return n; } }
        public float Yuk { get { float y = 0; foreach (var k in Aktif) if (k.durum == KoliDurum.Icerde) y += k.Agirlik; return y; } }
        /// <summary>
        /// The load left as a whole percentage: with 12 of 40 weight still inside it is
        /// RoundToInt(30) = 30. It is 0 before any truck has been loaded.
        /// </summary>
        public int Yuzde => TamYuk > 0 ? Mathf.RoundToInt(Yuk / TamYuk * 100f) : 0;

        void Awake()
        {
            Ornek = this;
            S = gameObject.AddComponent<SahneBilgi>();
            new GameObject("Gunes").AddComponent<Light>().type = LightType.Directional;

            Kamera = new GameObject("Kamera").AddComponent<Camera>();
            // Positions are given in the U frame and converted to world space by the scene info.
            Kamera.transform.position = U(0, -2.3f, 2.4f);
            // Kasanın ortasına hafif aşağı bakar.
            KamIleri0 = (U(0, 1f, 1.5f) - Kamera.transform.position).normalized;
            // kamR0 is the rest rotation that TestBak builds every look direction from.
            kamR0 = Quaternion.LookRotation(KamIleri0, S.Yukari);
            Kamera.transform.rotation = kamR0;

            Kup("Zemin", null, new Vector3(0, 0, -0.5f), new Vector3(60, 60, 1), new Color(0.4f, 0.4f, 0.38f), true);
            Kamyon = new GameObject("Kamyon").transform;
            var kasa = new Color(0.85f, 0.85f, 0.8f);
            // Layer 8 on the floor of the bed, like on the boxes, makes it hittable by the click
            // raycast, which uses the same layer.
            Kup("Taban", Kamyon, new Vector3(0, (ARKA + ON) / 2, TABAN - 0.1f), new Vector3(2.7f, ON - ARKA, 0.2f), new Color(0.5f, 0.35f, 0.2f), true).layer = 8;
            Kup("SolDuvar", Kamyon, new Vector3(-YAN - 0.05f, (ARKA + ON) / 2, (TABAN + TAVAN) / 2), new Vector3(0.1f, ON - ARKA, TAVAN - TABAN), kasa, true);
            Kup("SagDuvar", Kamyon, new Vector3(YAN + 0.05f, (ARKA + ON) / 2, (TABAN + TAVAN) / 2), new Vector3(0.1f, ON - ARKA, TAVAN - TABAN), kasa, true);
            Kup("OnDuvar", Kamyon, new Vector3(0, ON + 0.05f, (TABAN + TAVAN) / 2), new Vector3(2.7f, 0.1f, TAVAN - TABAN), kasa, true);
            Kup("Tavan", Kamyon, new Vector3(0, (ARKA + ON) / 2, TAVAN + 0.05f), new Vector3(2.7f, ON - ARKA, 0.1f), kasa, true);
            // The cab is decoration only, so its collider is removed.
            Kup("Kabin", Kamyon, new Vector3(0, ON + 1f, 1.8f), new Vector3(2.5f, 1.8f, 2f), new Color(0.8f, 0.2f, 0.15f), false);
            // Kamyon oyuncu hazır olunca gelir.
            Kamyon.position = U(-14f, 0, 0);

            var kol = new GameObject("Kollar");
            // The arms are children of the camera, so they turn with the view.
            kol.transform.SetParent(Kamera.transform, false);
            kol.transform.localPosition = new Vector3(0, -0.35f, 0.4f);
            var ten = new Color(0.9f, 0.7f, 0.55f);
            KupYerel("Kol_Sol", kol.transform, new Vector3(-0.25f, 0, 0.1f), new Vector3(0.1f, 0.1f, 0.45f), ten);
            KupYerel("Kol_Sag", kol.transform, new Vector3(0.25f, 0, 0.1f), new Vector3(0.1f, 0.1f, 0.45f), ten);
            KupYerel("Eldiven_Guc", kol.transform, new Vector3(0.25f, 0, 0.35f), new Vector3(0.14f, 0.14f, 0.14f), new Color(1f, 0.8f, 0.1f));
            Kol = kol.AddComponent<Kollar>();
            Kol.Kur(Kamera);

            // The gift actions, the connection, the screen, the timing log and the optional
            // auto-test are added after the scene exists. HediyeEylem gets this object through
            // Kur.
            gameObject.AddComponent<HediyeEylem>().Kur(this);
            gameObject.AddComponent<KKBaglanti>();
            gameObject.AddComponent<Arayuz>();
            gameObject.AddComponent<Olcum>();
            if (OtoTest.Istendi) gameObject.AddComponent<OtoTest>();
        }

        // ---------------------------------------------------------------- boş yer tutucu parçalar

        GameObject Kup(string ad, Transform ebeveyn, Vector3 merkez, Vector3 boy, Color renk, bool carpan)
        {
            var g = GameObject.CreatePrimitive(PrimitiveType.Cube);
            g.name = ad;
            g.transform.SetParent(ebeveyn, false);
            // Both the centre and the size go through the U frame. The size takes absolute values
            // because the conversion can flip an axis's sign, and a negative scale would mirror
            // the cube.
            g.transform.localPosition = U(merkez);
            var o = U(boy);
            g.transform.localScale = new Vector3(Mathf.Abs(o.x), Mathf.Abs(o.y), Mathf.Abs(o.z));
            g.GetComponent<Renderer>().material.color = renk;
            // DestroyImmediate removes the collider at once, so a raycast or bounds query later in
            // the same frame cannot hit it.
            if (!carpan) DestroyImmediate(g.GetComponent<Collider>());
            return g;
        }

        // Kameraya bağlı parçalar kameranın kendi eksenlerinde kurulur.
        void KupYerel(string ad, Transform ebeveyn, Vector3 konum, Vector3 boy, Color renk)
        {
            // Built first as a unit cube, then its position and scale are overwritten in the
            // camera's local axes, bypassing the U conversion.
            var g = Kup(ad, ebeveyn, Vector3.zero, Vector3.one, renk, false);
            g.transform.localPosition = konum;
            g.transform.localScale = boy;
        }

        /// <summary>HediyeEylem'in kopyaladığı eşyalar; sanat yok, her biri gizli bir küp kümesi.</summary>
        public Transform Sablon(string ad)
        {
            // Each template is built once and cached by name. A name not in the switch still gets
            // an empty, inactive object that is cached.
            if (sablonlar.TryGetValue(ad, out var t)) return t;
            t = new GameObject(ad).transform;
            // The root is inactive, so the template itself never shows or simulates in the scene.
            t.gameObject.SetActive(false);
            sablonlar[ad] = t;
            var gri = new Color(0.3f, 0.3f, 0.32f);
            var sari = new Color(1f, 0.75f, 0.1f);
            switch (ad)
            {
                case "Esya_Forklift":
                    Kup("Forklift_Govde", t, new Vector3(0, 0, 0.75f), new Vector3(1f, 1.4f, 1.2f), sari, false);
                    Kup("Forklift_Catal", t, new Vector3(0, 1.1f, 0.08f), new Vector3(0.9f, 0.8f, 0.05f), gri, false);
                    for (int i = 0; i < 4; i++)
                        Kup("Forklift_Teker" + i, t, new Vector3(i % 2 == 0 ? -0.5f : 0.5f, i < 2 ? -0.45f : 0.45f, 0.15f), new Vector3(0.12f, 0.3f, 0.3f), gri, false);
                    break;
                case "Esya_Vinc":
                    Kup("Vinc_Kanca", t, new Vector3(0, 0, 0.15f), new Vector3(0.3f, 0.3f, 0.3f), sari, false);
                    Kup("Vinc_Halat", t, new Vector3(0, 0, 3f), new Vector3(0.04f, 0.04f, 5.4f), gri, false);
                    break;
                case "Esya_Vakum":
                    Kup("Vakum_Govde", t, new Vector3(0, 0, 0.5f), new Vector3(0.5f, 0.5f, 0.7f), new Color(0.2f, 0.5f, 0.9f), false);
                    Kup("Vakum_Agiz", t, new Vector3(0, 0.35f, 0.1f), new Vector3(0.25f, 0.3f, 0.2f), gri, false);
                    break;
                case "Esya_KopukEl":
                    Kup("KopukEl_El", t, Vector3.zero, new Vector3(0.3f, 0.35f, 0.08f), new Color(1f, 0.4f, 0.7f), false);
                    break;
                case "Esya_BantTabancasi":
                    Kup("Bant_Tabanca", t, Vector3.zero, new Vector3(0.08f, 0.2f, 0.15f), new Color(0.9f, 0.2f, 0.2f), false);
                    break;
                case "Esya_BantSerit":
                    // Kök boyu 1 olan şerit: HediyeEylem kökü sağ eksende uzatır.
                    Kup("Bant_Serit", t, Vector3.zero, new Vector3(1f, 0.012f, 0.07f), new Color(0.75f, 0.6f, 0.35f), false);
                    break;
            }
            return t;
        }

        /// <summary>Koli ölçüsü, U çerçevesinde (en, derinlik, yükseklik).</summary>
        public Vector3 Boyut(KoliTur t)
        {
            switch (t)
            {
                case KoliTur.Kucuk: return new Vector3(0.3f, 0.3f, 0.28f);
                case KoliTur.Orta: return new Vector3(0.45f, 0.4f, 0.42f);
                case KoliTur.Buyuk: return new Vector3(0.6f, 0.55f, 0.6f);
                case KoliTur.Sandik: return new Vector3(0.7f, 0.6f, 0.55f);
                case KoliTur.Yayli: return new Vector3(0.45f, 0.45f, 0.45f);
                // The default size covers Kafes and any other type not listed.
                default: return new Vector3(1.5f, 0.8f, 1f);
            }
        }

        Koli YeniKoli(KoliTur t)
        {
            var g = new GameObject("Koli_" + t);
            // Layer 8 is the layer the mouse raycast mask covers.
            g.layer = 8;
            var b = Boyut(t);
            var k = g.AddComponent<Koli>();
            k.tur = t;
            // The height is the U-frame z size.
            k.yukseklik = b.z;
            k.bc = g.AddComponent<BoxCollider>();
            var o = U(b);
            k.bc.size = new Vector3(Mathf.Abs(o.x), Mathf.Abs(o.y), Mathf.Abs(o.z));
            k.rb = g.AddComponent<Rigidbody>();
            // Mass follows the box's weight but never drops below 1.
            k.rb.mass = Mathf.Max(1f, k.Agirlik);
            var renk = t == KoliTur.Sandik ? new Color(0.55f, 0.38f, 0.2f) : new Color(0.78f, 0.6f, 0.4f);
            // A cage has no solid body; its posts, roof and inner boxes are built below.
            if (t != KoliTur.Kafes) Kup("Govde", g.transform, Vector3.zero, b, renk, false);
            // Only spring boxes get a lamp cube on top; the pool and LambaRenk check for it.
            if (t == KoliTur.Yayli) k.lamba = Kup("lamba", g.transform, new Vector3(0, 0, b.z / 2 + 0.04f), new Vector3(0.1f, 0.1f, 0.08f), Color.white, false).GetComponent<Renderer>();
            if (t == KoliTur.Kafes)
            {
                // Kafes: dört direk, tavan ve içinde üç boyda birer koli.
                for (int i = 0; i < 4; i++)
                    Kup("Kafes_Direk" + i, g.transform, new Vector3(i % 2 == 0 ? -0.72f : 0.72f, i < 2 ? -0.37f : 0.37f, 0), new Vector3(0.05f, 0.05f, b.z), new Color(0.25f, 0.25f, 0.25f), false);
                Kup("Kafes_Tavan", g.transform, new Vector3(0, 0, b.z / 2 - 0.03f), new Vector3(b.x, b.y, 0.05f), new Color(0.25f, 0.25f, 0.25f), false);
                // The inner boxes are lined up from x = -0.72, 0.05 apart: the big one is centred
                // at -0.42, the medium one at 0.155 and the small one at 0.58, each resting just
                // above the cage's bottom.
                float x = -0.72f;
                int n = 1;
                foreach (var ic in new[] { KoliTur.Buyuk, KoliTur.Orta, KoliTur.Kucuk })
                {
                    var ib = Boyut(ic);
                    Kup("KafesIcKoli" + n++, g.transform, new Vector3(x + ib.x / 2, 0, -b.z / 2 + ib.z / 2 + 0.02f), ib, renk, false);
                    x += ib.x + 0.05f;
                }
            }
            return k;
        }

        // ---------------------------------------------------------------- koli havuzu

        public Koli Al(KoliTur t)
        {
            Koli k = null;
            // Searches from the end of the pool for a box of the same type and reuses it; the loop
            // stops at the first match.
            for (int i = havuz.Count - 1; i >= 0 && !k; i--)
                if (havuz[i].tur == t) { k = havuz[i]; havuz.RemoveAt(i); }
            // A new box is built only when none of that type is waiting in the pool.
            if (!k) k = YeniKoli(t);
            k.gameObject.SetActive(true);
            // The box is reset each time it is taken out, so state from its last use does not
            // carry over; a spring box's lamp goes back to white.
            k.Sifirla();
            if (k.lamba) LambaRenk(k, Color.white, 1f);
            Aktif.Add(k);
            return k;
        }

        public void Birak(Koli k)
        {
            Aktif.Remove(k);
            // The box is reset and deactivated before going back to the pool, which Al searches
            // for reuse.
            k.Sifirla();
            k.gameObject.SetActive(false);
            havuz.Add(k);
        }

        /// <summary>Koliyi U çerçevesindeki b noktasına, yukarı eksen çevresinde aci derece dönük koyar.</summary>
        public void Koy(Koli k, Vector3 b, float aci)
        {
            // The box is placed without changing its velocity. The angle turns it about the
            // scene's up axis.
            k.transform.SetPositionAndRotation(U(b), Quaternion.AngleAxis(aci, S.Yukari));
        }

        /// <summary>Kasadaki hiçbir koli, b'ye konacak t türünde bir koliyle (pay kadar genişletilmiş) örtüşmüyorsa true.</summary>
        public bool Bos(KoliTur t, Vector3 b, float pay)
        {
            // The test compares centres in the U frame against half sizes plus the margin. For a
            // small box with a margin of 0.05, the halves are 0.2, 0.2 and 0.19.
            var yari = Boyut(t) / 2f + Vector3.one * pay;
            foreach (var k in Aktif)
            {
                // Held boxes have their collider turned off and are not inside, so they never
                // block a spot.
                if (k.durum != KoliDurum.Icerde || !k.bc.enabled) continue;
                var s = k.bc.bounds;
                // The world bounds are converted back into the U frame. The extents take absolute
                // values because the conversion may flip an axis's sign.
                Vector3 m = Bk(s.center), e = Bk(s.extents);
                if (Mathf.Abs(m.x - b.x) < yari.x + Mathf.Abs(e.x) && Mathf.Abs(m.y - b.y) < yari.y + Mathf.Abs(e.y) && Mathf.Abs(m.z - b.z) < yari.z + Mathf.Abs(e.z))
                    return false;
            }
            return true;
        }

        public bool Icinde(Koli k)
        {
            var m = Bk(k.rb.worldCenterOfMass);
            // Uses the centre of mass and allows 0.05 below the floor, so a box resting on the
            // floor still counts as inside.
            return Mathf.Abs(m.x) <= YAN && m.y >= ARKA && m.y <= ON && m.z >= TABAN - 0.05f && m.z <= TAVAN;
        }

        public void LambaRenk(Koli k, Color c, float parlaklik)
        {
            if (!k.lamba) return;
            // Both the base colour and the emission are set; parlaklik scales only the glow.
            k.lamba.material.SetColor("_BaseColor", c);
            k.lamba.material.SetColor("_EmissionColor", c * parlaklik);
        }

        public void Toz(Vector3 p, int n)
        {
            // The dust system is created on first use and reused for every later burst.
            if (!toz)
            {
                toz = new GameObject("Toz").AddComponent<ParticleSystem>();
                toz.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                var m = toz.main;
                m.playOnAwake = false;
                m.simulationSpace = ParticleSystemSimulationSpace.World;
                m.startLifetime = new ParticleSystem.MinMaxCurve(0.5f, 1.1f);
                m.startSpeed = new ParticleSystem.MinMaxCurve(0.3f, 1.2f);
                m.startSize = new ParticleSystem.MinMaxCurve(0.05f, 0.15f);
                m.startColor = new ParticleSystem.MinMaxGradient(new Color(0.7f, 0.65f, 0.55f, 0.6f), new Color(0.5f, 0.45f, 0.4f, 0.4f));
                var em = toz.emission;
                // With a zero emission rate, particles appear only through the Emit call below.
                em.rateOverTime = 0;
                toz.GetComponent<ParticleSystemRenderer>().material = new Material(Resources.Load<Material>("Konfeti"));
            }
            toz.transform.position = p;
            toz.Emit(n);
        }

        // ---------------------------------------------------------------- kamyon döngüsü

        void Yukle()
        {
            // Sıralar ön duvardan arkaya doğru; her kolinin üstüne bir küçük koli biner. Arka kısım
            // vinç kafesi ve forklift için boş kalır.
            int i = 0;
            // Rows start just behind the front wall and continue toward the back opening while y
            // is above 0.6, which keeps the back area free.
            for (float y = ON - 0.05f; y > 0.6f;)
            {
                float x = -YAN + 0.05f, derin = 0f;
                while (true)
                {
                    // i runs across rows and is not advanced when a box does not fit, so that type
                    // starts the next row.
                    var t = DIZI[i % DIZI.Length];
                    var b = Boyut(t);
                    // For example, the first row fits Buyuk, Orta, Kucuk and Sandik; x ends at
                    // 1.01, and the next Orta would reach 1.46, past the limit of 1.2.
                    if (x + b.x > YAN - 0.05f) break;
                    i++;
                    Koy(Al(t), new Vector3(x + b.x / 2, y - b.y / 2, TABAN + b.z / 2), 0f);
                    var ust = Boyut(KoliTur.Kucuk);
                    // A small box is stacked on every box, resting on its top face.
                    Koy(Al(KoliTur.Kucuk), new Vector3(x + b.x / 2, y - b.y / 2, TABAN + b.z + ust.z / 2), 0f);
                    x += b.x + 0.04f;
                    derin = Mathf.Max(derin, b.y);
                }
                // The next row moves back by the deepest box in this row plus a gap: after a first
                // row 0.6 deep, y goes from 2.95 to 2.3.
                y -= derin + 0.05f;
            }
        }

        IEnumerator KamyonGelir()
        {
            // Closing the bed first makes Update skip the empty and WIN checks while the truck is
            // away.
            KasaAcik = false;
            // Boşalan kamyon gider, yenisi yüklü gelir. Gidiş, otomatik testin WIN'i görüp tıklamayı
            // kesmesine (en çok 2.5 sn) yetecek kadar sürer.
            if (Win > 0)
                for (float t = 0; t < 2f; t += Time.deltaTime) { Kamyon.position = U(Mathf.Lerp(0f, 14f, t * t / 4f), 0, 0); yield return null; }
            Sesler.Cal(Sesler.Korna(), 0.7f, 1f, 1f);
            for (float t = 0; t < 1f; t += Time.deltaTime) { Kamyon.position = U(Mathf.Lerp(-14f, 0f, Mathf.SmoothStep(0, 1, t)), 0, 0); yield return null; }
            // Snaps to the exact end position, since the loop above may stop short of t = 1.
            Kamyon.position = Vector3.zero;
            Yukle();
            // The full load is recorded before the bed opens, so Yuzde starts at 100.
            TamYuk = Yuk;
            KasaAcik = true;
        }

        void Update()
        {
            // The first truck is started once, on the first frame the streamer is ready.
            if (!dongu && KKBaglanti.Ornek && KKBaglanti.Ornek.YayinaHazir) { dongu = true; StartCoroutine(KamyonGelir()); }
            Fare();
            // Loops over a copy because Birak removes boxes from Aktif.
            foreach (var k in Aktif.ToArray())
            {
                // Kasadan taban altına düşen koli dışarıda sayılır; atılan ve düşen koliler
                // birkaç saniye sonra havuza döner.
                if (k.durum == KoliDurum.Icerde && !k.rb.isKinematic && Bk(k.rb.worldCenterOfMass).z < TABAN - 0.1f) k.Durum(KoliDurum.Yerde);
                if ((k.durum == KoliDurum.Yerde || k.durum == KoliDurum.Ucuyor) && Time.time - k.durumZaman > 4f) Birak(k);
            }
            if (!KasaAcik) return;
            // The bed counts as empty only with no box inside, nothing held and no load arriving
            // from a gift.
            bool bos = KoliSayisi == 0 && !tutulan && !HediyeEylem.Ornek.YukGeliyor;
            // Any box reappearing stops the countdown; the next empty frame starts it again from
            // the full three seconds.
            if (!bos) BosAninda = false;
            else if (!BosAninda) { BosAninda = true; bosBitis = Time.time + GERI_SAYIM; }
            else if (Time.time >= bosBitis)
            {
                BosAninda = false;
                Win++;
                Sesler.Cal(Sesler.Fanfar(), 1f, 1f, 2f);
                // KamyonGelir closes the bed at once, so no second WIN can count while the trucks
                // change.
                StartCoroutine(KamyonGelir());
            }
        }

        // ---------------------------------------------------------------- bakış ve tıklama

        /// <summary>Bakışı başlangıç yönüne göre derece cinsinden çevirir; yukarı bakış artıdır.</summary>
        public void TestBak(float yaw, float pitch)
        {
            this.yaw = yaw;
            this.pitch = pitch;
            // Yaw turns about the scene's up axis and pitch about the starting right axis, both
            // applied to the rest rotation. The minus sign makes a positive pitch look up.
            Kamera.transform.rotation = Quaternion.AngleAxis(yaw, S.Yukari) * Quaternion.AngleAxis(-pitch, kamR0 * Vector3.right) * kamR0;
        }

        void Bak(Vector3 p)
        {
            Vector3 d = (p - Kamera.transform.position).normalized, y = S.Yukari;
            // Both directions are flattened onto the ground plane to measure the turn.
            Vector3 h0 = (KamIleri0 - y * Vector3.Dot(KamIleri0, y)).normalized, h1 = (d - y * Vector3.Dot(d, y)).normalized;
            // Atan2 of the cross and dot products gives a signed angle: positive one way about the
            // up axis, negative the other.
            float sapma = Mathf.Atan2(Vector3.Dot(Vector3.Cross(h0, h1), y), Vector3.Dot(h0, h1)) * Mathf.Rad2Deg;
            // The pitch is the difference in elevation angle between the target direction and the
            // starting forward.
            float egim = (Mathf.Asin(Vector3.Dot(d, y)) - Mathf.Asin(Vector3.Dot(KamIleri0, y))) * Mathf.Rad2Deg;
            TestBak(sapma, egim);
        }

        void Fare()
        {
            // 256 is the mask for layer 8, which only the boxes and the bed floor carry; the ray
            // reaches 30 units.
            if (Input.GetMouseButtonDown(0) && Physics.Raycast(Kamera.ScreenPointToRay(Input.mousePosition), out RaycastHit h, 30f, 256))
            {
                var k = h.collider.GetComponent<Koli>();
                if (k) Tikla(k, false);
            }
            if (Input.GetMouseButton(1))
                TestBak(Mathf.Clamp(yaw + Input.GetAxis("Mouse X") * 3f, -100f, 100f), Mathf.Clamp(pitch + Input.GetAxis("Mouse Y") * 3f, -60f, 60f));
        }

        /// <summary>Kilitli olan kollar bu kadar saniye yalnızca dener.</summary>
        public void Kilitle(float sn)
        {
            // Max means a new lock can extend the current one but never cut it short.
            kilitBitis = Mathf.Max(kilitBitis, Time.time + sn);
            Kol.Kaydi(sn);
        }

        public void Tikla(Koli k, bool bak)
        {
            // A click is ignored while the bed is closed, when the box is not inside or is frozen,
            // or while another box is being carried.
            if (!KasaAcik || !k || k.durum != KoliDurum.Icerde || k.rb.isKinematic || tutulan) return;
            if (Kilitli) { Kol.Dene(); Sesler.Cal(Sesler.Gicir(), 0.5f, 1f, 0.3f); return; }
            if (bak) Bak(k.rb.worldCenterOfMass);
            // A blinking spring box explodes instead of being taken.
            if (k.Yanip) { HediyeEylem.Ornek.YayliPatlat(k); return; }
            if (k.bantli)
            {
                // Bant önce sökülür; güç eldiveni açıkken aynı tık koliyi de alır.
                k.bantli = false;
                if (k.bant) k.bant.SetActive(false);
                Sesler.Cal(Sesler.Bant(), 0.7f, 1.2f, 0.5f);
                Kol.Sars();
                if (!Kol.GucAcik) return;
            }
            // With the power glove one click finishes the box; otherwise each click adds one. If
            // GerekenTik is 3, the first two clicks only shake the arms.
            k.tik = Kol.GucAcik ? k.GerekenTik : k.tik + 1;
            if (k.tik < k.GerekenTik)
            {
                if (k.tur == KoliTur.Kafes) Kol.Saplak();
                else Kol.Sars();
                Sesler.Cal(Sesler.Pof(), 0.8f, k.tur == KoliTur.Sandik ? 0.7f : 1f, 0.5f);
                return;
            }
            // A cage is opened by the gift actions instead of being carried.
            if (k.tur == KoliTur.Kafes) HediyeEylem.Ornek.KafesAc(k);
            else StartCoroutine(Tasi(k));
        }

        /// <summary>
        /// Switches on every throw, so boxes leave over alternating shoulders.
        /// </summary>
        bool sagdan;
        IEnumerator Tasi(Koli k)
        {
            tutulan = k;
            k.Durum(KoliDurum.Tutuluyor);
            // Kinematic with the collider off, the carried box neither falls nor collides, and Bos
            // ignores it.
            k.rb.isKinematic = true;
            k.bc.enabled = false;
            Kol.Kavra();
            Sesler.Cal(Sesler.Kavra(), 0.8f, 1f, 0.6f);
            // Parented with world position kept, then pulled to the grip point over the grab time.
            k.transform.SetParent(Kol.Tutma, true);
            Vector3 p0 = k.transform.localPosition;
            Quaternion r0 = k.transform.localRotation;
            // Kavra klibi 2.125 hızla oynar.
            float sure = Kol.Sure("Kavra") / 2.125f;
            for (float t = 0; t < sure; t += Time.deltaTime)
            {
                k.transform.localPosition = Vector3.Lerp(p0, Vector3.zero, t / sure);
                k.transform.localRotation = Quaternion.Slerp(r0, Quaternion.identity, t / sure);
                yield return null;
            }
            sagdan = !sagdan;
            Kol.Firlat(sagdan);
            Sesler.Cal(Sesler.Firlatis(), 0.8f, 1f, 0.8f);
            // The box is let go 0.4 of the way through the throw clip, played at the arms' speed.
            yield return new WaitForSeconds(Kol.Sure("Firlat") / Kollar.HIZ * 0.4f);
            // Omzun üstünden, kasanın dışına doğru geriye fırlar.
            k.transform.SetParent(null, true);
            k.rb.isKinematic = false;
            k.bc.enabled = true;
            // The release sends the box backward and up, with a sideways push matching the
            // throwing side. From the flying state, Update returns it to the pool four seconds
            // later.
            k.rb.linearVelocity = -S.Ileri * 4.5f + S.Yukari * 3.5f + S.Sag * (sagdan ? 1.2f : -1.2f);
            k.rb.angularVelocity = Random.onUnitSphere * 5f;
            k.Durum(KoliDurum.Ucuyor);
            // Clearing the held box allows new clicks and lets the bed count as empty again.
            tutulan = null;
        }
    }
}
