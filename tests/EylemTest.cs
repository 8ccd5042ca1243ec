/*
 * Tests each action name passed to HediyeEylem.Uygula against the truck load of an Oyun built by
 * Sahne.Kur(true), and checks how events turn into actions through the settings. Every test first
 * calls Kur, which replaces the shared Oyun, then applies actions and advances time with
 * Sahne.Kare, Sahne.Bekle or Sahne.Kadar before reading counts, load values and screen text. Say
 * counts only crates of a type that are still in the Icerde state.
 */
using System.Collections.Generic;
using System.Linq;
using Kargo;
using ObneRex;
using UnityEngine;
using Xunit;

namespace Testler
{
    // Her eylemin kasaya etkisi (HediyeEylem.Uygula) ve olayların ayar üzerinden eyleme dönmesi.
    public class EylemTest
    {
        /// <summary>
        /// The field is shared by all tests in the class; xUnit runs tests of one class one after
        /// another by default, and each test's Kur replaces it before it is used.
        /// </summary>
        static Oyun o;
        static HediyeEylem H => HediyeEylem.Ornek;

        static void Kur() => o = Sahne.Kur(true);
        static int Say(KoliTur t) => o.Aktif.Count(k => k.tur == t && k.durum == KoliDurum.Icerde);

        [Fact]
        public void Koli_yagmur_ve_sandik_kasaya_koli_atar_etiketleriyle()
        {
            Kur();
            Assert.True(H.Uygula("Koli", 2, "Ayşe", ""));
            Assert.True(H.Uygula("KoliYagmuru", 1, "Can", ""));
            Assert.True(H.Uygula("Sandik", 1, "Ece", ""));
            Assert.False(H.Uygula("Yok", 1, "Ece", ""));
            Assert.True(H.YukGeliyor);
            Assert.True(Sahne.Kadar(() => !H.YukGeliyor, 10));
            // The load starts at 32 crates; Koli ×2 adds 2, one KoliYagmuru adds 6 and one Sandik
            // adds 1, giving 41, and Koli ×6 later brings it to 47.
            Assert.Equal(32 + 2 + 6 + 1, o.KoliSayisi);
            Assert.Equal(3, Say(KoliTur.Sandik));
            // On failure, the message lists the type, state and Bk position of every crate found
            // outside the truck.
            Assert.True(o.Aktif.All(k => o.Icinde(k)), string.Join(";", o.Aktif.Where(k => !o.Icinde(k)).Select(k => k.tur + " " + k.durum + o.Bk(k.transform.position))));
            var ekran = Ekran.Metinler();
            // Ayşe's two crates carry one label each, while Can's rain of six crates shows his
            // name only once.
            Assert.Equal(2, ekran.Count(m => m == "Ayşe"));
            Assert.Single(ekran, "Can");
            H.Uygula("Koli", 6, "Deniz", "");
            Assert.True(Sahne.Kadar(() => !H.YukGeliyor, 10));
            Assert.Equal(32 + 2 + 6 + 1 + 6, o.KoliSayisi);
        }

        [Fact]
        public void Yayli_koli_yanip_soner_tiklaninca_patlar_yerine_koliler_sacilir()
        {
            Kur();
            H.Uygula("Yayli", 1, "Deniz", "");
            Assert.True(Sahne.Kadar(() => o.Aktif.Any(k => k.Yanip), 3));
            var y = o.Aktif.First(k => k.Yanip);
            Sahne.Kare(30);
            float yuk = o.Yuk;
            o.Tikla(y, true);
            Assert.True(Sahne.Kadar(() => !H.YukGeliyor, 3));
            Assert.DoesNotContain(y, o.Aktif);
            // The load has to rise by at least a fifth of the full load over what remains once the
            // popped crate's weight is removed; with Yuk 100, Agirlik 5 and TamYuk 200 it must
            // reach 135.
            Assert.True(o.Yuk - (yuk - y.Agirlik) >= o.TamYuk * 0.2f);
        }

