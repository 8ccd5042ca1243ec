/*
 * Integration tests that run the connection component, the game and the sample screen against an
 * Araci.Sunucu listening on a free loopback port. Each test calls Kur to reset the scene and point
 * KKBaglanti.Adres at that port, adds components to the returned object, and then asserts that
 * Sahne.Kadar reports each awaited condition. The assertions cover the messages the client sends
 * (merhaba, kod, hazir), settings from the server merged into KKAyar.Etkin, a rejected code
 * keeping demo mode, reconnecting after a failed first attempt, and how the sample screen lists
 * live events with their actions.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Kargo;
using ObneRex;
using UnityEngine;
using Xunit;

namespace Testler
{
    // Aracı yerine geçen sunucuya karşı bağlantı, oyun ve örnek ekran.
    public class BaglantiTest
    {
        /// <summary>
        /// Port 0 lets the operating system pick any free loopback port; the listener is stopped at
        /// once so that the test server or HttpListener can bind that number.
        /// </summary>
        public static int BosPort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        /// <summary>
        /// Adres is set here, before the tests add KKBaglanti or Oyun to the returned object, so
        /// the connection targets this test's port.
        /// </summary>
        static GameObject Kur(int port)
        {
            Sahne.Sifirla();
            KKBaglanti.Adres = $"ws://localhost:{port}/";
            return new GameObject("Sahne");
        }

        /// <summary>
        /// A gift event for id 99 with one unit, 5 tokens and the sender Ada; the last test changes
        /// the name to Rose and the id to 0, the only place "99" occurs.
        /// </summary>
        const string HEDIYE = "{\"tip\":\"olay\",\"tur\":\"gift\",\"hediyeAd\":\"x\",\"hediyeId\":99,\"adet\":1,\"jeton\":5,\"kisi\":{\"id\":\"1\",\"ad\":\"Ada\",\"avatar\":\"\"}}";

        [Fact]
        public void Oyun_araciya_baglanir_kod_reddedilir_ayar_birlesir_canli_olay_eyleme_doner()
        {
            int port = BosPort();
            // The server's settings map gift 99 to Sandik and the giris event to Koli.
            using var a = new Araci.Sunucu(port, "{\"hediyeler\":[{\"hediyeId\":99,\"aksiyon\":\"Sandik\"}],\"olaylar\":{\"giris\":\"Koli\"}}");
            var gelen = new ConcurrentQueue<string>();
            a.Geldi += gelen.Enqueue;
            var o = Kur(port).AddComponent<Oyun>();
            var b = KKBaglanti.Ornek;
            KKDurum durum = null;
            string not = null;
            KKOlay olay = null;
            b.DurumDegisti += d => durum = d;
            b.KodGerekli += m => not = m;
            b.Olay += x => olay = x;
            Assert.True(Sahne.Kadar(() => not != null, 5, 10));
            Assert.True(durum.Ok);
            Assert.Contains("{\"tip\":\"merhaba\",\"kod\":\"\"}", gelen);
            var olaylar = ObneRex.KKJson.Obj(KKAyar.Etkin, "olaylar");
            Assert.Equal("Koli", ObneRex.KKJson.Str(olaylar, "giris", null));
            // begeni is absent from the server's settings, so its Koli has to come from the
            // settings already in KKAyar.Etkin, which the merge keeps.
            Assert.Equal("Koli", ObneRex.KKJson.Str(olaylar, "begeni", null));

            // Saving ABC-1 sends a kod message; the server cannot confirm it, so demo mode stays
            // on and nothing is stored under KKKod.
            Ekran.Yaz("ABC-1");
            Ekran.Tikla("Kodu kaydet");
            Assert.True(Sahne.Kadar(() => Ekran.Metinler().Contains("Kod doğrulanamadı: lisans sunucusuna ulaşılamıyor"), 5, 10));
            Assert.Contains("{\"tip\":\"kod\",\"kod\":\"ABC-1\"}", gelen);
            Assert.True(b.Demo);
            Assert.Equal("", PlayerPrefs.GetString("KKKod", ""));

            Ekran.Tikla("YAYINA HAZIRIM");
            Assert.True(Sahne.Kadar(() => gelen.Contains("{\"tip\":\"hazir\"}") && o.KasaAcik, 5, 10));
            Assert.Contains("DEMO", Ekran.Metinler());
            a.Gonder(HEDIYE);
            Assert.True(Sahne.Kadar(() => olay != null, 5, 10));
            Assert.Equal("Sandik", olay.Aksiyon);
            Assert.Equal(99, olay.HediyeId);
            Assert.Equal(5, olay.Jeton);
            Assert.Equal("Ada", olay.Kisi.Ad);
            // Three is the total of active Sandik crates, not the number added by this gift.
            Assert.True(Sahne.Kadar(() => o.Aktif.Count(k => k.tur == KoliTur.Sandik) == 3, 3));
        }

        [Fact]
        public async Task Araci_yokken_serit_hata_gosterir_kod_gecersiz_dokununca_yeniden_baglanir()
        {
            int port = BosPort();
            var go = Kur(port);
            var b = go.AddComponent<KKBaglanti>();
            go.AddComponent<KKOrnekEkran>();
            KKDurum durum = null;
            b.DurumDegisti += d => durum = d;
            Assert.True(Sahne.Kadar(() => durum != null, 5, 10));
            Assert.False(durum.Ok);
            // With no server on the port, KodGir still returns a result, marked not valid with the
            // reason that there is no connection.
            var s = await b.KodGir("X");
            Assert.False(s.Gecerli);
            Assert.Equal("Aracıya bağlı değil", s.Neden);
            Sahne.Kare(1);
            // The failure strip is matched with its leading bracket, the same form in which the
            // last test looks for the YAYINA HAZIRIM button.
            Assert.Contains(Ekran.Metinler(), m => m.StartsWith("[Aracıya bağlanılamadı"));
            // The server starts only now, on the port the first attempt failed on, so durum
            // becomes Ok only through the reconnect the click triggers.
            using var a = new Araci.Sunucu(port, null);
            Ekran.Tikla("Aracıya bağlanılamadı");
            Assert.True(Sahne.Kadar(() => durum.Ok, 5, 10));
        }

        [Fact]
        public void Ornek_ekran_kod_girisini_ve_olaylari_aksiyonlariyla_listeler()
        {
            int port = BosPort();
            using var a = new Araci.Sunucu(port, null);
            var go = Kur(port);
            go.AddComponent<KKBaglanti>();
            go.AddComponent<KKOrnekEkran>();
            Assert.True(Sahne.Kadar(() => Ekran.Metinler().Contains("Tam sürüm için oyun kodunu gir"), 5, 10));
            Assert.Contains("DEMO", Ekran.Metinler());
            Assert.Contains("<>", Ekran.Metinler());
            a.Gonder("{\"tip\":\"olay\",\"tur\":\"chat\",\"metin\":\"katıl\",\"kisi\":{\"ad\":\"Can\"}}");
            a.Gonder("{\"tip\":\"olay\",\"tur\":\"like\",\"adet\":9,\"kisi\":{\"ad\":\"Ece\"}}");
            a.Gonder("{\"tip\":\"olay\",\"tur\":\"member\",\"kisi\":{\"ad\":\"Dila\"}}");
            a.Gonder(HEDIYE.Replace("\"x\"", "\"Rose\"").Replace("99", "0"));
            Assert.True(Sahne.Kadar(() => Ekran.Metinler().Contains("@Ada ×1 → Koli"), 5, 10));
            var e = Ekran.Metinler();
            // The events go out as chat, like, member, gift, and the list shows the newest first;
            // the like from Ece gets no line starting with @, and the renamed gift with id 0
            // resolves to Koli.
            Assert.Equal(new[] { "@Ada ×1 → Koli", "@Dila katıldı", "@Can: katıl → Koli" }, e.Where(m => m.StartsWith("@")));
            Ekran.Tikla("YAYINA HAZIRIM");
            Sahne.Kare(2);
            Assert.DoesNotContain("[YAYINA HAZIRIM]", Ekran.Metinler());
        }
    }
}
