/*
 * Drives the first-person arms. Kur must run once with the camera before anything else: it finds
 * the animation clips by name, sets their wrap modes and creates the Tutma point under the camera.
 * The clip methods cross-fade to a clip from its start and queue the idle loop behind it, except
 * for Kavra, which holds its last frame. Separately, LateUpdate layers procedural shake and a
 * slide motion on top of the animated pose each frame, using decaying values that Sars, Saplak,
 * Kaydi and Dene raise.
 */
using UnityEngine;

namespace Kargo
{
    // Kamera önündeki kollar: kavra, fırlat, şaplak ve güçlen klipleri,
    // üstüne sarsıntı ve kayma hareketi.
    public class Kollar : MonoBehaviour
    {
        public Transform Tutma { get; private set; } // tutulan koli bu noktada taşınır
        public bool GucAcik { get; private set; }
        Animation an;
        string kBosta, kKavra, kSag, kSol, kSaplak, kGuc;
        Renderer guc;
        public const float HIZ = 1.7f;
        /// <summary>
        /// These fields hold the arm root's rest pose, and LateUpdate rebuilds the root's transform
        /// from it every frame, so offsets never accumulate.
        /// </summary>
        Transform kok;
        Quaternion kokR0;
        Vector3 kokP0;
        /// <summary>
        /// LateUpdate moves each of these toward a target every frame. sarsinti and titreme fall at
        /// 1 per second and deneme at 3.5 per second. kaydi eases toward 1 while kaydiBitis lies in
        /// the future and toward 0 afterwards.
        /// </summary>
        float sarsinti, titreme, gucParilti, kaydiBitis; // ellerin kendi sarsıntısı
        float kaydi, deneme;

        string Bul(string ad)
        {
            foreach (AnimationState a in an)
                if (a.name == ad || a.name.EndsWith("|" + ad) || a.name.EndsWith(ad)) return a.name;
            Debug.LogWarning("KK kol klibi yok: " + ad);
            return null;
        }

        public void Kur(Camera kam)
        {
            kok = transform;
            kokR0 = kok.localRotation;
            kokP0 = kok.localPosition;
            an = GetComponent<Animation>();
            if (!an) an = GetComponentInChildren<Animation>();
            if (an)
            {
                kBosta = Bul("Bosta");
                kKavra = Bul("Kavra");
                kSag = Bul("FirlatSag");
                kSol = Bul("FirlatSol");
                kSaplak = Bul("Saplak");
                kGuc = Bul("Guclen");
                foreach (AnimationState a in an)
                {
                    // Every clip plays once by default. Idle is then set to loop, and Kavra clamps
                    // on its last frame, so the grip pose stays until another clip replaces it.
                    a.wrapMode = WrapMode.Once;
                    a.layer = 0;
                }
                if (kBosta != null) { an[kBosta].wrapMode = WrapMode.Loop; an.Play(kBosta); }
                if (kKavra != null) an[kKavra].wrapMode = WrapMode.ClampForever;
            }
            // Güç açıkken görünen parça.
            foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
                if (r.name.Contains("Guc")) guc = r;
            if (guc) guc.enabled = false;

            Tutma = new GameObject("Tutma_Noktasi").transform;
            Tutma.SetParent(kam.transform, false);
            // Placed 0.78 ahead of and 0.2 below the camera, so a held box follows every turn of
            // the camera.
            Tutma.localPosition = new Vector3(0f, -0.2f, 0.78f);
        }

        void Oynat(string k, float hiz, float gecis = 0.08f)
        {
            if (!an || k == null) return;
            an[k].speed = hiz;
            an[k].time = 0f;
            // StopAll fades out every other clip, and resetting time to 0 makes a repeated call
            // replay from the beginning.
            an.CrossFade(k, gecis, PlayMode.StopAll);
            // Idle is queued behind every clip except Kavra, so the held grip pose is not
            // replaced.
            if (kBosta != null && k != kKavra) an.CrossFadeQueued(kBosta, 0.15f);
        }