        [Fact]
        public void Kafes_vincle_iner_uc_vurusta_acilir_icindeki_uc_koli_kasada_kalir()
        {
            Kur();
            H.Uygula("Kafes", 1, "Elif", "");
            Assert.True(Sahne.Kadar(() => o.Aktif.Any(k => k.tur == KoliTur.Kafes), 2));
            var k = o.Aktif.First(x => x.tur == KoliTur.Kafes);
            Assert.True(k.rb.isKinematic);
            // A click while the cage still hangs kinematic from the crane is not counted, so tik
            // stays 0.
            o.Tikla(k, true);
            Assert.Equal(0, k.tik);
            Assert.True(Sahne.Kadar(() => !k.rb.isKinematic, 4));
            o.Tikla(k, true);
            o.Tikla(k, true);
            Assert.True(H.YukGeliyor);
            Assert.Equal(2, k.tik);
            // Once released, the cage opens on its third counted click and leaves a Buyuk, an Orta
            // and a Kucuk crate, in that order.
            o.Tikla(k, true);
            Sahne.Kare(1);
            Assert.Equal(3, o.Aktif.Count(x => x.kafesten));
            Assert.Equal(new[] { KoliTur.Buyuk, KoliTur.Orta, KoliTur.Kucuk }, o.Aktif.Where(x => x.kafesten).Select(x => x.tur));
            Assert.True(Sahne.Kadar(() => !o.Aktif.Contains(k) && !H.YukGeliyor, 4));
            Assert.True(o.Aktif.Where(x => x.kafesten).All(x => o.Icinde(x) && x.durum == KoliDurum.Icerde));
        }

        [Fact]
        public void Bant_en_yakin_kolileri_bantlar()
        {
            Kur();
            H.Uygula("Bant", 1, "Onur", "");
            Sahne.Bekle(2);
            Assert.Equal(6, o.Aktif.Count(k => k.bantli && k.bant.activeSelf));
        }

        [Fact]
        public void Kopuk_el_vurur_kollari_kilitler_yildizlar_doner_sonra_kilit_acilir()
        {
            Kur();
            H.Uygula("Tokat", 1, "Selin", "");
            Assert.True(Sahne.Kadar(() => o.Kilitli, 2));
            Sahne.Kare(20);
            var ps = Object.FindObjectsByType<ParticleSystem>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Single(p => p.name == "Saplak_Kivilcim");
            Assert.True(ps.particleCount > 0);
            Assert.True(o.Kol.Kaymis);
            Assert.True(Sahne.Kadar(() => !o.Kilitli, 3.1f));
        }

        [Fact]
        public void Forklift_ve_vakum_yukun_bir_kismini_goturur_agir_sandik_emilmez()
        {
            Kur();
            H.Uygula("Forklift", 1, "Burak", "");
            Sahne.Bekle(8);
            // After eight seconds the forklift must have brought the load down to at most 82% of
            // the full load.
            Assert.True(o.Yuk <= o.TamYuk * 0.82f);
            float yuk = o.Yuk;
            int sandik = Say(KoliTur.Sandik);
            H.Uygula("Vakum", 1, "Ceren", "");
            Sahne.Bekle(7);
            Assert.True(o.Yuk <= yuk - o.TamYuk * 0.15f);
            // The vacuum has to remove at least another 15% of the full load without taking any
            // Sandik crate.
            Assert.Equal(sandik, Say(KoliTur.Sandik));
        }

        [Fact]
        public void Guc_eldiveni_sure_verir_tek_tikta_sandigi_alir()
        {
            Kur();
            H.Uygula("GucEldiven", 2, "Ada", "");
            Sahne.Kare(1);
            Assert.True(o.Kol.GucAcik);
            // Two units give about 24 seconds, 12 each, a little less after one frame.
            Assert.InRange(H.GucKalan, 23f, 24f);
            var s = o.Aktif.First(k => k.tur == KoliTur.Sandik);
            o.Tikla(s, true);
            Assert.Equal(KoliDurum.Tutuluyor, s.durum);
            Sahne.Bekle(24);
            Assert.False(o.Kol.GucAcik);
        }

