/*
 * Tests three parts apart from the main flow: the Olcum log line, the three-channel Sesler pool
 * with its music ducking, and the Kollar arm rig's shake, slip and clip handling. Console output
 * is captured to read the log. The sound and arm tests find their AudioSource objects by name.
 */
using System;
using System.IO;
using System.Linq;
using Kargo;
using UnityEngine;
using Xunit;

namespace Testler
{
    // Ölçüm günlüğü, sesler ve kollar.
    public class ParcaTest
    {
        [Fact]
        public void Olcum_dort_saniyede_bir_kare_hizini_ve_oyunun_yukunu_yazar()
        {
            var yaz = new StringWriter();
            var eski = Console.Out;
            Console.SetOut(yaz);
            try
            {
                Sahne.Kur(true);
                Sahne.Bekle(3);
            }
            finally { Console.SetOut(eski); }
            // Only lines starting with KK ölçüm count, and Kur(true) plus three seconds must
            // produce exactly one.
            var satir = yaz.ToString().Split('\n').Where(s => s.StartsWith("KK ölçüm")).ToArray();
            Assert.Single(satir);
            // The line must report fps 60.0, cpu -1.0 ms and 32 boxes at 100 percent, and SonFps
            // holds the same 60.
            Assert.Contains("fps 60.0", satir[0]);
            Assert.Contains("cpu -1.0 ms", satir[0]);
            Assert.Contains("koli 32, kalan %100", satir[0]);
            Assert.Equal(60f, Olcum.SonFps, 1);
        }

        /// <summary>
        /// 88200 samples at 44100 Hz mono makes a two-second clip.
        /// </summary>
        static AudioClip Klip(string ad) => AudioClip.Create(ad, 88200, 1, 44100, false);

        [Fact]
        public void Sesler_uc_kanali_onemine_gore_paylastirir_onemli_ses_muzigi_kisar()
        {
            Sahne.Sifirla();
            // The last argument ranks each sound. Of five sounds ranked 0.5, 0.2, 0.8, 0.1 and
            // 0.3, only the top three (a, c and e) hold a KK_Sesler channel.
            Sesler.Cal(Klip("a"), 1f, 1f, 0.5f);
            Sesler.Cal(Klip("b"), 1f, 1f, 0.2f);
            Sesler.Cal(Klip("c"), 1f, 1f, 0.8f);
            Sesler.Cal(Klip("d"), 1f, 1f, 0.1f);
            Sesler.Cal(Klip("e"), 1f, 1f, 0.3f);
            var kanal = UnityEngine.Object.FindObjectsByType<AudioSource>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Where(s => s.name == "KK_Sesler").ToArray();
            Assert.Equal(new[] { "a", "c", "e" }, kanal.Select(s => s.clip.name).OrderBy(n => n));
            Assert.All(kanal, s => Assert.True(s.isPlaying));

            // 600 steps of 1/60 s advance ten seconds, after which music volume must read 0.12.
            for (int i = 0; i < 600; i++) Sesler.Guncelle(1f / 60f, false);
            var muzik = UnityEngine.Object.FindObjectsByType<AudioSource>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Single(s => s.name == "KK_Muzik");
            Assert.Equal(0.12f, muzik.volume, 3);
            // A sound ranked 1.0 takes e's channel, the lowest of the three.
            Sesler.Cal(Klip("f"), 1f, 1f, 1f);
            Assert.Equal(new[] { "a", "c", "f" }, kanal.Select(s => s.clip.name).OrderBy(n => n));
            for (int i = 0; i < 30; i++) Sesler.Guncelle(1f / 60f, false);
            // Half a second later music is at 0.054, and 150 more steps with the flag true leave
            // it at 0.066.
            Assert.Equal(0.054f, muzik.volume, 3);
            for (int i = 0; i < 150; i++) Sesler.Guncelle(1f / 60f, true);
            Assert.Equal(0.066f, muzik.volume, 3);
        }

        [Fact]
        public void Kollar_tutma_noktasi_kamerada_sarsinti_ve_kayma_sonra_dinginlik()
        {
            var o = Sahne.Kur();
            var kol = o.Kol;
            // The grip point hangs from the camera at local (0, -0.2, 0.78).
            Assert.Equal(o.Kamera.transform, kol.Tutma.parent);
            Assert.Equal(new Vector3(0f, -0.2f, 0.78f), kol.Tutma.localPosition);
            Assert.Equal(0.5f, kol.Sure("Kavra"));
            Sahne.Kare(1);
            var p0 = kol.transform.localPosition;
            // Sars tilts the arm within one frame, and by 1.1 s later its rotation is back to
            // identity.
            kol.Sars(1f);
            Sahne.Kare(1);
            Assert.True(Quaternion.Dot(kol.transform.localRotation, Quaternion.identity) < 0.99999f);
            Sahne.Bekle(1.1f);
            Assert.Equal(1f, Quaternion.Dot(kol.transform.localRotation, Quaternion.identity), 5);
            // Within 12 frames Kaydi sets Kaymis and lowers the arm by more than 0.03, and Kaymis
            // clears after 1.5 s.
            kol.Kaydi(1f);
            Sahne.Kare(12);
            Assert.True(kol.Kaymis);
            Assert.True(kol.transform.localPosition.y < p0.y - 0.03f);
            Sahne.Bekle(1.5f);
            Assert.False(kol.Kaymis);
        }

        [Fact]
        public void Kollar_klipleri_adiyla_bulur_bosta_dongusunu_kavra_disinda_siraya_koyar()
        {
            Sahne.Sifirla();
            var kam = new GameObject("Kamera").AddComponent<Camera>();
            var g = new GameObject("Kollar");
            var an = g.AddComponent<Animation>();
            // Each clip has a single curve ending at its length, so the durations range from 0.4
            // to 2 s.
            foreach (var (ad, sn) in new[] { ("Kol|Bosta", 2f), ("Kol|Kavra", 0.8f), ("Kol|FirlatSag", 0.6f), ("Kol|FirlatSol", 0.7f), ("Kol|Saplak", 0.4f) })
            {
                var c = new AnimationClip();
                c.SetCurve("", typeof(Transform), "localPosition.x", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(sn, 1f)));
                an.AddClip(c, ad);
            }
            var kol = g.AddComponent<Kollar>();
            kol.Kur(kam);
            Assert.True(an.IsPlaying("Kol|Bosta"));
            Assert.Equal(WrapMode.Loop, an["Kol|Bosta"].wrapMode);
            Assert.Equal(WrapMode.ClampForever, an["Kol|Kavra"].wrapMode);
            // Sure reports clip lengths: Kavra 0.8 and Firlat 0.6, taken from FirlatSag. Guclen
            // has no clip and reports 0.5.
            Assert.Equal(0.8f, kol.Sure("Kavra"));
            Assert.Equal(0.6f, kol.Sure("Firlat"));
            Assert.Equal(0.5f, kol.Sure("Guclen"));
            kol.Kavra();
            Assert.True(an.IsPlaying("Kol|Kavra"));
            // Kavra plays at speed 2.125 with nothing queued behind it, while Firlat(false) plays
            // FirlatSol with Bosta queued after it.
            Assert.Equal(2.125f, an["Kol|Kavra"].speed);
            Assert.Empty(an.sirada);
            kol.Firlat(false);
            Assert.True(an.IsPlaying("Kol|FirlatSol"));
            Assert.Equal(new[] { "Kol|Bosta" }, an.sirada);
        }
    }
}