        // Klibin uzunluğu; klip yoksa 0.5 sn.
        public float Sure(string ad)
        {
            // Any name other than Kavra, Firlat or Saplak maps to the Guclen clip. Firlat reports
            // the right-hand clip's length for both sides, and the length is measured at speed 1,
            // not at the playback speed.
            string k = ad == "Kavra" ? kKavra : ad == "Firlat" ? kSag : ad == "Saplak" ? kSaplak : kGuc;
            if (k == null || !an) return 0.5f;
            return an[k].length;
        }

        public void Kavra() => Oynat(kKavra, 2.125f, 0.06f);
        public void Firlat(bool sag) => Oynat(sag ? kSag : kSol, HIZ, 0.04f);
        public void Saplak() { Oynat(kSaplak, 1f, 0.03f); titreme = 0.6f; }
        public void Guclen() => Oynat(kGuc, 1.2f, 0.1f);

        public void Bosta()
        {
            if (an && kBosta != null) an.CrossFade(kBosta, 0.2f);
        }

        // Bir şey çarpınca ellerin ufak bir sarsıntısı.
        public void Sars(float g = 1f) => sarsinti = Mathf.Max(sarsinti, 0.25f * g);

        // Kayma süresince eller sallanıp öne uzanır.
        public void Kaydi(float sn)
        {
            // Overlapping calls extend the slide to the latest end time and never shorten it.
            kaydiBitis = Mathf.Max(kaydiBitis, Time.time + sn);
            titreme = 1f;
        }
        /// <summary>
        /// True once kaydi passes 0.05, about 6 ms after a slide starts at the rise rate of 9 per
        /// second.
        /// </summary>
        public bool Kaymis => kaydi > 0.05f;
        public void Dene() => deneme = 1f;

        public void Guc(bool acik)
        {
            GucAcik = acik;
            if (guc) guc.enabled = acik;
            if (acik) { Guclen(); gucParilti = 1f; }
        }

        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            sarsinti = Mathf.MoveTowards(sarsinti, 0f, dt);
            titreme = Mathf.MoveTowards(titreme, 0f, dt);
            deneme = Mathf.MoveTowards(deneme, 0f, dt * 3.5f);
            float hedefK = Time.time < kaydiBitis ? 1f : 0f;
            // The slide amount rises fast (9 per second, about 0.11 s to full) and falls slowly
            // (2.2 per second, about 0.45 s to zero).
            kaydi = Mathf.MoveTowards(kaydi, hedefK, dt * (hedefK > kaydi ? 9f : 2.2f));
            // sarsinti is weighted 4 times: Sars(1) sets it to 0.25, which adds 1 to t, the same
            // as titreme right after a Kaydi.
            float t = sarsinti * 4f + titreme;
            Quaternion sars = t <= 0f ? Quaternion.identity : Quaternion.Euler(
                Mathf.Sin(Time.time * 61f) * 2.2f * t, Mathf.Sin(Time.time * 47f) * 1.6f * t, Mathf.Sin(Time.time * 53f) * 1.8f * t);
            float tz = Time.time;
            // t1 gives one forward reach during a Dene. deneme falls from 1 to 0 in about 0.29 s,
            // and sin(deneme·π) peaks halfway through. Because t1 is scaled by kaydi, the reach
            // only shows while sliding.
            float t1 = Mathf.Sin(deneme * Mathf.PI) * kaydi;
            Quaternion kayma = Quaternion.Euler(6f * kaydi - 5f * t1 + Mathf.Sin(tz * 4.1f) * 2.5f * kaydi,
                Mathf.Sin(tz * 2.7f) * 4f * kaydi, Mathf.Sin(tz * 3.3f) * 8f * kaydi);
            // The slide rotation is applied in the parent's space before the rest rotation; the
            // shake is applied in local space after it.
            kok.localRotation = kayma * kokR0 * sars;
            // A small 0.002 bob runs even at rest. With kaydi at 1, the arms also drop 0.04 and
            // move 0.01 back along z.
            kok.localPosition = kokP0 + new Vector3(Mathf.Sin(tz * 2.7f) * 0.03f * kaydi,
                Mathf.Sin(tz * 1.3f) * 0.002f - 0.04f * kaydi + 0.03f * t1, -0.01f * kaydi);
        }
    }
}