        [Fact]
        public void Sarsinti_arka_kolileri_geri_iter_kamyon_yerine_doner()
        {
            Kur();
            var once = o.Aktif.ToDictionary(k => k, k => o.Bk(k.transform.position));
            H.Uygula("Sarsinti", 1, "Ece", "");
            Sahne.Bekle(3);
            Assert.Equal(Vector3.zero, o.Kamyon.position);
            Assert.Contains(o.Aktif, k => o.Bk(k.transform.position).y < once[k].y - 0.3f);
        }

        [Fact]
        public void Kalkan_geri_sayimda_yardimla_acilir_bir_engelleyici_hediyeyi_yutar()
        {
            Kur();
            H.Uygula("Forklift", 1, "Ada", "");
            Assert.False(H.KalkanVar);
            Sahne.Bosalt(o);
            // The scene is emptied so that the countdown starts; a helpful action given during it,
            // here Sarsinti, grants the shield.
            Assert.True(Sahne.Kadar(() => o.BosAninda, 8));
            H.Uygula("Sarsinti", 1, "Ada", "");
            Assert.True(H.KalkanVar);
            // The blocking gift is still accepted but the shield absorbs it, so no load arrives;
            // the next Koli gets through.
            Assert.True(H.Uygula("KoliYagmuru", 3, "Can", ""));
            Assert.False(H.KalkanVar);
            Assert.False(H.YukGeliyor);
            H.Uygula("Koli", 1, "Can", "");
            Assert.True(H.YukGeliyor);
        }

        [Fact]
        public void Olaylar_fabrika_ayariyla_eyleme_doner_ve_akista_gorunur()
        {
            Kur();
            KKOlay Ol(string tur, string hediye = null, string metin = null) =>
                new KKOlay { Tur = tur, HediyeAd = hediye, Metin = metin, Adet = 1, Kisi = new KKKisi { Id = "k", Ad = "Kaan" } };
            var beklenen = new Dictionary<KKOlay, string>
            {
                { Ol("gift", "hand_hearts"), "Sandik" }, { Ol("gift", "Bilinmeyen Hediye"), "Koli" },
                { Ol("chat", metin: "KATIL lütfen"), "Koli" }, { Ol("chat", metin: "merhaba"), null },
                { Ol("like"), "Koli" }, { Ol("follow"), "Sandik" }, { Ol("share"), "KoliYagmuru" }, { Ol("member"), null },
            };
            foreach (var kv in beklenen)
            {
                Arayuz.Ornek.TestOlay(kv.Key);
                Assert.Equal(kv.Value, kv.Key.Aksiyon);
            }
            Sahne.Kare(1);
            Assert.Contains("@Kaan: KATIL lütfen → Koli", Ekran.Metinler().SelectMany(m => m.Split('\n')));
            // hand_hearts and follow both map to Sandik, so the Sandik count inside grows by two,
            // to four.
            Assert.True(Sahne.Kadar(() => Say(KoliTur.Sandik) == 2 + 2, 5));
        }

        [Fact]
        public void Guc_ve_sure_carpanlari_ayardan_gelir()
        {
            Kur();
            var ek = (Dictionary<string, object>)ObneRex.KKJson.Parse("{\"eylemAyar\":{\"Koli\":{\"guc\":2},\"GucEldiven\":{\"sure\":0.5}}}");
            KKAyar.Birlestir(KKAyar.Etkin, ek);
            H.Uygula("Koli", 2, "Ada", "");
            H.Uygula("GucEldiven", 1, "Ada", "");
            // The glove's sure factor of 0.5 turns 12 seconds into 6, and Koli's guc of 2 turns
            // two crates into four, giving 36.
            Assert.InRange(H.GucKalan, 5.9f, 6f);
            Assert.True(Sahne.Kadar(() => o.KoliSayisi == 32 + 4, 5));
        }
    }
}
