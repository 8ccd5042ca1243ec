/*
 * Turns an incoming gift action key into an animated scene event around the cargo area: boxes
 * thrown in on ballistic arcs, a spring box that later bursts into smaller boxes, a cage lowered
 * by a crane, a tape gun sweep, a foam hand strike that calls oyun.Kilitle, a forklift and a
 * vacuum that carry boxes away, a timed power glove, a truck shake and a shield. Kur must run
 * first: it publishes the instance in Ornek, clones the tool models as hidden objects and builds
 * the shield. Uygula checks the key and turns the count and the configured strength into a repeat
 * count. It then hands coroutine factories to Sira, which keeps one queue per tool name, so
 * different tools run side by side while one tool runs its jobs in order and only while
 * oyun.KasaAcik holds. The counter ucan and the set calisan are shared by the jobs and read
 * through YukGeliyor, and Update only animates the shield.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Kargo
{
    /// <summary>Hediye -> 3D eylem: koli atar, forklift tasir, vakum emer, bant, yayli..</summary>
    public class HediyeEylem : MonoBehaviour
    {
        /// <summary>
        /// Static handle to the instance that last ran Kur; it stays null until then.
        /// </summary>
        public static HediyeEylem Ornek;

        /// <summary>
        /// Lists every accepted action key with its display label, and EylemAdi and Uygula reject
        /// any key not listed here. Each key also belongs to exactly one of YARDIM or YUK.
        /// </summary>
        public static readonly Dictionary<string, string> EYLEM = new()
        {
            { "Koli", "Koli" }, { "KoliYagmuru", "Koli Yağmuru" }, { "Sandik", "Ağır Sandık" },
            { "Yayli", "Yaylı Koli" }, { "Kafes", "Vinç Kafesi" }, { "Bant", "Bant" },
            { "Tokat", "Köpük El" }, { "Forklift", "Forklift" }, { "Vakum", "Vakum" },
            { "GucEldiven", "Güç Eldiveni" }, { "Sarsinti", "Sarsıntı" },
        };
        /// <summary>
        /// Actions that take boxes out or help. When one arrives while oyun.BosAninda is true,
        /// Uygula raises the shield before queuing it.
        /// </summary>
        static readonly HashSet<string> YARDIM = new() { "Forklift", "Vakum", "GucEldiven", "Sarsinti" };
        /// <summary>
        /// Actions that bring load. While the shield is up, the first such gift only pops it and
        /// nothing is queued.
        /// </summary>
        static readonly HashSet<string> YUK = new() { "Koli", "KoliYagmuru", "Sandik", "Yayli", "Kafes", "Bant", "Tokat" };

        /// <summary>
        /// Returns the display label, or null for a null or unknown key. The null test comes first
        /// because Dictionary.TryGetValue throws on a null key.
        /// </summary>
        public static string EylemAdi(string aksiyon)
        {
            return aksiyon != null && EYLEM.TryGetValue(aksiyon, out string a) ? a : null;
        }

        /// <summary>
        /// S and both U overloads only forward to oyun, so coordinates passed to U here follow
        /// whatever oyun.U expects.
        /// </summary>
        SahneBilgi S => oyun.S;
        Vector3 U(float x, float y, float z) => oyun.U(x, y, z);
        Vector3 U(Vector3 b) => oyun.U(b);

        Oyun oyun;
        Transform forklift, vinc, vakum, kopukEl, bantTabanca, kalkan;
        Transform fkCatal;
        /// <summary>
        /// Rest position of the fork captured in Kur. The lift in Forklift offsets from it, and the
        /// end of that job restores it.
        /// </summary>
        Vector3 fkCatal0;
        /// <summary>
        /// Wheel transforms that Sur spins in proportion to the distance driven.
        /// </summary>
        List<Transform> fkTeker = new();
        /// <summary>
        /// A single looping vacuum sound. Vakum raises its volume while sucking and sets it back to
        /// zero afterwards.
        /// </summary>
        AudioSource vakumSes;
        LineRenderer kalkanCizgi;
        MeshRenderer kalkanYuz;
        /// <summary>
        /// Shield brightness factor: 1.5 when opened and 3 when popped, eased back to 1 by Update.
        /// </summary>
        float kalkanParla;
        /// <summary>
        /// True between KalkanAc and KalkanPatlat. Uygula checks it before any load gift.
        /// </summary>
        public bool KalkanVar { get; private set; }

        /// <summary>
        /// Must run once before Uygula. The fork lookup may come back null, and the lift and reset
        /// code tests fkCatal before moving it.
        /// </summary>
        public void Kur(Oyun o)
        {
            Ornek = this;
            oyun = o;
            forklift = Kopya("Esya_Forklift");
            vinc = Kopya("Esya_Vinc");
            vakum = Kopya("Esya_Vakum");
            kopukEl = Kopya("Esya_KopukEl");
            bantTabanca = Kopya("Esya_BantTabancasi");
            fkCatal = Bul(forklift, "Forklift_Catal");
            if (fkCatal) fkCatal0 = fkCatal.localPosition;
            // A wheel is any transform under the forklift whose name starts with Forklift_Teker
            // and does not contain Govde. The true flag includes inactive children, which matters
            // because the clone is already hidden.
            foreach (var t in forklift.GetComponentsInChildren<Transform>(true))
                if (t.name.StartsWith("Forklift_Teker") && !t.name.Contains("Govde")) fkTeker.Add(t);
            vakumSes = Sesler.Dongu(gameObject, Sesler.Vakum());
            KalkanKur();
        }

        /// <summary>
        /// Clones a template by name, drops the Esya_ prefix from the clone's name and deactivates
        /// it before returning, so the tool stays invisible until a job switches it on.
        /// </summary>
        Transform Kopya(string ad)
        {
            var g = Instantiate(oyun.Sablon(ad).gameObject);
            g.name = ad.Replace("Esya_", "");
            g.SetActive(false);
            foreach (var r in g.GetComponentsInChildren<Renderer>()) r.shadowCastingMode = ShadowCastingMode.On;
            return g.transform;
        }
        /// <summary>
        /// Depth-first search by exact name that tests each node before its children. It returns
        /// the first match in that order, or null when nothing matches.
        /// </summary>
        static Transform Bul(Transform kok, string ad)
        {
            if (kok.name == ad) return kok;
            foreach (Transform c in kok)
            {
                var b = Bul(c, ad);
                if (b) return b;
            }
            return null;
        }

        /// <summary>
        /// Seconds left on the power glove, clamped to zero once gucBitis has passed.
        /// </summary>
        public float GucKalan => Mathf.Max(0, gucBitis - Time.time);

        // ---------------------------------------------------------------- Calistir

        public bool Uygula(string aksiyon, int adet, string ad, string avatar)
        {
            // Returns false only for an unknown key. True means the gift was consumed, including
            // when the shield swallowed it. Only GucEldiven runs directly from here; every other
            // action is queued.
            if (EylemAdi(aksiyon) == null) return false;
            // The count is clamped to 1..10, so a count of 0 or below still gives one action.
            adet = Mathf.Clamp(adet, 1, 10);
            // guc scales how many repeats a gift gives. sureK is stored in a field because
            // GucEldiven reads it later in this same call.
            float guc = ObneRex.KKAyar.Guc(aksiyon);
            sureK = ObneRex.KKAyar.Sure(aksiyon);
            // kat = ceil(adet·guc − 0.001), at least 1. The small subtraction stops products that
            // land a hair above an integer from rounding up. For example, adet 3 with guc 1 gives
            // 2.999 → 3, adet 4 with guc 0.5 gives 1.999 → 2, and adet 3 with guc 0.5 gives 1.499
            // → 2.
            int kat = Mathf.Max(1, Mathf.CeilToInt(adet * guc - 0.001f));
            // kendi is guc rounded up and sets the per-gift caps below. With guc 1.5, kendi is 2,
            // so Koli stops at 12 throws and most other actions at 4.
            int kendi = Mathf.CeilToInt(guc);

            // The shield absorbs the whole gift whatever its count. It still returns true, so the
            // caller treats the gift as handled.
            if (YUK.Contains(aksiyon) && KalkanVar) { KalkanPatlat(); return true; }
            if (YARDIM.Contains(aksiyon) && oyun.BosAninda) KalkanAc();

            // j copies i because a C# for-loop variable is shared by all iterations; capturing i
            // directly would give every queued throw the final index. Sizes cycle Orta, Kucuk,
            // Buyuk. Kafes runs once per gift, and GucEldiven takes adet rather than kat.
            if (aksiyon == "Koli") for (int i = 0; i < Mathf.Min(kat, 6 * kendi); i++)
                { int j = i; Sira("koli", () => KoliAt(SiradakiTur(j), ad, avatar, true, 0.25f)); }
            else if (aksiyon == "KoliYagmuru") for (int i = 0; i < Mathf.Min(kat, 2 * kendi); i++)
                    Sira("koli", () => Yagmur(ad, avatar));
            else if (aksiyon == "Sandik") for (int i = 0; i < Mathf.Min(kat, 3 * kendi); i++)
                    Sira("koli", () => KoliAt(KoliTur.Sandik, ad, avatar, true, 0.6f));
            else if (aksiyon == "Yayli") for (int i = 0; i < Mathf.Min(kat, 2 * kendi); i++)
                    Sira("koli", () => YayliAt(ad, avatar));
            else if (aksiyon == "Kafes") Sira("kafes", () => Kafes(ad, avatar));
            else if (aksiyon == "Bant") for (int i = 0; i < Mathf.Min(kat, 2 * kendi); i++)
                    Sira("bant", () => Bant(ad, avatar));
            else if (aksiyon == "Tokat") for (int i = 0; i < Mathf.Min(kat, 2 * kendi); i++)
                    Sira("tokat", () => Tokat(ad, avatar));
            else if (aksiyon == "Forklift") for (int i = 0; i < Mathf.Min(kat, 2 * kendi); i++)
                    Sira("forklift", () => Forklift(ad, avatar));
            else if (aksiyon == "Vakum") for (int i = 0; i < Mathf.Min(kat, 2 * kendi); i++)
                    Sira("vakum", () => Vakum(ad, avatar));
            else if (aksiyon == "GucEldiven") GucEldiven(adet);
            else if (aksiyon == "Sarsinti") for (int i = 0; i < Mathf.Min(kat, 2 * kendi); i++)
                    Sira("sarsinti", () => Sarsinti());
            return true;
        }

        /// <summary>
        /// Maps 0, 1 and 2 to Orta, Kucuk and Buyuk and then repeats; only non-negative indexes
        /// reach it.
        /// </summary>
        KoliTur SiradakiTur(int i)
        {
            switch (i % 3) { case 0: return KoliTur.Orta; case 1: return KoliTur.Kucuk; default: return KoliTur.Buyuk; }
        }

        // ---------------------------------------------------------------- Koliciklari

        /// <summary>Koli icin bos bir inis noktasi arar.</summary>
        Vector3 InisNoktasi(KoliTur t)
        {
            // Tries up to 14 random spots. A spot is accepted only if the box stays under the 3.84
            // ceiling and oyun.Bos reports the space free with a 0.02 margin.
            Vector3 b = oyun.Boyut(t);
            for (int deneme = 0; deneme < 14; deneme++)
            {
                // x keeps the whole box inside ±1.22 with a 0.05 margin, so a box 0.4 wide gets x
                // in −1.0..1.0.
                float x = Random.Range(-1.22f + b.x / 2 + 0.05f, 1.22f - b.x / 2 - 0.05f);
                float y = Random.Range(0.6f, 2.6f);
                // Height used when the downward ray hits nothing.
                float z = 1.28f;
                // The ray starts at 3.87 and runs 3 units along −S.Yukari against mask 256. It
                // takes the first surface found under (x, y).
                if (Physics.Raycast(U(x, y, 3.87f), -S.Yukari, out RaycastHit h, 3f, 256))
                    z = oyun.Bk(h.point).z;
                // Places the centre half the box height above that surface plus 0.06 clearance.
                // For example, a surface at 1.28 and a height of 0.3 give 1.49.
                var bm = new Vector3(x, y, z + b.z / 2 + 0.06f);
                if (bm.z + b.z / 2 < 3.84f && oyun.Bos(t, bm, 0.02f)) return bm;
            }
            // After 14 failed tries this spot is used unchecked.
            return new Vector3(Random.Range(-0.6f, 0.6f), 0.9f, 3.2f);
        }

        /// <summary>
        /// Launches one box on a ballistic arc, then waits bekle, which is the spacing the queue
        /// sees between throws. The flight itself is tracked separately by Indi.
        /// </summary>
        IEnumerator KoliAt(KoliTur t, string ad, string avatar, bool etiket, float bekle)
        {
            // The box counts as in flight until Indi lowers ucan, which keeps YukGeliyor true
            // during the arc.
            ucan++;
            var k = oyun.Al(t);
            k.sahip = ad; k.sahipFoto = avatar;
            // Flips on every throw, so consecutive boxes come from alternate sides at x ±0.95.
            solSag = !solSag;
            int taraf = solSag ? 1 : -1;
            Vector3 bm = InisNoktasi(t);
            Vector3 sp = new(taraf * 0.95f, -2.5f, 2f);
            oyun.Koy(k, sp, Random.Range(-20f, 20f));
            k.Durum(KoliDurum.Icerde);
            float sure = t == KoliTur.Sandik ? 0.95f : 0.8f;
            // Displacement to a point 0.12 above the landing centre, measured from the box's
            // collider centre in world space.
            var fark = U(bm + new Vector3(0, 0, 0.12f)) - k.transform.position - k.transform.rotation * k.bc.center;
            // Solving p + v·T + ½g·T² = p + d gives v = d/T − ½g·T, so under gravity alone the box
            // reaches the target after exactly sure seconds. For example, with d = 0 and T = 0.8
            // it is thrown straight up at 0.4·|g|.
            k.rb.linearVelocity = fark / sure - 0.5f * Physics.gravity * sure;
            k.rb.angularVelocity = S.Yukari * Random.Range(-2f, 2f);
            // A label is added only when requested, with a non-empty name and an Arayuz instance
            // present. Yagmur uses the flag to label only its first box.
            if (etiket && !string.IsNullOrEmpty(ad) && Arayuz.Ornek)
                k.etiket = Arayuz.Ornek.EtiketEkle(k.transform, ad, avatar, k.yukseklik + 0.12f, 600);
            Sesler.Cal(Sesler.Savur(), 0.55f, 0.9f, 0.5f);
            // Runs as its own coroutine so the flight time does not hold up the queue.
            StartCoroutine(Indi(sure + 0.3f));
            yield return new WaitForSeconds(bekle);
        }
        /// <summary>
        /// After the flight time plus 0.3 s this lowers ucan, never below zero.
        /// </summary>
        IEnumerator Indi(float sn)
        {
            yield return new WaitForSeconds(sn);
            ucan = Mathf.Max(0, ucan - 1);
        }

        /// <summary>
        /// Six throws 0.22 s apart, starting at index 1 (Kucuk, Buyuk, Orta, ...), then 0.4 s
        /// before the queue moves on. Each yield return KoliAt waits out that throw's bekle.
        /// </summary>
        IEnumerator Yagmur(string ad, string avatar)
        {
            for (int i = 0; i < 6; i++)
            {
                yield return KoliAt(SiradakiTur(i + 1), ad, avatar, i == 0, 0.22f);
            }
            yield return new WaitForSeconds(0.4f);
        }

        // ---------------------------------------------------------------- Yayli


        IEnumerator YayliAt(string ad, string avatar)
        {
            // Throws one spring box and then drives its blinking warning for as long as the box
            // stays armed.
            ucan++;
            yield return KoliAt(KoliTur.Yayli, ad, avatar, true, 0f);
            ucan--;
            Koli k = null;
            // Afterwards the box is found by scanning oyun.Aktif for a spring box with this owner
            // that is not yet armed (yayliBitis 0). The last match wins, and if there is none the
            // job ends.
            foreach (var c in oyun.Aktif) if (c.tur == KoliTur.Yayli && c.sahip == ad && c.yayliBitis == 0) k = c;
            if (!k) yield break;
            // Arms a 7 s timer on the box.
            k.yayliBitis = Time.time + 7f;
            float sonTik = 0;
            // The loop ends when the box is gone, inactive, or its Yanip reports false.
            while (k && k.gameObject.activeSelf && k.Yanip)
            {
                // (Time·3) mod 1 < 0.5 gives three on/off cycles per second, with the lamp
                // switching between intensity 6 and 0.3.
                bool a = (Time.time * 3f) % 1f < 0.5f;
                oyun.LambaRenk(k, new Color(1f, 0.08f, 0.05f), a ? 6f : 0.3f);
                // Plays a tick about every 0.66 s, independent of the frame rate.
                if (Time.time - sonTik > 0.66f) { sonTik = Time.time; Sesler.Cal(Sesler.Tik(), 0.35f, 1f, 0.15f); }
                yield return null;
            }
            // A box still active after the blinking ends gets a steady green lamp.
            if (k && k.gameObject.activeSelf) oyun.LambaRenk(k, new Color(0.2f, 1f, 0.35f), 2.5f);
        }

        /// <summary>Yayli koli patlar, yerine yeni koliler sacilir.</summary>
        public void YayliPatlat(Koli k)
        {
            // Public entry point. The burst runs in Patla over several frames.
            StartCoroutine(Patla(k));
        }
        IEnumerator Patla(Koli k)
        {
            // The centre and owner are read before oyun.Birak releases the box, because the
            // replacement boxes are placed and labelled from them.
            var merkez = oyun.Bk(k.rb.worldCenterOfMass);
            var ad = k.sahip; var foto = k.sahipFoto;
            oyun.Kol.Sars(1.5f);
            Sesler.Cal(Sesler.Yay(), 1f, 1f, 2f);
            oyun.Toz(k.rb.worldCenterOfMass, 22);
            oyun.Birak(k);
            // Replacement boxes keep spawning until their summed Agirlik reaches a fifth of
            // oyun.TamYuk or 14 boxes exist. For example, with TamYuk 50 spawning stops once 10 is
            // reached. The check runs before each spawn, so the total can overshoot by one box.
            float hedef = oyun.TamYuk * 0.2f, eklenen = 0;
            // ucan stays raised for the whole burst plus 0.6 s.
            ucan++;
            for (int i = 0; i < 14 && eklenen < hedef; i++)
            {
                var t = i % 2 == 0 ? KoliTur.Kucuk : KoliTur.Orta;
                var d = oyun.Al(t);
                // Each box is scattered around the old centre, 0.04 further in z than the last. It
                // is then kept inside x ±0.92, z ≤ 3.62 and y ≥ 0.5.
                var p = merkez + new Vector3(Random.Range(-0.3f, 0.3f), Random.Range(0.1f, 0.5f), 0.35f + i * 0.04f);
                p.x = Mathf.Clamp(p.x, -0.92f, 0.92f);
                p.z = Mathf.Min(p.z, 3.62f);
                p.y = Mathf.Max(p.y, 0.5f);
                oyun.Koy(d, p, Random.Range(0f, 360f));
                d.rb.linearVelocity = U(Random.Range(-1.5f, 1.5f), Random.Range(0.5f, 2.5f), Random.Range(1f, 3f));
                d.rb.angularVelocity = Random.onUnitSphere * 6f;
                // Only the first replacement gets the owner's label.
                if (i == 0 && Arayuz.Ornek) d.etiket = Arayuz.Ornek.EtiketEkle(d.transform, ad, foto, d.yukseklik + 0.12f, 600);
                eklenen += d.Agirlik;
                yield return new WaitForSeconds(0.05f);
            }
            yield return new WaitForSeconds(0.6f);
            ucan--;
        }

        // ---------------------------------------------------------------- Vinc kafesi

        IEnumerator Kafes(string ad, string avatar)
        {
            // Lowers a cage from 7.5 above its rest spot with the crane following it, then holds
            // the kafes queue until the cage is opened. The cage is kinematic during the descent,
            // so physics does not push it.
            var k = oyun.Al(KoliTur.Kafes);
            k.sahip = ad; k.sahipFoto = avatar;
            k.rb.isKinematic = true;
            // Rest spot: floor z 1.2 plus half the cage height plus 0.01.
            var yer = new Vector3(0.05f, -0.95f, 1.2f + oyun.Boyut(KoliTur.Kafes).z / 2 + 0.01f);
            var ustZ = 7.5f;
            vinc.gameObject.SetActive(true);
            float t = 0, sure = 2.6f;
            Sesler.Cal(Sesler.Motor(), 0.7f, 0.85f, 1.2f);
            float boy = oyun.Boyut(KoliTur.Kafes).z;
            if (Arayuz.Ornek) k.etiket = Arayuz.Ornek.EtiketEkle(k.transform, ad, avatar, boy + 0.2f, 600);
            while (t < sure)
            {
                t += Time.deltaTime;
                // Ease-out cubic u = 1 − (1 − t/T)³. Halfway through the time (1.3 s of 2.6 s), u
                // is already 0.875, so most of the drop happens early.
                float u = 1 - Mathf.Pow(1 - Mathf.Clamp01(t / sure), 3);
                var p = yer + new Vector3(0, 0, Mathf.Lerp(ustZ, 0, u));
                // Sway and tilt both scale with 1 − u and reach zero on arrival.
                p.z += Mathf.Sin(t * 3) * 0.02f * (1 - u);
                oyun.Koy(k, p, Mathf.Sin(t * 1.7f) * 4 * (1 - u));
                VincKonum(k);
                yield return null;
            }
            // Snaps to the exact rest pose with no tilt, then hands the cage back to physics.
            oyun.Koy(k, yer, 0f);
            k.rb.isKinematic = false;
            VincKonum(k);
            Sesler.Cal(Sesler.Gum(), 1f, 0.6f, 1.5f);
            oyun.Toz(oyun.U(yer.x, yer.y, 1.25f), 20);
            // vinc biraz yukari kacar
            t = 0;
            // The crane is not repositioned after this. It rises 0.5 units per second for 0.8 s,
            // about 0.4 units.
            while (t < 0.8f) { t += Time.deltaTime; vinc.position += S.Yukari * Time.deltaTime * 0.5f; yield return null; }
            // Waiting here keeps kafes in calisan, so YukGeliyor stays true and a later cage gift
            // waits. The wait lasts until the cage stops being an active Kafes or its tik reaches
            // GerekenTik.
            while (k && k.gameObject.activeSelf && k.tur == KoliTur.Kafes && k.tik < k.GerekenTik)
                yield return null;
        }

        /// <summary>
        /// Puts the crane just above the cage top (cage height plus 0.05), 0.16 to the side, with
        /// the template's rotation.
        /// </summary>
        void VincKonum(Koli kafes)
        {
            var bm = oyun.Bk(kafes.rb.position) + new Vector3(-0.16f, 0, oyun.Boyut(KoliTur.Kafes).z + 0.05f);
            vinc.position = oyun.U(bm);
            vinc.rotation = oyun.Sablon("Esya_Vinc").rotation;
        }

        /// <summary>Kafes acilir: icindeki koliler birakilir, vinc kafesi kaldirip goturur.</summary>
        public void KafesAc(Koli kafes)
        {
            // Public entry point. KafesAcAkis does the work over several frames.
            StartCoroutine(KafesAcAkis(kafes));
        }
        IEnumerator KafesAcAkis(Koli kafes)
        {
            var merkez = oyun.Bk(kafes.rb.position);
            // icindeki gercek koliler
            var liste = new List<(KoliTur, Vector3, float)>();
            // Each child named KafesIcKoli is a display box. Its size class comes from the z
            // extent of its renderer bounds: over 0.5 is Buyuk, over 0.33 is Orta, anything else
            // is Kucuk, so 0.4 gives Orta. Its centre and yaw are recorded and it is hidden.
            foreach (Transform c in kafes.transform)
            {
                if (!c.name.StartsWith("KafesIcKoli")) continue;
                var b = c.GetComponent<Renderer>().bounds;
                var kz = oyun.Bk(b.size).z;
                var t = Mathf.Abs(kz) > 0.5f ? KoliTur.Buyuk : Mathf.Abs(kz) > 0.33f ? KoliTur.Orta : KoliTur.Kucuk;
                liste.Add((t, oyun.Bk(b.center), c.eulerAngles.y));
                c.gameObject.SetActive(false);
            }
            Sesler.Cal(Sesler.Kilit(), 1f, 0.8f, 2f);
            ucan++;
            // Real boxes of those classes take the recorded spots 0.03 higher, at rest, with
            // kafesten set.
            foreach (var (t, p, ac) in liste)
            {
                var d = oyun.Al(t);
                d.kafesten = true;
                oyun.Koy(d, p + new Vector3(0, 0, 0.03f), ac);
                d.rb.linearVelocity = Vector3.zero;
            }
            // kafesi uzak bir yere kaldir
            kafes.rb.isKinematic = true;
            kafes.bc.enabled = false;
            if (kafes.etiket != null)
            {
                kafes.etiket.Birak(0.3f);
                kafes.etiket = null;
            }
            Sesler.Cal(Sesler.Motor(), 0.6f, 1f, 1f);
            float t2 = 0, sure = 2.2f;
            // Ease-in lift with u = (t/T)², rising 7 units over 2.2 s while the crane tracks it.
            while (t2 < sure)
            {
                t2 += Time.deltaTime;
                float u = t2 / sure;
                u *= u;
                var p = merkez + new Vector3(0, 0, oyun.Boyut(KoliTur.Kafes).z / 2 + u * 7f);
                oyun.Koy(kafes, p, 0f);
                VincKonum(kafes);
                yield return null;
            }
            // The display boxes are re-enabled before the cage is released, so a reused cage shows
            // them again.
            foreach (Transform c in kafes.transform) if (c.name.StartsWith("KafesIcKoli")) c.gameObject.SetActive(true);
            oyun.Birak(kafes);
            vinc.gameObject.SetActive(false);
            ucan--;
        }

        // ---------------------------------------------------------------- Bant

        IEnumerator Bant(string ad, string avatar)
        {
            // Tapes up to six boxes nearest the camera while the tape gun sweeps across.
            // Candidates are inside, untaped Kucuk, Orta or Buyuk boxes for which oyun.Icinde
            // holds.
            var aday = new List<Koli>();
            foreach (var k in oyun.Aktif)
                if (k.durum == KoliDurum.Icerde && !k.bantli && (k.tur == KoliTur.Kucuk || k.tur == KoliTur.Orta || k.tur == KoliTur.Buyuk))
                    if (oyun.Icinde(k)) aday.Add(k);
            var kp = oyun.Kamera.transform.position;
            // Sorted nearest-first by squared distance to the camera.
            aday.Sort((a, b) => (a.rb.position - kp).sqrMagnitude.CompareTo((b.rb.position - kp).sqrMagnitude));
            int n = Mathf.Min(6, aday.Count);
            bantTabanca.gameObject.SetActive(true);
            bantTabanca.localScale = Vector3.one * 3.2f;
            var r0 = oyun.Sablon("Esya_BantTabancasi").rotation;
            float t = 0, sure = 1.4f;
            int bantlanan = 0;
            Sesler.Cal(Sesler.Bant(), 0.9f, 0.9f, 1.2f);
            while (t < sure)
            {
                t += Time.deltaTime;
                float e = t / sure;
                // The gun moves from x −1.6 to 1.6 while bobbing 0.35 in z through one and a half
                // sine cycles.
                bantTabanca.position = U(Mathf.Lerp(-1.6f, 1.6f, e), -0.5f, 2.2f + Mathf.Sin(e * Mathf.PI * 3) * 0.35f);
                bantTabanca.rotation = Quaternion.AngleAxis(90f, S.Yukari) * Quaternion.AngleAxis(Mathf.Sin(e * 20f) * 10f, S.Ileri) * r0;
                // Box i is taped once the progress e·n reaches i + 0.5, which spaces the boxes
                // evenly: with n = 4 they are taped at e = 0.125, 0.375, 0.625 and 0.875. The
                // inner loop handles several thresholds crossed in one long frame, and every
                // second box plays a sound.
                while (bantlanan < n && e * n >= bantlanan + 0.5f)
            {
                Bantla(aday[bantlanan]);
                if (bantlanan % 2 == 0) Sesler.Cal(Sesler.Bant(), 0.6f, 1.1f, 0.5f);
                bantlanan++;
            }
                yield return null;
            }
            while (bantlanan < n) Bantla(aday[bantlanan++]);
            bantTabanca.gameObject.SetActive(false);
            yield return new WaitForSeconds(0.3f);
        }

        /// <summary>
        /// Marks the box taped and lays a strip across the face that points most along
        /// −oyun.KamIleri0. The strip is tilted 24° on that face and stretched to span it.
        /// </summary>
        void Bantla(Koli k)
        {
            // YukariBak builds a rotation whose up is a and whose right lies along p with its
            // a-component removed.
            static Quaternion YukariBak(Vector3 p, Vector3 a) => Quaternion.LookRotation(Vector3.Cross(p, a), a);
            k.bantli = true;
            var sablon = oyun.Sablon("Esya_BantSerit");
            // The strip child is created once per box and reused on later calls. Its colliders are
            // destroyed and its layer is set to 0.
            if (!k.bant)
            {
                var g = Instantiate(sablon.gameObject, k.transform);
                g.name = "Bant";
                g.layer = 0;
                foreach (var c in g.GetComponentsInChildren<Collider>()) Destroy(c);
                k.bant = g;
            }
            k.bant.SetActive(true);

            var yer = -oyun.KamIleri0;
            var v = yer;
            float enIyi = -2f;
            var kt = k.transform;
            // Of the six face normals, the one with the largest dot product with yer wins.
            // Starting at −2, below any dot product of unit vectors, guarantees the first face is
            // taken at least.
            foreach (var yuz in new[] { kt.right, -kt.right, kt.forward, -kt.forward, kt.up, -kt.up })
            {
                float benzerlik = Vector3.Dot(yuz, yer);
                if (benzerlik > enIyi) { enIyi = benzerlik; v = yuz; }
            }
            var b = k.bc.bounds.extents;
            // Half-extent of the bounds along v: |v.x|·ex + |v.y|·ey + |v.z|·ez, so v = (0, 0, −1)
            // gives ez. yariDik does the same across the face along dik.
            float yariV = Mathf.Abs(v.x) * b.x + Mathf.Abs(v.y) * b.y + Mathf.Abs(v.z) * b.z;
            var dik = Vector3.Cross(S.Yukari, v).normalized;
            float yariDik = Mathf.Abs(dik.x) * b.x + Mathf.Abs(dik.y) * b.y + Mathf.Abs(dik.z) * b.z;
            // rot maps S.Sag onto dik turned 24° about v, and S.Yukari onto v. A strip lying along
            // S.Sag in the template therefore crosses the face diagonally and faces outward.
            var rot = YukariBak(Quaternion.AngleAxis(24f, v) * dik, v) * Quaternion.Inverse(YukariBak(S.Sag, S.Yukari));
            k.bant.transform.rotation = rot * sablon.rotation;
            // The net offset along v is yariV − 0.006.
            k.bant.transform.position = k.bc.bounds.center + v * (yariV + 0.004f) - v * 0.01f;
            // A strip tilted 24° needs 1/cos 24° ≈ 1.095 more length. With yariDik = 0.2 the
            // length is 0.4 · 0.96 / 0.9135 ≈ 0.42.
            float uzunluk = yariDik * 2 * 0.96f / Mathf.Cos(24f * Mathf.Deg2Rad);
            // Finds which local axis of the template points along S.Sag and gives only that axis
            // the length uzunluk, leaving the other two at 1.
            var yerel = Quaternion.Inverse(sablon.rotation) * S.Sag;
            k.bant.transform.localScale = new Vector3(Mathf.Abs(yerel.x) > 0.5f ? uzunluk : 1f, Mathf.Abs(yerel.y) > 0.5f ? uzunluk : 1f, Mathf.Abs(yerel.z) > 0.5f ? uzunluk : 1f);
        }

        // ---------------------------------------------------------------- Tokat - kopuk el

        /// <summary>Kopuk el girer ve vurur; kilit surdukce yildizlar doner.</summary>
        IEnumerator Tokat(string ad, string avatar)
        {
            // The hand is parented to the camera, so every position and pose below is in camera
            // space and follows the view.
            Transform kt = oyun.Kamera.transform;
            var r0 = oyun.Sablon("Esya_KopukEl").rotation;
            kopukEl.gameObject.SetActive(true);
            kopukEl.SetParent(kt, false);
            kopukEl.localScale = Vector3.one * 0.8f;
            // YonBak(p, a) looks along a with p as up. Each pose below is written as (up, forward)
            // and multiplied by ers.
            Quaternion YonBak(Vector3 p, Vector3 a) => Quaternion.LookRotation(a, p);
            var kamVer = -S.Ileri;
            // ers cancels the template pose, so YonBak(S.Yukari, −S.Ileri)·ers equals the template
            // rotation r0. The other poses are measured from that one.
            var ers = Quaternion.Inverse(YonBak(S.Yukari, kamVer)) * r0;
            var kurulR = YonBak(new Vector3(-0.3f, 1, 0.15f).normalized, new Vector3(-0.25f, -0.1f, -1f).normalized) * ers;
            var geriR = YonBak(new Vector3(0.15f, 1, -0.25f).normalized, new Vector3(-0.15f, 0.15f, -1f).normalized) * ers;
            var vurR = YonBak(new Vector3(-0.35f, 0.15f, 1).normalized, new Vector3(0.0f, -1f, 0.2f).normalized) * ers;

            Vector3 gir = new Vector3(0.6f, 0.55f, 1.0f), // sagda geride
                kurul = new Vector3(0.17f, 0.10f, 0.92f),
                geri = new Vector3(0.24f, 0.24f, 0.98f),
                vur = new Vector3(0.03f, -0.30f, 0.64f),
                cikis = new Vector3(0.70f, 0.15f, 1.0f); // saga kacar
            Vector3 olcek0 = Vector3.one * 0.8f;
            // The light is looked up first and created only if missing. Because it is parented to
            // the hand, later runs find it and reuse it.
            var isik = kopukEl.GetComponentInChildren<Light>();
            if (!isik)
            {
                var go = new GameObject("KopukEl_Isik");
                isik = go.AddComponent<Light>();
                isik.transform.SetParent(kopukEl, false);
                isik.type = LightType.Point;
                isik.range = 1.4f;
                isik.intensity = 1.6f;
                isik.color = new Color(1f, 0.85f, 0.92f);
                isik.shadows = LightShadows.None;
            }
            isik.transform.localPosition = Vector3.zero;
            isik.transform.position = kopukEl.position - kt.forward * 0.35f + kt.up * 0.1f;
            Sesler.Cal(Sesler.Savur(), 0.5f, 0.7f, 0.6f);

            // The hand enters smoothly with wobble, pauses 0.12 s and winds back in 0.2 s. It then
            // strikes in 0.11 s with e² easing, so it speeds up into the hit.
            yield return ElGit(gir, kurul, kurulR, kurulR, 0.42f, true, true);
            yield return new WaitForSeconds(0.12f);
            yield return ElGit(kurul, geri, kurulR, geriR, 0.2f, true, false);
            yield return ElGit(geri, vur, geriR, vurR, 0.11f, false, false);
            Sesler.Cal(Sesler.Saplak(), 1f, 1f, 2f);
            // Starts the lock that the star loop below waits on.
            oyun.Kilitle(3f);
            Kivilcim(kopukEl.position - kt.forward * 0.08f, 28);
            if (Arayuz.Ornek) Arayuz.Ornek.Saplak();
            float t = 0; 
            // 0.3 s squash: at f = 0.5 the scale is 0.8·(1.12, 0.88, 1.12) = (0.896, 0.704, 0.896)
            // and the hand sits 0.05 lower.
            while (t < 0.3f)
            {
                t += Time.deltaTime;
                float f = t / 0.3f;
                kopukEl.localPosition = vur + new Vector3(0f, -0.05f * Mathf.Sin(f * Mathf.PI), 0f);
                float sk = Mathf.Sin(f * Mathf.PI) * 0.12f;
                kopukEl.localScale = Vector3.Scale(olcek0, new Vector3(1f + sk, 1f - sk, 1f + sk));
                yield return null;
            }
            kopukEl.localScale = olcek0;
            yield return ElGit(vur, cikis, vurR, kurulR, 0.55f, true, true);
            kopukEl.gameObject.SetActive(false);
            kopukEl.SetParent(null, false);
            t = 0;
            // While oyun.Kilitli holds, a star appears every 0.12 s on an ellipse in front of the
            // camera, 0.22 wide and 0.08 deep. t advances 0.12 per star, so each star is 0.84 rad
            // further round. The loop keeps the tokat queue busy, so a following slap waits until
            // the lock ends.
            while (oyun.Kilitli)
            {
                t += 0.12f;
                Yildiz(kt.TransformPoint(new Vector3(Mathf.Cos(t * 7) * 0.22f, -0.12f, 0.62f + Mathf.Sin(t * 7) * 0.08f)));
                yield return new WaitForSeconds(0.12f);
            }
        }

        /// <summary>
        /// Moves and turns the hand from (a, ra) to (b, rb) over sure seconds. yumusak selects
        /// SmoothStep and otherwise e² ease-in is used; salla adds a ±0.01 bob at 16 rad/s and a
        /// ±6° roll at 12 rad/s. The last frame has e = 1, so the hand ends at b plus any wobble.
        /// </summary>
        IEnumerator ElGit(Vector3 a, Vector3 b, Quaternion ra, Quaternion rb, float sure, bool yumusak, bool salla)
        {
            float t = 0;
            while (t < sure)
            {
                t += Time.deltaTime;
                float e = Mathf.Clamp01(t / sure);
                e = yumusak ? Mathf.SmoothStep(0, 1, e) : e * e;
                kopukEl.localPosition = Vector3.Lerp(a, b, e) + (salla ? new Vector3(0f, Mathf.Sin(t * 16f) * 0.01f, 0f) : Vector3.zero);
                kopukEl.localRotation = Quaternion.Slerp(ra, rb, e) * (salla ? Quaternion.Euler(0f, 0f, Mathf.Sin(t * 12f) * 6f) : Quaternion.identity);
                yield return null;
            }
        }

        // ---------------------------------------------------------------- Kivilcim / yildiz parcaciklari

        ParticleSystem kivilcim;
        /// <summary>Ilk kullanimda parcacik sistemini tek sefer olusturur, sonra ayni sistemi dondurur.</summary>
        ParticleSystem KivilcimPS()
        {
            // Built once and cached in kivilcim. Kivilcim and Yildiz share this one system.
            if (kivilcim) return kivilcim;
            var go = new GameObject("Saplak_Kivilcim");
            var ps = go.AddComponent<ParticleSystem>();
            // Together with the zero emission rate and playOnAwake off, particles appear only
            // through Emit.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.playOnAwake = false;
            main.loop = false;
            // World simulation leaves emitted particles where they were born, even though Kivilcim
            // moves the system for each burst.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 300;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.35f, 0.7f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.6f, 2.2f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.012f, 0.028f);
            main.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.92f, 0.35f), new Color(1f, 0.45f, 0.8f));
            main.gravityModifier = 0.25f;
            var em = ps.emission;
            em.rateOverTime = 0;
            var sh = ps.shape;
            sh.shapeType = ParticleSystemShapeType.Sphere;
            sh.radius = 0.04f;
            var col = ps.colorOverLifetime;
            col.enabled = true;
            var g = new Gradient();
            // Alpha holds at 1 until 60 % of the lifetime, then fades to 0.
            g.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                      new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 0.6f), new GradientAlphaKey(0f, 1f) });
            col.color = g;
            var r = go.GetComponent<ParticleSystemRenderer>();
            // The Konfeti material is copied before the Nokta texture, when present, is assigned
            // as both _BaseMap and mainTexture, so the loaded asset is left unchanged.
            var m = new Material(Resources.Load<Material>("Konfeti"));
            var nokta = Resources.Load<Texture2D>("Nokta");
            if (nokta) { m.SetTexture("_BaseMap", nokta); m.mainTexture = nokta; }
            r.material = m;
            r.renderMode = ParticleSystemRenderMode.Billboard;
            kivilcim = ps;
            return ps;
        }

        /// <summary>Vuruldugu noktada kivilcim sacar.</summary>
        void Kivilcim(Vector3 p, int n)
        {
            // Moves the shared system to p and emits n particles from its 0.04 sphere.
            var ps = KivilcimPS();
            ps.transform.position = p;
            ps.Emit(n);
        }

        /// <summary>
        /// Emits one particle exactly at p (applyShapeToPosition false), drifting up at 0.15 per
        /// second for 0.5 s.
        /// </summary>
        void Yildiz(Vector3 p)
        {
            var ps = KivilcimPS();
            var ep = new ParticleSystem.EmitParams
            {
                position = p, velocity = Vector3.up * 0.15f, startSize = 0.022f, startLifetime = 0.5f,
                startColor = new Color(1f, 0.9f, 0.3f), applyShapeToPosition = false,
            };
            ps.Emit(ep, 1);
        }

        // ---------------------------------------------------------------- Forklift + palet

        IEnumerator Forklift(string ad, string avatar)
        {
            // Drives in along the lane at y −1.05 from x −3.6, turns on the spot from 90° to 0°
            // and noses in to y −0.3. It then loads boxes onto the fork, backs out, turns back and
            // leaves at x 3.8 carrying them, and finally returns them through oyun.Birak.
            forklift.gameObject.SetActive(true);
            Arayuz.Etiket et = null;
            if (Arayuz.Ornek) et = Arayuz.Ornek.EtiketEkle(forklift, ad, avatar, 2.05f, 30);
            var y0 = -1.05f;
            var yIc = -0.3f;
            Sesler.Cal(Sesler.Motor(), 0.8f, 1f, 1.2f);


            yield return Sur(new Vector2(-3.6f, y0), new Vector2(0f, y0), 90f, 90f, 1.5f);
            yield return Sur(new Vector2(0, y0), new Vector2(0f, y0), 90f, 0f, 0.55f);
            yield return Sur(new Vector2(0, y0), new Vector2(0f, yIc), 0f, 0f, 0.8f);

            // kasaya yakın koliler -> catala al
            var al = new List<Koli>();
            // Load limit of 18 % of TamYuk.
            var kota = oyun.TamYuk * 0.18f;
            float agir = 0;
            var aday = new List<Koli>();
            foreach (var k in oyun.Aktif)
                if (k.durum == KoliDurum.Icerde && k.tur != KoliTur.Kafes && oyun.Icinde(k)) aday.Add(k);
            // The sort key is Bk y plus 0.15 per unit of |x|, so boxes at small y near the centre
            // go first. For example, a box at y 0.5, x 0 (key 0.5) comes before one at y 0.45, x 1
            // (key 0.6).
            aday.Sort((a, b) => (oyun.Bk(a.rb.position).y + Mathf.Abs(oyun.Bk(a.rb.position).x) * 0.15f).CompareTo(oyun.Bk(b.rb.position).y + Mathf.Abs(oyun.Bk(b.rb.position).x) * 0.15f));
            foreach (var k in aday)
            {
                // The limit is checked before each box is added, so the last one can pass it. With
                // a limit of 9 and weights 4, 4 and 4, all three are taken, for a total of 12.
                if (agir >= kota) break;
                al.Add(k);
                agir += k.Agirlik;
            }
            foreach (var k in al)
            {
                // Each taken box leaves play, stops physics and loses its label. It is then
                // parented to the fork, keeping its world pose, so it rides along.
                k.Durum(KoliDurum.Gidiyor);
                k.rb.isKinematic = true;
                k.bc.enabled = false;
                if (k.etiket != null)
                {
                    k.etiket.Birak(0.3f);
                    k.etiket = null;
                }
                k.transform.SetParent(fkCatal, true);
            }
            // The remaining inside boxes are woken so they react to the gaps left behind.
            foreach (var k in oyun.Aktif) if (k.durum == KoliDurum.Icerde) k.rb.WakeUp();
            // catal kalkar
            float t = 0;
            Sesler.Cal(Sesler.Motor(), 0.5f, 1.3f, 0.8f);
            while (t < 0.45f)
            {
                t += Time.deltaTime;
                // Over 0.45 s the fork rises 0.12 along world up, converted into its parent's
                // local space.
                if (fkCatal) fkCatal.localPosition = fkCatal0 + fkCatal.parent.InverseTransformDirection(S.Yukari) * 0.12f * (t / 0.45f);
                yield return null;
            }
            Sesler.Cal(Sesler.Bip(), 0.6f, 1f, 0.9f);

            yield return Sur(new Vector2(0f, yIc), new Vector2(0f, y0), 0f, 0f, 0.9f);
            yield return Sur(new Vector2(0f, y0), new Vector2(0f, y0), 0f, 90f, 0.55f);
            yield return Sur(new Vector2(0f, y0), new Vector2(3.8f, y0), 90f, 90f, 1.4f);

            // Each box is unparented with its world pose kept before release, and the fork then
            // returns to its rest position.
            foreach (var k in al)
            {
                k.transform.SetParent(null, true);
                oyun.Birak(k);
            }
            if (fkCatal) fkCatal.localPosition = fkCatal0;
            if (et != null) et.Birak(0f);
            forklift.gameObject.SetActive(false);
        }

        /// <summary>Forklifti hiz profiliyle yumusak surer; tekerleri dondurur.</summary>
        IEnumerator Sur(Vector2 a, Vector2 b, float acA, float acB, float sure)
        {
            // Moves the forklift from a to b at a fixed U height of 1.2 and turns it from acA to
            // acB about S.Yukari, both with SmoothStep easing.
            var r0 = oyun.Sablon("Esya_Forklift").rotation;
            float t = 0;
            var once = forklift.position;
            while (t < sure)
            {
                t += Time.deltaTime;
                float e = Mathf.SmoothStep(0, 1, Mathf.Clamp01(t / sure));
                var p = Vector2.Lerp(a, b, e);
                forklift.position = U(p.x, p.y, 1.2f);
                forklift.rotation = Quaternion.AngleAxis(Mathf.Lerp(acA, acB, e), S.Yukari) * r0;
                float yol = (forklift.position - once).magnitude;
                once = forklift.position;
                // Wheel spin is distance over a 0.2 radius, so moving 0.1 turns each wheel 0.5
                // rad, about 28.6°. Turning on the spot covers no distance, so the wheels stay
                // still.
                foreach (var teker in fkTeker) teker.Rotate(Vector3.right, yol / 0.2f * Mathf.Rad2Deg, Space.Self);
                yield return null;
            }
        }

        // ---------------------------------------------------------------- Vakum

        IEnumerator Vakum(string ad, string avatar)
        {
            // Brings the vacuum in so its mouth sits at durak. For up to 4.5 s it then sucks in
            // the nearest eligible box every 0.34 s until 15 % of TamYuk is taken, and then
            // withdraws.
            var r0 = oyun.Sablon("Esya_Vakum").rotation;
            vakum.gameObject.SetActive(true);
            vakum.rotation = r0;
            var agiz = Bul(vakum, "Vakum_Agiz");
            var durak = new Vector3(0.35f, 0.15f, 2.55f);
            // Putting the body at the origin with its final rotation lets ofs measure the mouth
            // centre from the pivot. yerU then places the mouth on durak.
            vakum.position = Vector3.zero;
            var ofs = agiz.GetComponent<Renderer>().bounds.center - vakum.position;
            var yerU = U(durak) - ofs;
            // Arrives from 2.6 above and 1.2 to the left, closing the gap with SmoothStep over 0.8
            // s, and leaves the same way.
            var gelis = S.Yukari * 2.6f - S.Sag * 1.2f;
            Arayuz.Etiket et = null;
            float t = 0;
            while (t < 0.8f)
            {
                t += Time.deltaTime;
                float e = Mathf.SmoothStep(0, 1, t / 0.8f);
                vakum.position = yerU + gelis * (1 - e);
                yield return null;
            }
            if (Arayuz.Ornek) et = Arayuz.Ornek.EtiketEkle(agiz, ad, avatar, 0.5f, 30);
            vakumSes.volume = 0.55f;
            var sinir = oyun.TamYuk * 0.15f;
            float top = 0, bitis = Time.time + 4.5f;
            var agizU = agiz.GetComponent<Renderer>().bounds.center;
            // The cap and the time are checked before each pick, so the last box can push top past
            // sinir. Cages and crates are never picked.
            while (Time.time < bitis && top < sinir)
            {
                Koli en = null;
                float kucuk = 1e9f;
                foreach (var k in oyun.Aktif)
                    if (k.durum == KoliDurum.Icerde && k.tur != KoliTur.Kafes && k.tur != KoliTur.Sandik && oyun.Icinde(k))
                    {
                        float m = (k.rb.worldCenterOfMass - agizU).sqrMagnitude;
                        if (m < kucuk) { kucuk = m; en = k; }
                    }
                if (!en) break;
                top += en.Agirlik;
                // Em marks the box Gidiyor before its first yield, so the next scan already skips
                // it even while several Em coroutines run in parallel.
                StartCoroutine(Em(en, agizU));
                // ufak titresim
                vakum.position = yerU + Random.insideUnitSphere * 0.02f;
                yield return new WaitForSeconds(0.34f);
            }
            yield return new WaitForSeconds(0.4f);
            vakumSes.volume = 0;
            if (et != null) et.Birak(0f);
            t = 0;
            while (t < 0.7f) { t += Time.deltaTime; float e = Mathf.SmoothStep(0, 1, t / 0.7f); vakum.position = yerU + gelis * e; yield return null; }
            vakum.gameObject.SetActive(false);
        }

        /// <summary>
        /// Takes the box out of play. Over 0.38 s it then pulls the box to the mouth with e²
        /// ease-in, spins it toward a random rotation and shrinks it to 15 %, and finally hands it
        /// to oyun.Birak.
        /// </summary>
        IEnumerator Em(Koli k, Vector3 agiz)
        {
            k.Durum(KoliDurum.Gidiyor);
            k.rb.isKinematic = true;
            k.bc.enabled = false;
            if (k.etiket != null) { k.etiket.Birak(0.2f); k.etiket = null; }
            // Other boxes are woken so they can move into the freed space.
            foreach (var d in oyun.Aktif) if (d.durum == KoliDurum.Icerde) d.rb.WakeUp();
            Sesler.Cal(Sesler.Emme(), 0.55f, 1f, 0.3f);
            var p0 = k.transform.position; var r0 = k.transform.rotation;
            var don = Random.rotation;
            float t = 0, sure = 0.38f;
            while (t < sure)
            {
                t += Time.deltaTime;
                float e = t / sure;
                e *= e;
                k.transform.position = Vector3.Lerp(p0, agiz, e);
                k.transform.rotation = Quaternion.Slerp(r0, don * r0, e);
                k.transform.localScale = Vector3.one * Mathf.Lerp(1f, 0.15f, e);
                yield return null;
            }
            oyun.Birak(k);
        }

        // ---------------------------------------------------------------- Guc eldiveni

        float gucBitis;
        /// <summary>
        /// Duration factor from the latest Uygula call; it is 1 until the first call.
        /// </summary>
        float sureK = 1f;
        /// <summary>
        /// Adds 12·sureK seconds per gift unit, at most three units, on top of any time left. When
        /// idle, adet 5 with sureK 1 gives 36 s; with 5 s left, adet 1 gives 17 s from now. Guc
        /// starts only when the glove was off, so only one runs at a time and it simply sees the
        /// later end.
        /// </summary>
        void GucEldiven(int adet)
        {
            bool acik = Time.time >= gucBitis;
            gucBitis = Mathf.Max(gucBitis, Time.time) + 12f * sureK * Mathf.Min(adet, 3);
            if (acik) StartCoroutine(Guc());
        }
        /// <summary>
        /// Turns the glove on, waits until gucBitis, which can be pushed later meanwhile, and then
        /// turns it off.
        /// </summary>
        IEnumerator Guc()
        {
            oyun.Kol.Guc(true);
            Sesler.Cal(Sesler.Guc(), 1f, 1f, 2f);
            while (Time.time < gucBitis) yield return null;
            oyun.Kol.Guc(false);
        }

        // ---------------------------------------------------------------- Sarsinti

        IEnumerator Sarsinti()
        {
            // Kicks each inside box, then rocks the truck for 2.2 s and puts it back in its
            // starting pose.
            var kamyon = oyun.Kamyon;
            var rb = kamyon.GetComponent<Rigidbody>();
            var p0 = kamyon.position; var r0 = kamyon.rotation;
            Sesler.Cal(Sesler.Motor(), 0.9f, 0.6f, 1.5f);
            Sesler.Cal(Sesler.Gum(), 1f, 0.5f, 1.5f);
            foreach (var k in oyun.Aktif)
                if (k.durum == KoliDurum.Icerde && oyun.Icinde(k))
                {
                    var b = oyun.Bk(k.rb.position);
                    k.rb.WakeUp();
                    // raf = clamp01(1.6 − y). Boxes at y 0.6 or below get the full kick U(±0.5,
                    // −2.9, 2.4); boxes at y 1.6 or above get only U(±0.5, −0.3, 1.2).
                    // VelocityChange adds these as velocity regardless of mass.
                    float raf = Mathf.Clamp01(1.6f - b.y);
                    k.rb.AddForce(U(Random.Range(-0.5f, 0.5f), -raf * 2.6f - 0.3f, 1.2f + raf * 1.2f), ForceMode.VelocityChange);
                    k.rb.AddTorque(Random.onUnitSphere * 2f, ForceMode.VelocityChange);
                }
            // Advances by fixedDeltaTime and resumes after each physics step. The pose goes
            // through MovePosition and MoveRotation when a Rigidbody exists, otherwise it is set
            // directly. Roll ±1.6° at 22 rad/s, pitch ±0.5° at 17 rad/s and a bounce of up to 0.04
            // all fade linearly to 0.
            float t = 0, sure = 2.2f;
            while (t < sure)
            {
                t += Time.fixedDeltaTime;
                float salinti = Mathf.Sin(t * 22f) * (1 - t / sure);
                var r = r0 * Quaternion.AngleAxis(salinti * 1.6f, oyun.S.Ileri) * Quaternion.AngleAxis(Mathf.Sin(t * 17f) * 0.5f * (1 - t / sure), oyun.S.Sag);
                var p = p0 + oyun.S.Yukari * Mathf.Abs(Mathf.Sin(t * 14f)) * 0.04f * (1 - t / sure);
                if (rb) { rb.MovePosition(p); rb.MoveRotation(r); }
                else kamyon.SetPositionAndRotation(p, r);
                yield return new WaitForFixedUpdate();
            }
            // Restores the exact starting pose, then waits 0.6 s before the next sarsinti job can
            // start.
            if (rb) { rb.MovePosition(p0); rb.MoveRotation(r0); }
            else kamyon.SetPositionAndRotation(p0, r0);
            yield return new WaitForSeconds(0.6f);
        }

        // ---------------------------------------------------------------- Kalkan

        void KalkanKur()
        {
            // Builds the shield once, hidden: a quad 2.5 by 2.66 at U(0, −0.12, 2.6) facing
            // S.Ileri, with a looping frame line around it.
            var go = new GameObject("Kalkan");
            kalkan = go.transform;
            kalkan.position = U(0, -0.12f, 2.6f);
            kalkan.rotation = Quaternion.LookRotation(oyun.S.Ileri, oyun.S.Yukari);
            var q = GameObject.CreatePrimitive(PrimitiveType.Quad);
            // With its collider removed, the shield acts only through KalkanVar and never collides
            // with boxes.
            Destroy(q.GetComponent<Collider>());
            q.transform.SetParent(kalkan, false);
            q.transform.localScale = new Vector3(2.5f, 2.66f, 1f);
            kalkanYuz = q.GetComponent<MeshRenderer>();
            kalkanYuz.material = new Material(Resources.Load<Material>("Kalkan"));
            kalkanYuz.shadowCastingMode = ShadowCastingMode.Off;
            // parlayan cerceve
            kalkanCizgi = go.AddComponent<LineRenderer>();
            kalkanCizgi.useWorldSpace = false;
            kalkanCizgi.loop = true;
            kalkanCizgi.positionCount = 4;
            // The corners at ±1.25 and ±1.33 are half the quad size in local space, so the frame
            // traces the quad edge, and loop closes the fourth side.
            kalkanCizgi.SetPositions(new[] { new Vector3(-1.25f, -1.33f, 0), new Vector3(-1.25f, 1.33f, 0), new Vector3(1.25f, 1.33f, 0), new Vector3(1.25f, -1.33f, 0) });
            kalkanCizgi.widthMultiplier = 0.045f;
            kalkanCizgi.material = Resources.Load<Material>("Isin");
            var grad = new Gradient();
            grad.SetKeys(
                new[] { new GradientColorKey(new Color(1f, 0.3f, 0.72f), 0f), new GradientColorKey(new Color(0.3f, 0.92f, 1f), 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
            kalkanCizgi.colorGradient = grad;
            kalkanCizgi.shadowCastingMode = ShadowCastingMode.Off;
            go.SetActive(false);
        }
        /// <summary>
        /// Does nothing when the shield is already up.
        /// </summary>
        void KalkanAc()
        {
            if (KalkanVar) return;
            KalkanVar = true;
            kalkan.gameObject.SetActive(true);
            kalkanParla = 1.5f;
            Sesler.Cal(Sesler.Kalkan(), 0.9f, 1f, 2f);
            Arayuz.Ornek?.KucukAfis("KALKAN");
        }
        /// <summary>
        /// Clears the flag at once so the next load gift is not blocked. It then flashes at 3 and
        /// hides the shield after KalkanSon's delay.
        /// </summary>
        void KalkanPatlat()
        {
            KalkanVar = false;
            kalkanParla = 3f;
            Sesler.Cal(Sesler.Kalkan(), 1f, 0.75f, 2.5f);
            Arayuz.Ornek?.KucukAfis("KALKAN ENGELLEDİ");
            StartCoroutine(KalkanSon());
        }
        IEnumerator KalkanSon()
        {
            // parlama solunca kapat
            yield return new WaitForSeconds(0.9f);
            // The shield stays visible if KalkanAc ran again during the 0.9 s wait.
            if (!KalkanVar) kalkan.gameObject.SetActive(false);
        }

        /// <summary>
        /// kalkanParla moves toward 1 at 2 per second, so a pop flash of 3 fades in 1 s and an
        /// opening value of 1.5 in 0.25 s. Alpha is 0.1 · pulse (0.5..1.0) · kalkanParla, the hue
        /// swings between pink and cyan, and the frame width is 0.04 · kalkanParla, which is 0.12
        /// at the flash.
        /// </summary>
        void Update()
        {
            if (kalkan && kalkan.gameObject.activeSelf)
            {
                kalkanParla = Mathf.MoveTowards(kalkanParla, 1f, Time.deltaTime * 2f);
                float yanip = 0.75f + 0.25f * Mathf.Sin(Time.time * 4f);
                var g = Color.Lerp(new Color(1f, 0.3f, 0.72f), new Color(0.3f, 0.92f, 1f), 0.5f + 0.5f * Mathf.Sin(Time.time * 1.3f));
                kalkanYuz.material.SetColor("_BaseColor", new Color(g.r, g.g, g.b, 0.1f * yanip * kalkanParla));
                kalkanCizgi.widthMultiplier = 0.04f * kalkanParla;
            }
        }

        /// <summary>Komutlar beklememeli: her eylem yaninda gider, ayni arac tek sirada olur.</summary>
        Dictionary<string, Queue<System.Func<IEnumerator>>> sira = new();
        /// <summary>
        /// Names of tools whose SiraCalis runner is active. Sira checks it so each name has at most
        /// one runner.
        /// </summary>
        HashSet<string> calisan = new();
        /// <summary>
        /// Raised by each throw until it lands, and held up during spring bursts and cage openings;
        /// YukGeliyor reads it.
        /// </summary>
        int ucan;
        /// <summary>
        /// Throw side, toggled for each box.
        /// </summary>
        bool solSag;

        /// <summary>Havada koli varken ya da kafes sirasi calisirken true.</summary>
        public bool YukGeliyor => ucan > 0 || calisan.Contains("kafes");
        /// <summary>
        /// Each tool name has its own queue, so different tools run side by side while the same
        /// tool runs one job at a time. A job offered while eighteen are already waiting (the highest
        /// per-gift cap, Koli at strength 3) is dropped silently.
        /// </summary>
        void Sira(string arac, System.Func<IEnumerator> f)
        {
            // A queue is created the first time a tool name is used.
            if (!sira.TryGetValue(arac, out var q)) sira[arac] = q = new Queue<System.Func<IEnumerator>>();
            if (q.Count < 18) q.Enqueue(f);
            // StartCoroutine runs SiraCalis up to its first yield, so the name is added to calisan
            // before this returns. Repeated calls in the same frame therefore start no second
            // runner. A job the runner has already taken does not count toward the eighteen.
            if (!calisan.Contains(arac)) StartCoroutine(SiraCalis(arac));
        }
        /// <summary>
        /// Runner for one tool name. It runs that name's jobs one after another and waits whenever
        /// oyun.KasaAcik is false.
        /// </summary>
        IEnumerator SiraCalis(string arac)
        {
            calisan.Add(arac);
            var q = sira[arac];
            // The count is rechecked after each job, so work queued while the runner is busy is
            // picked up by this same runner.
            while (q.Count > 0)
            {
                // kasa kapaliyken arac baslamasin
                while (!oyun.KasaAcik) yield return null;
                // The factory is called only now, so a job reads the scene when it starts rather
                // than when the gift arrived. Yield return on the IEnumerator waits for the whole
                // job to finish.
                yield return q.Dequeue()();
            }
            // Removing the name lets the next Sira call start a fresh runner.
            calisan.Remove(arac);
        }
    }
}
