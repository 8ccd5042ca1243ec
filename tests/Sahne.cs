/*
 * Resets the engine into a temporary folder, builds Oyun as the player would, and steps frames at
 * 60 per game second. Kadar gives the other tests a bounded wait. Parallel runs are off because
 * every test uses the static engine.
 */
using System;
using System.IO;
using Kargo;
using ObneRex;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Testler
{
    // Motoru sıfırlar, oyunu oynatıcının kurduğu gibi kurar ve kareleri döndürür.
    static class Sahne
    {
        public static Oyun Kur(bool hazir = false)
        {
            Sifirla();
            var o = new GameObject("Sahne").AddComponent<Oyun>();
            Kare(1);
            if (hazir)
            {
                Arayuz.Ornek.TestHazir();
                // The wait result is ignored, so callers get the scene even if the hold never
                // opened.
                Kadar(() => o.KasaAcik, 5);
            }
            return o;
        }

        public static void Sifirla()
        {
            var kl = Path.Combine(Path.GetTempPath(), "kargo-test");
            // Deleting the folder first gives each test an empty data folder.
            if (Directory.Exists(kl)) Directory.Delete(kl, true);
            Motor.Sifirla(kl);
            // Aracı yok: bağlantı hemen düşer.
            KKBaglanti.Adres = "ws://localhost:9/";
        }

        public static void Kare(int n)
        {
            for (int i = 0; i < n; i++) Motor.Kare();
        }

        /// <summary>
        /// Rounds up at 60 frames per second, so 1.1 s gives 66 frames.
        /// </summary>
        public static void Bekle(float sn) => Kare(Mathf.CeilToInt(sn * 60f));

        /// <summary>Kasadaki her koliye, boşalana dek tıklar.</summary>
        public static void Bosalt(Oyun o)
        {
            Assert.True(Kadar(() =>
            {
                // Works on a snapshot of Aktif taken before this pass's clicks.
                foreach (var k in o.Aktif.ToArray())
                    if (k.durum == KoliDurum.Icerde) o.Tikla(k, true);
                return o.KoliSayisi == 0;
            }, 120));
        }

        /// <summary>Koşul tutana dek kare döndürür (oyun saniyesiyle sınırlı); tuttuysa true.</summary>
        public static bool Kadar(Func<bool> kosul, float sn, int uyku = 0)
        {
            // Checks before every frame, so 5 s allows 300 frames plus one final check. uyku adds
            // real milliseconds between frames.
            for (int i = 0; i < sn * 60; i++)
            {
                if (kosul()) return true;
                Motor.Kare();
                if (uyku > 0) System.Threading.Thread.Sleep(uyku);
            }
            return kosul();
        }
    }
}
