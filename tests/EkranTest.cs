/*
 * Checks what the on-screen UI shows for a scene built by Sahne.Kur(true): the indicators, the
 * event feed, short banners, the slap flash and the name tags that follow crates. Text is read
 * through Ekran.Metinler, and time is advanced with Sahne.Kare and Sahne.Bekle before the fading
 * parts are checked again.
 */
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Kargo;
using ObneRex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Testler
{
    // Göstergeler, olay akışı, afişler, şaplak flaşı ve isim etiketleri.
    public class EkranTest
    {
        /// <summary>
        /// Finds the one active Image named Flas and returns its alpha; Single throws if there is
        /// none or more than one.
        /// </summary>
        static float Flas() => Object.FindObjectsByType<Image>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Single(i => i.name == "Flas").color.a;

        [Fact]
        public void Gostergeler_akis_afis_ve_saplak_flasi_gorunur_sonra_soner()
        {
            Sahne.Kur(true);
            // One unit of GucEldiven shows as 12 seconds; the Rose gift appears as "@Ada ×2 →
            // Koli", while the like from Can never reaches the feed.
            HediyeEylem.Ornek.Uygula("GucEldiven", 1, "Ada", "");
            Arayuz.Ornek.TestOlay(new KKOlay { Tur = "gift", HediyeAd = "Rose", Adet = 2, Kisi = new KKKisi { Ad = "Ada" } });
            Arayuz.Ornek.TestOlay(new KKOlay { Tur = "like", Adet = 2, Kisi = new KKKisi { Ad = "Can" } });
            Arayuz.Ornek.KucukAfis("KALKAN");
            Arayuz.Ornek.Saplak();
            Sahne.Kare(1);
            var e = Ekran.Metinler();
            Assert.Contains(e, m => m.StartsWith("KALAN %"));
            foreach (var m in new[] { "WIN 0", "DEMO", "GÜÇ ELDİVENİ 12 sn", "@Ada ×2 → Koli", "KALKAN" }) Assert.Contains(m, e);
            Assert.DoesNotContain(e, m => m.Contains("@Can"));
            Assert.True(Flas() > 0.5f);
            Sahne.Bekle(1.6f);
            Assert.DoesNotContain("KALKAN", Ekran.Metinler());
            Assert.Equal(0f, Flas());
        }

        [Fact]
        public void Isim_etiketi_hedefi_izler_avatari_yukler_suresi_dolunca_ya_da_birakilinca_gider()
        {
            var o = Sahne.Kur(true);
            int port = BaglantiTest.BosPort();
            var l = new HttpListener();
            l.Prefixes.Add($"http://localhost:{port}/");
            l.Start();
            // The server answers a single request with a 3×2 PNG, which is why the loaded
            // texture's width is checked against 3.
            Task.Run(async () =>
            {
                var c = await l.GetContextAsync();
                var png = new Texture2D(3, 2).EncodeToPNG();
                await c.Response.OutputStream.WriteAsync(png);
                c.Response.Close();
            });
            var k = o.Aktif[0];
            var et = Arayuz.Ornek.EtiketEkle(k.transform, "Elif", $"http://localhost:{port}/a.png", 0.5f, 2);
            var et2 = Arayuz.Ornek.EtiketEkle(o.Aktif[1].transform, "Onur", "", 0.5f, 30);
            // tuval[0] is taken to be Elif's canvas because FindObjectsByType in the stub returns
            // objects in creation order.
            var tuval = Object.FindObjectsByType<Canvas>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Where(c => c.renderMode == RenderMode.WorldSpace).ToArray();
            Assert.Equal(2, tuval.Length);
            var foto = tuval[0].GetComponentInChildren<RawImage>(true);
            Assert.True(Sahne.Kadar(() => foto.texture != null, 1, 20));
            Assert.True(foto.enabled);
            Assert.Equal(3, foto.texture.width);
            l.Stop();
            k.transform.position += Vector3.right;
            Sahne.Kare(1);
            // The tag keeps an offset of 0.5 upward from its target, the third argument given to
            // EtiketEkle.
            Assert.Equal(k.transform.position + Vector3.up * 0.5f, tuval[0].transform.position);
            Assert.Contains("Elif", Ekran.Metinler());
            // Birak(0) removes Onur's tag right away, while Elif's tag is removed only after its
            // 2-second lifetime runs out.
            et2.Birak(0f);
            Sahne.Kare(1);
            Assert.DoesNotContain("Onur", Ekran.Metinler());
            Assert.Contains("Elif", Ekran.Metinler());
            Sahne.Bekle(2);
            Assert.DoesNotContain("Elif", Ekran.Metinler());
        }
    }
}
