/*
 * Runs a whole unattended session driven by OtoTest. Console output is captured and must show a
 * WIN and the spring-box message, and named screenshots must exist afterwards.
 */
using System;
using System.IO;
using System.Linq;
using Kargo;
using UnityEngine;
using Xunit;

namespace Testler
{
    public class OtomatikTest
    {
        [Fact]
        public void Otomatik_oturum_hediyelerle_WIN_alir_goruntuleri_yazar_ve_kapanir()
        {
            var o = Sahne.Kur();
            o.gameObject.AddComponent<OtoTest>();
            var yaz = new StringWriter();
            var eski = Console.Out;
            Console.SetOut(yaz);
            // The console is restored in finally even if the wait of up to 400 game seconds fails.
            try { Assert.True(Sahne.Kadar(() => Motor.Bitti, 400)); }
            finally { Console.SetOut(eski); }
            string log = yaz.ToString();
            Assert.Contains(" WIN ·", log);
            Assert.Contains("yaylı koliye dokunuldu", log);
            var kl = Path.Combine(Application.persistentDataPath, "otomatik");
            // Spaces are stripped before lookup, so 21_Bilinmeyen Hediye is checked as
            // 21_BilinmeyenHediye.png.
            foreach (var ad in new[] { "00_menu", "01_baslangic", "04_bakis_yukari", "14a_SaplakGiris", "15b_Patlama", "21_Bilinmeyen Hediye", "30_bosaltma", "40_win", "41_yeni_kamyon" })
                Assert.True(File.Exists(Path.Combine(kl, ad.Replace(" ", "") + ".png")), ad);
            Assert.True(o.Win >= 1);
        }
    }
}
