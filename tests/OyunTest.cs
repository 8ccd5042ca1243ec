/*
 * Drives Oyun through Sahne and the Ekran and Input helpers. The tests cover the idle menu, the
 * ready button bringing a loaded truck, grabbing and throwing with the mouse, per-type click rules
 * and locks, and the empty-hold countdown that leads to a WIN and a new truck.
 */
using System.Linq;
using Kargo;
using UnityEngine;
using Xunit;

namespace Testler
{
    // Başlangıç, yayına hazır olma, tıklamayla boşaltma ve kamyon döngüsü.
    public class OyunTest
    {
        [Fact]
        public void Baslangic_menuyu_gosterir_muzik_calar_kasa_kapali()
        {
            // Without the ready flag the scene stays on the menu with the hold closed and no
            // active boxes.
            var o = Sahne.Kur();
            Sahne.Kare(5);
            var ekran = Ekran.Metinler();
            Assert.Contains("[YAYINA HAZIRIM]", ekran);
            Assert.Contains("[Kodu kaydet]", ekran);
            Assert.False(o.KasaAcik);
            Assert.Empty(o.Aktif);
            // Music must already be playing on a looping KK_Muzik source.
            Assert.Contains(Object.FindObjectsByType<AudioSource>(FindObjectsInactive.Exclude, FindObjectsSortMode.None), a => a.name == "KK_Muzik" && a.loop && a.isPlaying);
        }

        [Fact]
        public void Hazir_dugmesi_yuklu_kamyonu_getirir_ve_kasayi_acar()
        {
            var o = Sahne.Kur();
            Ekran.Tikla("YAYINA HAZIRIM");
            // Two frames after the click the hold is still closed; it opens within five seconds,
            // once the truck arrives.
            Sahne.Kare(2);
            Assert.False(o.KasaAcik);
            Assert.True(Sahne.Kadar(() => o.KasaAcik, 5));
            // A full load is 32 boxes with Yuk equal to TamYuk, and the HUD shows this as KALAN
            // %100.
            Assert.Equal(32, o.KoliSayisi);
            Assert.Equal(o.Yuk, o.TamYuk);
            Sahne.Kare(2);
            Assert.Contains("KALAN %100", Ekran.Metinler());
            Assert.DoesNotContain("[YAYINA HAZIRIM]", Ekran.Metinler());
            // Kasadaki koliler yerinde durur.
            Sahne.Bekle(2);
            Assert.Equal(32, o.KoliSayisi);
        }

        [Fact]
        public void Fareyle_tiklanan_koli_tutulur_disari_atilir_ve_havuza_doner_sag_surukleme_bakisi_cevirir()
        {
            var o = Sahne.Kur(true);
            var p = new Vector3(960, 540);
            // Casts from the screen point into the scene to find the box under it, limited to 30
            // units and mask 256.
            Assert.True(Physics.Raycast(o.Kamera.ScreenPointToRay(p), out RaycastHit h, 30f, 256));
            var k = h.collider.GetComponent<Koli>();
            // Move, press and release of button 0 at the same point form one click.
            Input.Fare(p);
            Input.Fare(p, 0, true);
            Input.Fare(p, 0, false);
            Sahne.Kare(3);
            // The box is held first, then lands within three seconds below y -2 in the frame Bk
            // returns, leaving 31 counted.
            Assert.Equal(KoliDurum.Tutuluyor, k.durum);
            Assert.True(Sahne.Kadar(() => k.durum == KoliDurum.Yerde, 3));
            Assert.True(o.Bk(k.transform.position).y < -2f);
            Assert.Equal(31, o.KoliSayisi);
            // The landed box leaves Aktif within six seconds.
            Assert.True(Sahne.Kadar(() => !o.Aktif.Contains(k), 6));

            var ileri = o.Kamera.transform.forward;
            // Dragging 200 pixels with button 1 held turns the camera so its forward gains more
            // than 0.5 in x.
            Input.Fare(p, 1, true);
            Input.Fare(p + new Vector3(200, 0), 1, true);
            Input.Fare(p + new Vector3(200, 0), 1, false);
            Sahne.Kare(4);
            Assert.True(o.Kamera.transform.forward.x > ileri.x + 0.5f);
        }

        [Fact]
        public void Sandik_dort_tik_bant_bir_tik_kilitliyken_tik_islemez()
        {
            var o = Sahne.Kur(true);
            var s = o.Aktif.First(k => k.tur == KoliTur.Sandik);
            // A Sandik stays inside for three clicks; the fourth grabs it, and it flies within two
            // seconds.
            for (int i = 0; i < 3; i++)
            {
                o.Tikla(s, true);
                Sahne.Kare(1);
                Assert.Equal(KoliDurum.Icerde, s.durum);
            }
            o.Tikla(s, true);
            Assert.Equal(KoliDurum.Tutuluyor, s.durum);
            Assert.True(Sahne.Kadar(() => s.durum == KoliDurum.Ucuyor, 2));

            // A Bant gift tapes an active box. One click only strips the tape and hides its
            // object, and the box stays inside.
            HediyeEylem.Ornek.Uygula("Bant", 1, "Bora", "");
            Assert.True(Sahne.Kadar(() => o.Aktif.Any(k => k.bantli), 3));
            var b = o.Aktif.First(k => k.bantli);
            o.Tikla(b, true);
            Assert.False(b.bantli);
            Assert.False(b.bant.activeSelf);
            Assert.Equal(KoliDurum.Icerde, b.durum);

            // During Kilitle's one-second lock a click neither counts a tik nor moves the box;
            // after 1.1 s one click grabs it.
            o.Kilitle(1f);
            o.Tikla(b, true);
            Assert.Equal(0, b.tik);
            Assert.Equal(KoliDurum.Icerde, b.durum);
            Sahne.Bekle(1.1f);
            o.Tikla(b, true);
            Assert.Equal(KoliDurum.Tutuluyor, b.durum);
        }

        [Fact]
        public void Bosalan_kasa_geri_sayimdan_sonra_WIN_sayar_yeni_kamyon_gelir_gelen_koli_sayimi_keser()
        {
            var o = Sahne.Kur(true);
            Sahne.Bosalt(o);
            // A gift box arriving clears BosAninda. The test then waits until that box is in and
            // YukGeliyor is false.
            Assert.True(Sahne.Kadar(() => o.BosAninda, 3));
            HediyeEylem.Ornek.Uygula("Koli", 1, "Ada", "");
            Sahne.Kare(2);
            Assert.False(o.BosAninda);
            Assert.True(Sahne.Kadar(() => o.KoliSayisi == 1 && !HediyeEylem.Ornek.YukGeliyor, 3));
            Sahne.Bosalt(o);
            Assert.True(Sahne.Kadar(() => o.BosAninda, 3));
            // No WIN is counted 2.5 s after emptying, but one is counted within a further second,
            // and the hold closes.
            Sahne.Bekle(2.5f);
            Assert.Equal(0, o.Win);
            Assert.True(Sahne.Kadar(() => o.Win == 1, 1));
            Assert.False(o.KasaAcik);
            Sahne.Kare(1);
            Assert.Contains("WIN!", Ekran.Metinler());
            // The next truck opens with 32 boxes and the HUD shows WIN 1.
            Assert.True(Sahne.Kadar(() => o.KasaAcik, 5));
            Assert.Equal(32, o.KoliSayisi);
            Sahne.Kare(2);
            Assert.Contains("WIN 1", Ekran.Metinler());
        }
    }
}
