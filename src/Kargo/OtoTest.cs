/*
 * Runs a scripted play session. Start reads the command-line options, creates the output folder
 * and launches Akis, which walks the game through camera poses and chat, like, follow and gift
 * events, takes screenshots at set moments, and quits on a WIN or when the time limit runs out.
 * Tikla runs alongside, clicking boxes at a fixed interval. Video can record numbered JPEG frames
 * at a fixed 30 fps capture rate. kapakKaresi is shared so that video frames skip the moments when
 * Arayuzsuz hides the overlay for a clean shot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Kargo
{
    // Otomatik test: -otomatik <klasör> -sure <sn>
    // Oyunu canlı yayındaymış gibi oynatır: kolilere tıklar, sohbet, beğeni, takip ve
    // hediye olaylarını (bilinmeyen hediye dahil) yollar, her önemli anda ekran görüntüsü alır.
    public class OtoTest : MonoBehaviour
    {
        /// <summary>
        /// Set once Start runs; Istendi only reports whether the -otomatik flag was passed.
        /// </summary>
        public static bool Etkin { get; private set; }
        public static bool Istendi => Array.IndexOf(Environment.GetCommandLineArgs(), "-otomatik") >= 0;
        string klasor;

        static string Arg(string ad, string vars)
        {
            string[] a = Environment.GetCommandLineArgs();
            int i = Array.IndexOf(a, ad);
            // Returns the value after the flag. It falls back to the default when the flag is
            // missing, is the last argument, or is followed by another flag, so "-sure -video"
            // yields the default.
            return i >= 0 && i + 1 < a.Length && !a[i + 1].StartsWith("-") ? a[i + 1] : vars;
        }
        static bool Var(string ad) => Array.IndexOf(Environment.GetCommandLineArgs(), ad) >= 0;

        private void Start()
        {
            Etkin = true;
            klasor = Arg("-otomatik", Path.Combine(Application.persistentDataPath, "otomatik"));
            // If the value does not parse, TryParse leaves sure at 0, and the waiting loop in Akis
            // then ends at once.
            float.TryParse(Arg("-sure", "240"), NumberStyles.Float, CultureInfo.InvariantCulture, out sure);
            Directory.CreateDirectory(klasor);
            StartCoroutine(Akis());
        }

        IEnumerator Video(float saniye)
        {
            string kl = Path.Combine(klasor, "video");
            Directory.CreateDirectory(kl);
            // Game time now advances exactly 1/30 s per rendered frame, so the saved frames play
            // back at real speed however slowly they are written; 10 seconds gives 300 frames.
            Time.captureFramerate = 30;
            int n = Mathf.RoundToInt(saniye * 30f);
            for (int i = 0; i < n; i++)
            {
                yield return new WaitForEndOfFrame();
                // A frame that falls during an overlay-free shot is skipped and retried through
                // i--, so the file numbering stays contiguous.
                if (kapakKaresi) { i--; continue; } // kapak grafiği ayrı alınıyor
                var t = ScreenCapture.CaptureScreenshotAsTexture();
                File.WriteAllBytes(Path.Combine(kl, $"v_{i:0000}.jpg"), t.EncodeToJPG(93));
                Destroy(t);
            }
            // Setting 0 returns game time to normal.
            Time.captureFramerate = 0;
            Debug.Log("KK otomatik: video bitti " + n + " kare");
        }

        bool kapakKaresi;
        // Kapak grafiği: arayüzü gizleyip sadece sahneyi çekiyor.
        IEnumerator Arayuzsuz(string ad, int buyut)
        {
            yield return null;
            var tuval = FindObjectsByType<Canvas>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            // Only screen-space canvases are hidden; world-space canvases belong to the scene and
            // stay visible.
            foreach (Canvas c in tuval) if (c.renderMode != RenderMode.WorldSpace) c.enabled = false;
            kapakKaresi = true;
            yield return new WaitForEndOfFrame();
            var t = ScreenCapture.CaptureScreenshotAsTexture(buyut);
            File.WriteAllBytes(Path.Combine(klasor, "K_" + ad + ".png"), t.EncodeToPNG());
            Destroy(t);
            // Canvases destroyed in the meantime are skipped by the null check.
            foreach (Canvas c in tuval) if (c) c.enabled = true;
            yield return null;
            // One more frame passes before the flag clears and video capture resumes.
            kapakKaresi = false;
        }

        void Cek(string ad)
        {
            string yol = Path.Combine(klasor, ad + ".png");
            // -buyut is clamped to the range 1..4; a value that does not parse becomes 0, which
            // the clamp raises to 1.
            int.TryParse(Arg("-buyut", "1"), out int b);
            // The file is written at the end of the frame, not during this call.
            ScreenCapture.CaptureScreenshot(yol, Mathf.Clamp(b, 1, 4));
            if (Var("-kapak")) StartCoroutine(Arayuzsuz(ad, Mathf.Clamp(b, 1, 4)));
            Debug.Log("KK otomatik: görüntü " + yol);
        }

        void Log(string s)
        {
            Oyun o = Oyun.Ornek;
            Debug.Log($"KK otomatik [{Time.time:0.0}] {s} · kalan %{(o ? o.Yuzde : -1)} · yük {(o ? o.Yuk : -1):0} / {(o ? o.TamYuk : -1):0} · koli {(o ? o.KoliSayisi : -1)} · WIN {(o ? o.Win : -1)} · fps {Olcum.SonFps:0.0}");
        }

        /// <summary>
        /// Builds a gift event whose Jeton is always 1; the person's Id is the name in lower case,
        /// so "Kaan" gets the Id "kaan".
        /// </summary>
        static ObneRex.KKOlay Hediye(string ad, string kisi, int adet = 1) => new ObneRex.KKOlay
        {
            Tur = "gift", HediyeAd = ad, Adet = adet, Jeton = 1,
            Kisi = new ObneRex.KKKisi { Id = kisi.ToLowerInvariant(), Ad = kisi, Avatar = "" }
        };

        IEnumerator Akis()
        {
            Oyun o = Oyun.Ornek;
            yield return new WaitForSeconds(2f);
            Cek("00_menu");
            yield return new WaitForSeconds(0.5f);
            var arayuz = Arayuz.Ornek;
            arayuz.TestHazir();
            yield return new WaitForSeconds(1.5f);
            Cek("01_baslangic");
            // -tanitim skips the four look-direction screenshots.
            if (!Var("-tanitim"))
            {
                o.TestBak(-70f, 8f);
                yield return new WaitForSeconds(0.3f);
                Cek("02_bakis_sol");
                o.TestBak(60f, -30f);
                yield return new WaitForSeconds(0.3f);
                Cek("03_bakis_sag_asagi");
                o.TestBak(0f, 38f);
                yield return new WaitForSeconds(0.3f);
                Cek("04_bakis_yukari");
                o.TestBak(0f, 0f);
                yield return new WaitForSeconds(0.2f);
            }
            Log("başladı");
            // Video starts only if -video parses as a positive number of seconds, and it then runs
            // in parallel with the rest of this sequence.
            if (float.TryParse(Arg("-video", "0"), NumberStyles.Float, CultureInfo.InvariantCulture, out float v) && v > 0f) StartCoroutine(Video(v));

            // Box clicking starts before the events are sent, so the truck is already being
            // emptied while gifts arrive.
            StartCoroutine(Tikla(o));
            // Sohbet, beğeni ve takip olayları.
            arayuz.TestOlay(new ObneRex.KKOlay { Tur = "chat", Metin = "katıl", Kisi = new ObneRex.KKKisi { Id = "aylin", Ad = "aylin" } });
            arayuz.TestOlay(new ObneRex.KKOlay { Tur = "like", Adet = 15, Kisi = new ObneRex.KKKisi { Id = "x", Ad = "x" } });
            arayuz.TestOlay(new ObneRex.KKOlay { Tur = "follow", Kisi = new ObneRex.KKKisi { Id = "y", Ad = "y" } });

            if (!Var("-hediyesiz"))
            {
                // -tanitim: tanıtım görüntüleri için daha kısa hediye sırası, bilinmeyen hediye yok.
                string[] sira = Var("-tanitim")
                    ? new[] { "Rose", "Corgi", "Finger Heart", "Rosa", "Doughnut", "Perfume", "Hat and Mustache", "Hand Hearts" }
                    : new[] { "Rose", "Perfume", "Hand Hearts", "Finger Heart", "TikTok",
                      "Confetti", "Sunglasses", "Rosa", "Doughnut", "Corgi", "Hat and Mustache",
                      "Bilinmeyen Hediye" };
                // Gift i goes to person i modulo 12, so a sequence longer than this list wraps
                // around.
                string[] kisi = { "izleyici.01", "Izleyici_34", "Kaan", "Izleyici06", "Elif", "Burak",
                    "Ceren", "Selin", "Deniz", "Ece", "Onur", "Ada" };
                for (int i = 0; i < sira.Length; i++)
                {
                    // Rose is sent with a count of 3; every other gift is sent with 1.
                    arayuz.TestOlay(Hediye(sira[i], kisi[i % kisi.Length], sira[i] == "Rose" ? 3 : 1));
                    Log("eylem " + sira[i]);
                    // This gift gets three timed shots, at 0.6, 0.98 and 1.58 s after sending.
                    // Names carry 10 plus the gift's position, so position 4 gives 14a_, 14b_ and
                    // 14c_.
                    if (sira[i] == "TikTok")
                    {
                        // Şaplak: giriş, vuruş ve çıkış kareleri.
                        yield return new WaitForSeconds(0.6f);
                        Cek($"{10 + i:00}a_SaplakGiris");
                        yield return new WaitForSeconds(0.38f);
                        Cek($"{10 + i:00}b_SaplakVurus");
                        yield return new WaitForSeconds(0.6f);
                        Cek($"{10 + i:00}c_SaplakCikis");
                        yield return new WaitForSeconds(0.3f);
                    }
                    else yield return new WaitForSeconds(1.8f);
                    // Every gift also gets a shot named after it with spaces removed; "Hand
                    // Hearts" at position 2 becomes 12_HandHearts.
                    Cek($"{10 + i:00}_{sira[i].Replace(" ", "")}");
                    // After Confetti, the script waits 1 s, clicks the first blinking spring box,
                    // and takes a shot 0.6 s later.
                    if (sira[i] == "Confetti")
                    {
                        yield return new WaitForSeconds(1f);
                        // Yanıp sönen yaylı koliye tıklanır.
                        YayliyaDokun(o);
                        yield return new WaitForSeconds(0.6f);
                        Cek($"{10 + i:00}b_Patlama");
                    }
                    // Sunglasses gets a longer 4.2 s pause before the next gift.
                    yield return new WaitForSeconds(sira[i] == "Sunglasses" ? 4.2f : 3.2f);
                }
            }

            // WIN gelene ya da süre dolana kadar bekle; kasa boşalınca görüntü al.
            float bas = Time.time;
            // The loop ends as soon as Win differs from this snapshot or sure seconds have passed.
            int sonWin = o.Win;
            while (Time.time - bas < sure && o.Win == sonWin)
            {
                // After the shot, the script waits until BosAninda clears, so the empty-truck
                // image is taken once per emptying.
                if (o.BosAninda)
                {
                    yield return new WaitForSeconds(1.5f);
                    Cek("30_bosaltma");
                    Log("kasa boş");
                    while (o.BosAninda) yield return null;
                }
                yield return new WaitForSeconds(2f);
                // Polling every 2 s, this logs about once per 20 s, when the elapsed whole seconds
                // modulo 20 is 0 or 1.
                if ((int)(Time.time - bas) % 20 < 2) Log("boşaltılıyor");
            }
            // A Win higher than the snapshot means the truck was cleared; otherwise time ran out.
            if (o.Win > sonWin)
            {
                yield return new WaitForSeconds(0.5f);
                Cek("40_win");
                Log("WIN");
                // Yeni kasa açılana kadar koli tıklamayı kapat, yoksa kare alınamadan kasa boşalırdı.
                tikAcik = false;
                while (!o.KasaAcik) yield return null;
                yield return new WaitForSeconds(1.2f);
                Cek("41_yeni_kamyon");
            }
            else { Cek("40_sure_bitti"); Log("süre bitti, kasa boşalmadı"); }
            Log("son");
            yield return new WaitForSeconds(0.5f);
            // Application.Quit has no effect when running in the editor.
            Application.Quit();
        }

        // Yanıp sönen yaylı koliye dokunur.
        void YayliyaDokun(Oyun o)
        {
            // Only the first blinking box found is clicked; if no box blinks, nothing happens.
            foreach (Koli k in o.Aktif)
                if (k.Yanip)
                {
                    Debug.Log("KK otomatik: yaylı koliye dokunuldu");
                    o.Tikla(k, true);
                    return;
                }
        }

        /// <summary>
        /// Every tikAra seconds, while clicking is on, the truck is open and the game is not
        /// locked, this clicks one box; the loop runs until the coroutine is stopped.
        /// </summary>
        IEnumerator Tikla(Oyun o)
        {
            while (true)
            {
                yield return new WaitForSeconds(tikAra);
                if (!tikAcik || !o.KasaAcik || o.Kilitli) continue;
                Koli hedef = null;
                float en = 1e9f;
                Vector3 kam = o.Kamera.transform.position;
                foreach (Koli k in o.Aktif)
                {
                    // Boxes no longer inside, and blinking spring boxes, are never picked.
                    if (k.durum != KoliDurum.Icerde || k.Yanip) continue;
                    // Kafes önceliklidir.
                    if (k.tur == KoliTur.Kafes) { hedef = k; break; }
                    if (!o.Icinde(k)) continue;
                    Vector3 v = o.Kamera.WorldToViewportPoint(k.rb.worldCenterOfMass);
                    // Only boxes in front of the camera and within the central 90% of the view are
                    // candidates.
                    if (v.z <= 0f || v.x < 0.05f || v.x > 0.95f || v.y < 0.05f || v.y > 0.95f) continue;
                    // Squared distance is enough to find the nearest box, and en starts at 1e9, so
                    // the first candidate always wins.
                    float d = (k.rb.worldCenterOfMass - kam).sqrMagnitude;
                    if (d < en) { en = d; hedef = k; }
                }
                if (hedef) o.Tikla(hedef, true);
            }
        }

        /// <summary>
        /// Cleared after a WIN and never set back, so clicking stays off for the rest of the run.
        /// </summary>
        bool tikAcik = true;
        private float sure = 240f;
        /// <summary>
        /// Seconds between clicks.
        /// </summary>
        private float tikAra = 0.7f;
    }
}
