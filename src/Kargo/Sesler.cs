/*
 * Builds every sound effect and the background loop sample by sample into mono clips, so no audio
 * assets are needed. Each public effect gives Yap a formula of time and progress, and Yap
 * normalizes, fades and caches the result. Several formulas share noise, filter and phase state,
 * so an effect's exact waveform depends on which effects were built before it. Cal plays effects
 * on a lazily created pool of three channels and, for important effects, starts a ducking timer.
 * Guncelle reads that timer every frame while it creates the music on its first call and fades the
 * music volume.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Kargo
{
    /// Kodla üretilmiş kısa ses efektleri — mp3 dosyası gerekmez.
    public static class Sesler
    {
        const int HZ = 44100;
        /// <summary>
        /// Keyed by effect name, so each effect is built once and later calls get the same clip.
        /// </summary>
        static readonly Dictionary<string, AudioClip> onbellek = new Dictionary<string, AudioClip>();
        /// <summary>
        /// f receives the sample time in seconds and the progress through the clip, from 0 up to
        /// but not including 1.
        /// </summary>
        static AudioClip Yap(string ad, float sure, Func<float, float, float> f)
        {
            AudioClip klip;
            // The second test catches a cached clip whose Unity object has been destroyed; in that
            // case the clip is built again and the cache entry is replaced.
            if (onbellek.TryGetValue(ad, out klip) && klip) return klip;
            int n = Mathf.CeilToInt(sure * HZ);
            float[] v = new float[n];
            // Starting above zero keeps a silent formula from dividing by zero in the
            // normalization below.
            float mx = 0.0001f;
            for (int i = 0; i < n; i++)
            {
                v[i] = f(i / (float)HZ, i / (float)n);
                mx = Mathf.Max(mx, Mathf.Abs(v[i]));
            }

            // Scales the loudest sample to 0.8 whatever the formula's own range.
            for (int i = 0; i < n; i++)
                v[i] = v[i] / mx * 0.8f;

            // Tık önleyici uçlar
            int k = Mathf.Min(n / 4, 220);
            for (int i = 0; i < k; i++)
            {
                float w = (float)i / k;
                v[i] *= w;
                v[n - 1 - i] *= w;
            }

            klip = AudioClip.Create("KK_" + ad, n, 1, HZ, false);
            klip.SetData(v, 0);
            onbellek[ad] = klip;
            return klip;
        }
        static uint tohum = 12345;
        /// <summary>
        /// A 32-bit xorshift step on shared state, mapped to [-1, 1) by dividing by 2^31. Every
        /// effect draws from this one stream.
        /// </summary>
        static float Gurultu()
        {
            tohum ^= tohum << 13;
            tohum ^= tohum >> 17;
            tohum ^= tohum << 5;
            return tohum / 2147483648f - 1f;
        }
        // alçak geçiren süzgeçli gürültü (hışırtı için)
        static float alcak;
        /// <summary>
        /// One-pole low-pass on the shared noise. A k near 0 gives a dull rumble and a k near 1
        /// passes almost raw noise. The filter state alcak carries over between calls and between
        /// effects.
        /// </summary>
        static float Boguk(float k)
        {
            alcak += (Gurultu() - alcak) * k;
            return alcak;
        }
        public static AudioClip Kavra()
        {
            // kısa parıltılı "kır-çt"
            return Yap("kavra", 0.28f, (t, u) =>
                Gurultu() * Mathf.Exp(-t * 14f) * (0.6f + 0.4f * Mathf.Sin(t * 400f)) +
                Boguk(0.08f) * Mathf.Exp(-t * 10f) * 2f);
        }
        public static AudioClip Savur()
        {
            // gidişli-gelişli hışırtı
            return Yap("savur", 0.45f, (t, u) =>
                Boguk(0.05f + 0.25f * Mathf.Sin(Mathf.PI * u)) * Mathf.Sin(Mathf.PI * u) * 3f);
        }
        public static AudioClip Gum()
        {
            // tok düşüş sesi + gürültü
            return Yap("gum", 0.5f, (t, u) =>
                Mathf.Sin(2f * Mathf.PI * (75f - 30f * u) * t) * Mathf.Exp(-t * 11f) +
                Boguk(0.12f) * Mathf.Exp(-t * 18f) * 2.5f +
                Gurultu() * Mathf.Exp(-t * 60f) * 0.4f);
        }
        public static AudioClip Pof()
        {
            // hafif çarpma
            return Yap("pof", 0.4f, (t, u) =>
                Boguk(0.18f) * Mathf.Exp(-t * 9f) * 2f * (1f - u) +
                Gurultu() * Mathf.Exp(-t * 30f) * 0.2f);
        }
        public static AudioClip Korna()
        {
            // iki perdeli korna
            return Yap("korna", 1.3f, (t, u) =>
            {
                // The tone rises over 0.04 s and falls over the last 0.125 s before the 1.3 s end.
                float zarf = Mathf.Min(1f, t * 25f) * Mathf.Min(1f, (1.3f - t) * 8f);
                float s = 0f;
                float[] nota = { 233f, 294f };
                foreach (float f in nota)
                for (int h = 1; h <= 6; h++)
                    s += Mathf.Sin(2f * Mathf.PI * f * h * t) / h * (h % 2 == 1 ? 1f : 0.6f);
                // Clamping flattens peaks where the two notes add up, before the envelope is
                // applied.
                return Mathf.Clamp(s * 0.6f, -1f, 1f) * zarf;
            });
        }
        public static AudioClip Konfeti()
        {
            return Yap("konfeti", 1.2f, (t, u) =>
            {
                float c = Gurultu() * Mathf.Exp(-t * 40f) * 1.5f +
                          Mathf.Sin(2f * Mathf.PI * 120f * t) * Mathf.Exp(-t * 25f);
                float a = Gurultu() * 0.25f * Mathf.Exp(-t * 2.5f) *
                          (0.5f + 0.5f * Mathf.Sin(t * 90f));
                return c + a;
            });
        }
        public static AudioClip Motor()
        {
            // motor uğultusu
            return Yap("motor", 2f, (t, u) =>
            {
                float zarf = Mathf.Min(1f, t * 4f) * Mathf.Min(1f, (2f - t) * 4f);
                // The pitch swells from 110 Hz to 160 Hz at mid-clip and back, while the harmonics
                // add buzz.
                float f0 = 110f + 50f * Mathf.Sin(Mathf.PI * u);
                float s = 0f;
                for (int h = 1; h <= 5; h++) s += Mathf.Sin(2f * Mathf.PI * f0 * h * t) / h;
                return (s * 0.6f + Boguk(0.2f) * 0.6f) * zarf;
            });
        }
        public static AudioClip Bip()
        {
            return Yap("bip", 1f, (t, u) =>
                (t % 0.33f < 0.16f ? Mathf.Sin(2f * Mathf.PI * 1100f * t) * 0.5f : 0f));
        }
        public static AudioClip Vakum()
        {
            return Yap("vakum", 1f, (t, u) =>
                Boguk(0.35f) * 1.6f + Mathf.Sin(2f * Mathf.PI * 180f * t) * 0.15f +
                Mathf.Sin(2f * Mathf.PI * 2200f * t) * 0.05f);
        }
        public static AudioClip Emme()
        {
            return Yap("emme", 0.35f, (t, u) =>
                Gurultu() * Mathf.Sin(Mathf.PI * u) * (0.4f + 0.6f * u) +
                Mathf.Sin(2f * Mathf.PI * (300f + 900f * u) * t) * 0.2f * u);
        }
        public static AudioClip Saplak()
        {
            // kuru tıklama
            return Yap("saplak", 0.35f, (t, u) =>
                Boguk(0.45f) * Mathf.Exp(-t * 26f) * 2f +
                Mathf.Sin(2f * Mathf.PI * 160f * t) * Mathf.Exp(-t * 30f) * 0.6f);
        }
        public static AudioClip Bant()
        {
            // bant açılışı: cızırtılı kısa gürültü
            return Yap("bant", 0.55f, (t, u) =>
            {
                float n = Gurultu();
                // Noise samples beyond ±0.93 become full-scale clicks, giving the crackle over a
                // quieter noise bed.
                float sert = Mathf.Abs(n) > 0.93f ? Mathf.Sign(n) : 0f;
                return (sert * 0.9f + n * 0.25f) * Mathf.Sin(Mathf.PI * u);
            });
        }
        public static AudioClip Yay()
        {
            // titreşimli, sönen kayma
            return Yap("yay", 0.7f, (t, u) =>
            {
                // The pitch wobbles around 220 Hz with a swing that decays away.
                float f = 220f + 160f * Mathf.Sin(t * 38f) * Mathf.Exp(-t * 4f);
                return Mathf.Sin(2f * Mathf.PI * f * t) * Mathf.Exp(-t * 4.5f);
            });
        }
        public static AudioClip Tik()
        {
            // kısa tık
            return Yap("tik", 0.12f, (t, u) =>
                Mathf.Sin(2f * Mathf.PI * 1800f * t) * Mathf.Exp(-t * 60f));
        }
        public static AudioClip Guc()
        {
            // yükselen dört notalı tınlama
            return Yap("guc", 1f, (t, u) =>
            {
                float s = 0f;
                float[] f = { 262f, 330f, 392f, 523f };
                for (int i = 0; i < 4; i++)
                {
                    // Notes enter 0.08 s apart. All of them are bent up to 1.5 times their pitch
                    // by the end of the clip through (1 + 0.5u).
                    float t0 = i * 0.08f;
                    if (t <= t0) continue;
                    s += Mathf.Sin(2f * Mathf.PI * f[i] * (1f + 0.5f * u) * (t - t0)) *
                         Mathf.Exp(-(t - t0) * 2.5f);
                }
                return s + Boguk(0.3f) * 0.3f * (1f - u);
            });
        }
        public static AudioClip Kalkan()
        {
            // metalik tıngırtı
            return Yap("kalkan", 1.1f, (t, u) =>
            {
                float s = 0f;
                float[] f = { 880f, 1320f, 1760f };
                for (int i = 0; i < 3; i++)
                    s += Mathf.Sin(2f * Mathf.PI * f[i] * t +
                                   Mathf.Sin(t * 30f) * 0.4f) * Mathf.Exp(-t * 3f);
                return s;
            });
        }
        public static AudioClip Gicir()
        {
            // vızıltılı, sönen gıcırtı
            return Yap("gicir", 0.45f, (t, u) =>
            {
                float f = 140f + 60f * Mathf.Sin(t * 23f);
                // Sign of a sine gives a square wave whose pitch wanders between 80 and 200 Hz.
                float kare = Mathf.Sign(Mathf.Sin(2f * Mathf.PI * f * t));
                return (kare * 0.3f * (0.5f + 0.5f * Mathf.Sin(t * 70f)) + Boguk(0.3f)) *
                       Mathf.Exp(-t * 6f) + Gurultu() * Mathf.Exp(-t * 50f) * 0.8f;
            });
        }
        public static AudioClip Kilit()
        {
            // mandal oturuyor: metalik tık + hışırtı
            return Yap("kilit", 0.4f, (t, u) =>
                Mathf.Sin(2f * Mathf.PI * 2400f * t) * Mathf.Exp(-t * 40f) +
                Gurultu() * 0.3f * Mathf.Exp(-t * 8f) * (t > 0.08f ? 1f : 0f));
        }

        /// <summary>
        /// Running phases for sweeping pitches. Islik and Firlatis share faz, and neither phase is
        /// reset, so a clip's starting phase depends on earlier builds.
        /// </summary>
        static float faz, faz2;
        public static AudioClip Islik()
        {
            // yükselen ıslık
            return Yap("islik", 0.42f, (t, u) =>
            {
                float f = 520f + 1100f * u * u;
                // Adding f/HZ each sample keeps the wave continuous while the pitch rises. Using
                // sin(2πf·t) directly with a changing f would bend the pitch wrongly.
                faz += 2f * Mathf.PI * f / HZ;
                return (Mathf.Sin(faz) + 0.15f * Mathf.Sin(faz * 2f)) *
                       Mathf.Sin(Mathf.PI * u) * (1f + 0.08f * Mathf.Sin(t * 60f));
            });
        }
        public static AudioClip Firlatis()
        {
            // gidiş-dönüş hışırtı + yükselen süpürme
            return Yap("firlatis", 0.45f, (t, u) =>
            {
                float f = 560f + 1000f * u * u;
                faz += 2f * Mathf.PI * f / HZ;
                float hisirti = Boguk(0.05f + 0.25f * Mathf.Sin(Mathf.PI * u));
                return hisirti * Mathf.Sin(Mathf.PI * u) * 3f +
                       Mathf.Sin(faz) * Mathf.Sin(Mathf.PI * u) * 0.22f;
            });
        }
        public static AudioClip Ding()
        {
            // iki notalı zil
            return Yap("ding", 0.9f, (t, u) =>
            {
                float a = Zil(t, 1318.5f);
                // The second strike, a higher note, enters 0.13 s after the first.
                float b = t > 0.13f ? Zil(t - 0.13f, 1760f) : 0f;
                return a + b;
            });
        }
        /// <summary>
        /// A bell partial: the fundamental plus an inharmonic overtone at 2.76 times the pitch that
        /// dies out faster.
        /// </summary>
        static float Zil(float t, float f)
        {
            return (Mathf.Sin(2f * Mathf.PI * f * t) +
                    0.35f * Mathf.Sin(2f * Mathf.PI * f * 2.76f * t) * Mathf.Exp(-t * 9f)) *
                   Mathf.Exp(-t * 5.5f);
        }
        public static AudioClip Boing()
        {
            // yaylı alçalış, sönük
            return Yap("boing", 0.6f, (t, u) =>
            {
                float f = 160f + 260f * Mathf.Exp(-t * 7f) * (1f + 0.4f * Mathf.Sin(t * 55f));
                faz2 += 2f * Mathf.PI * f / HZ;
                return Mathf.Sin(faz2) * Mathf.Exp(-t * 5f);
            });
        }
        public static AudioClip Fanfar()
        {
            // 4 notalı fanfar
            return Yap("fanfar", 1.6f, (t, u) =>
            {
                float[] nota = { 523.25f, 659.25f, 783.99f, 1046.5f };
                float s = 0f;
                for (int i = 0; i < 4; i++)
                {
                    float t0 = i * 0.11f;
                    if (t < t0) continue;
                    float tau = t - t0;
                    float f = nota[i];
                    // kare-benzeri parlak dokusu + sinüs gövde
                    float g = i == 3 ? Mathf.Exp(-tau * 1.6f) : Mathf.Exp(-tau * 3.2f);
                    s += (Kare(f * tau) * 0.35f + Mathf.Sin(2f * Mathf.PI * f * tau)) *
                         g * (1f + 0.05f * Mathf.Sin(tau * 34f));
                }
                return s;
            });
        }
        /// <summary>
        /// evre is the phase in cycles. The output is +1 for the first half of each cycle and -1
        /// for the second half; for example, 2.3 has fractional part 0.3 and gives +1.
        /// </summary>
        static float Kare(float evre)
        {
            return (evre - Mathf.Floor(evre)) < 0.5f ? 1f : -1f;
        }

        // ── Müzik: 16 vuruşluk döngü parçası ──
        static readonly int[] MELODI =
        {   // melodi dizisi (-99 sessiz)
            0, -99, 0, 12, -99, 10, -99, 7, 0, -99, 3, -99, 5, -99, 7, 10,
            0, -99, 0, 12, -99, 10, -99, 7, 0, -99, 3, 5, -99, 3, 0, -2,
            5, -99, 5, 17, -99, 15, -99, 12, 5, -99, 8, -99, 10, -99, 12, 8,
            7, -99, 7, 19, -99, 17, -99, 14, 7, -99, 10, -99, 11, -99, 12, 14
        };
        /// <summary>
        /// One chord per 16-step group, indexed by the group number.
        /// </summary>
        static readonly int[][] AKORDLAR = new[]
        {   // akor sesleri (C3 tabanlı yarım adım)
            new[] { 3, 7, 10, 14 }, new[] { 3, 7, 10, 14 },
            new[] { 8, 12, 15, 17 }, new[] { 7, 11, 14, 17 }
        };
        /// <summary>
        /// The root of each group in semitones, added to the chord tones.
        /// </summary>
        static readonly int[] AKORKOK = { 0, 0, 5, 7 };
        static readonly int[] ARPEJ =
        {   // arpejatör (onaltılık; -99 susar)
            15, -99, 14, -99, 10, -99, 12, -99, -99, -99, 7, -99, 10, -99, -99, -99
        };

        /// <summary>
        /// Renders the whole loop into one clip. Its own noise generator is seeded locally, so the
        /// music comes out the same every time and does not disturb the effects' shared noise.
        /// </summary>
        static AudioClip MuzikYap()
        {
            const float VURUS = 0.53571427f; // 112 BPM
            const int ADIM = 64;             // 16 vuruş × 4
            float adim = VURUS / 4f;
            // 64 sixteenth steps of about 0.134 s come to about 8.57 s, which rounds to 378000
            // samples.
            int n = Mathf.RoundToInt(ADIM * adim * HZ);
            var v = new float[n];
            const float taban = 65.41f; // C2

            uint t = 777;
            float yumusak = 0f, swsIz = 0f;
            for (int i = 0; i < n; i++)
            {
                float s = i / (float)HZ;
                // The step index is 0 to 63, and t0 is the time since that step began. vurus is
                // the 16-step group from 0 to 3, and sekiz is the position within it.
                int adimI = Mathf.Min(ADIM - 1, (int)(s / adim));
                float t0 = s - adimI * adim;
                int vurus = adimI / 16;
                int sekiz = adimI % 16;
                float w = 0f;
                float vurusZaman = s % VURUS;

                // kick: 1. ve 3. vuruşta perdesi düşen sinüs
                int ic = (int)(s / VURUS) % 4;
                if (ic == 0 || ic == 2)
                {
                    float fk = 48f + 90f * Mathf.Exp(-vurusZaman * 30f);
                    w += Mathf.Sin(2f * Mathf.PI * fk * vurusZaman) *
                         Mathf.Exp(-vurusZaman * 9f) * 0.9f;
                }
                // snare: 2. ve 4. vuruş
                t ^= t << 13; t ^= t >> 17; t ^= t << 5;
                float g = t / 2147483648f - 1f;
                if (ic == 1 || ic == 3)
                {
                    yumusak += (g - yumusak) * 0.35f;
                    // g minus its low-passed copy is the bright rattle, and the low-passed part
                    // adds body.
                    w += (g - yumusak) * Mathf.Exp(-vurusZaman * 22f) * 0.45f +
                         yumusak * Mathf.Exp(-vurusZaman * 14f) * 0.25f;
                }
                // hi-hat: her sekizlik, off-beat'te daha yüksek
                float h = s % (VURUS / 2f);
                // A fast low-pass with factor 0.9 leaves only the very top of the noise in g -
                // swsIz.
                swsIz += (g - swsIz) * 0.9f;
                w += (g - swsIz) * Mathf.Exp(-h * 60f) *
                     (((int)(s / (VURUS / 2f)) % 2 == 1) ? 0.22f : 0.10f);

                // melodi (sinüs + oktav)
                int nota = MELODI[adimI];
                if (nota > -99)
                {
                    // Semitones above C2. For example, the value 12 gives 130.82 Hz.
                    float f = taban * Mathf.Pow(2f, nota / 12f);
                    // The 2.5 ms rise avoids a click at each note start.
                    float zarf = Mathf.Exp(-t0 * 7f) * Mathf.Min(1f, t0 * 400f);
                    w += (Mathf.Sin(2f * Mathf.PI * f * t0) * 0.8f +
                          Mathf.Sin(2f * Mathf.PI * f * 2f * t0) * 0.25f *
                          Mathf.Exp(-t0 * 18f)) * zarf * 0.75f;
                }
                // akor vuruşları (sinüs + üçüncü harmonik)
                if (sekiz == 2 || sekiz == 6 || sekiz == 10 || sekiz == 14 || sekiz == 7)
                {
                    float zarf = Mathf.Exp(-t0 * 16f) * Mathf.Min(1f, t0 * 600f);
                    foreach (int k in AKORDLAR[vurus])
                    {
                        // Tones are placed an octave below middle C plus the root. For example, in
                        // group 0 a tone of 3 gives 261.63·2^(-9/12) ≈ 155.6 Hz.
                        float f = 261.63f * Mathf.Pow(2f, (AKORKOK[vurus] + k - 12) / 12f);
                        w += (Mathf.Sin(2f * Mathf.PI * f * t0) +
                              0.3f * Mathf.Sin(2f * Mathf.PI * f * 3f * t0)) * zarf * 0.09f;
                    }
                }
                // tek ölçülerde arpejatör
                if ((vurus % 2 == 1) && ARPEJ[sekiz] > -99)
                {
                    float f = 523.25f * Mathf.Pow(2f, ARPEJ[sekiz] / 12f);
                    w += (Mathf.Sin(2f * Mathf.PI * f * t0) +
                          0.25f * Mathf.Sin(2f * Mathf.PI * f * 4f * t0) *
                          Mathf.Exp(-t0 * 30f)) * Mathf.Exp(-t0 * 10f) * 0.28f;
                }

                v[i] = w;
            }

            // normalize + uçlardan kısa fade (döngüye hazır)
            float mx = 0.0001f;
            foreach (var x in v) mx = Mathf.Max(mx, Mathf.Abs(x));
            for (int i = 0; i < n; i++)
                v[i] = Mathf.Clamp(v[i] / mx * 0.9f, -1f, 1f);
            {
                // A 200-sample ramp at each end takes both edges to zero so the loop joins without
                // a click.
                int k = 200;
                for (int i = 0; i < k; i++)
                {
                    float w = i / (float)k;
                    v[i] *= w;
                    v[n - 1 - i] *= w;
                }
            }

            var c = AudioClip.Create("KK_muzik", n, 1, HZ, false);
            c.SetData(v, 0);
            return c;
        }

        static AudioSource muzik;
        /// <summary>
        /// kisma holds the seconds of ducking left, set by Cal and counted down in Guncelle.
        /// </summary>
        static float muzikSes = 0.6f, kisma;
        public const float MUZIK_TABAN = 0.2f;
        /// <summary>
        /// Values outside 0 to 1 are clamped.
        /// </summary>
        public static float Muzik { get { return muzikSes; } set { muzikSes = Mathf.Clamp01(value); } }
        /// <summary>
        /// The menu volume factor, moving between 1 and 0.55 at one unit per second.
        /// </summary>
        static float menuCarp = 1f;
        /// <summary>
        /// Meant to be called every frame. The first call creates the looping music source, which
        /// survives scene loads, and later calls fade its volume toward the current target.
        /// </summary>
        public static void Guncelle(float dt, bool menuAcik)
        {
            if (!muzik)
            {
                var go = new GameObject("KK_Muzik");
                UnityEngine.Object.DontDestroyOnLoad(go);
                muzik = go.AddComponent<AudioSource>();
                muzik.clip = MuzikYap();
                muzik.loop = true;
                muzik.spatialBlend = 0f;
                // Starting at zero lets the music fade in through the MoveTowards below.
                muzik.volume = 0f;
                muzik.priority = 200;
                muzik.Play();
            }
            kisma = Mathf.MoveTowards(kisma, 0f, dt);
            menuCarp = Mathf.MoveTowards(menuCarp, menuAcik ? 0.55f : 1f, dt);
            // Example: with a level of 0.6 the target is 0.6 × 0.2 = 0.12, or 0.054 while ducked,
            // and with the menu open it is multiplied again by 0.55.
            float hedef = muzikSes * MUZIK_TABAN * menuCarp * (kisma > 0f ? 0.45f : 1f);
            // The volume drops at 1.2 per second but rises at only 0.25 per second, so ducking is
            // quick and recovery is gradual.
            muzik.volume = Mathf.MoveTowards(muzik.volume, hedef, dt * (muzik.volume > hedef ? 1.2f : 0.25f));
        }
        /// <summary>
        /// The effect channel pool, and the importance of the effect each channel last started.
        /// </summary>
        static AudioSource[] kanal;
        static float[] kanalOnem;
        static int sira;
        /// Kısa efekt çal. `ses` şiddeti, `perde` isteğe bağlı hız/pitch
        public static void Cal(AudioClip c, float ses = 1f, float perde = 1f, float onem = 1f)
        {
            if (!c) return;
            // Also rebuilds the pool if the object holding the channels was destroyed, since
            // Unity's null check then reports the source as null.
            if (kanal == null || kanal[0] == null)
            {
                var go = new GameObject("KK_Sesler");
                UnityEngine.Object.DontDestroyOnLoad(go);
                kanal = new AudioSource[3];
                kanalOnem = new float[3];
                for (int i = 0; i < 3; i++)
                {
                    kanal[i] = go.AddComponent<AudioSource>();
                    kanal[i].playOnAwake = false;
                    kanal[i].spatialBlend = 0f;
                }
            }
            int s = -1;
            float enAz = float.MaxValue;
            // The search starts at the channel after the last one used, and the first idle channel
            // wins. If all three are busy, the lowest importance is taken, and ties go to the
            // first found.
            for (int i = 0; i < 3; i++)
            {
                int k = (sira + i) % 3;
                if (!kanal[k].isPlaying) { s = k; break; }
                if (kanalOnem[k] < enAz) { enAz = kanalOnem[k]; s = k; }
            }
            // A busy channel is replaced only by an effect at least as important as the one
            // playing; otherwise the new effect is dropped.
            if (kanal[s].isPlaying && onem < kanalOnem[s]) return;
            sira = s + 1;
            var a = kanal[s];
            a.Stop();
            a.clip = c;
            a.volume = ses;
            // A random ±5% pitch change keeps repeated effects from sounding identical.
            a.pitch = perde * UnityEngine.Random.Range(0.95f, 1.05f);
            a.Play();
            kanalOnem[s] = onem;
            // Effects with importance 1 or more duck the music for their length plus 0.2 s, capped
            // at 1.2 s. For example, Kavra at 0.28 s gives 0.48 s. Max keeps a longer ducking
            // already running.
            if (onem >= 1f) kisma = Mathf.Max(kisma, Mathf.Min(1.2f, c.length + 0.2f));
        }

        /// Sürekli döngü (motor/rüzgâr). Döndürülen kaynağın volume'unu oyun değiştirir.
        public static AudioSource Dongu(GameObject sahip, AudioClip c)
        {
            // Each call adds another AudioSource to sahip. It starts playing at zero volume so the
            // caller can fade it in.
            var a = sahip.AddComponent<AudioSource>();
            a.clip = c;
            a.loop = true;
            a.volume = 0f;
            a.spatialBlend = 0f;
            a.playOnAwake = false;
            a.Play();
            return a;
        }
    }
}
