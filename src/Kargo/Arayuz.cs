/*
 * Everything on screen, built in code on one screen-space canvas: the menu until the streamer is
 * ready (code entry, the broker's note, the ready button), then the load left, the WIN count, the
 * power glove's seconds, DEMO, the last events, banners and the slap flash; the status strip shows
 * in both. Name tags are separate world-space canvases that follow their target. Each live event
 * from the connection is handed to HediyeEylem. Music volume is updated here every frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using ObneRex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Kargo
{
    // Ekran: menü, oyun göstergeleri, olay akışı, afişler ve isim etiketleri.
    public class Arayuz : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake so that other scripts can reach the screen without a reference, for example
        /// to call KucukAfis, Saplak or EtiketEkle.
        /// </summary>
        public static Arayuz Ornek;

        // Bir hedefin üstünde duran isim etiketi; süresi dolunca ya da bırakılınca gider.
        public class Etiket
        {
            internal GameObject go;
            internal Transform hedef;
            internal float yukseklik, bitis;
            internal RawImage foto;

            public void Birak(float gecikme)
            {
                // Min means a tag's lifetime can only be shortened here: with 10 seconds left,
                // Birak(2) leaves 2, but Birak(20) keeps the 10. Update destroys the tag once
                // Time.time reaches bitis.
                bitis = Mathf.Min(bitis, Time.time + gecikme);
            }
        }

        static readonly HttpClient http = new HttpClient();
        Font yazi;
        Transform tuval;
        GameObject menu, hud;
        InputField kodAlani;
        Text kodNot, kalan, win, guc, demo, akis, afis, buyukAfis, serit;
        Image flas;
        /// <summary>
        /// seritBitis starts at -1 so the status strip stays hidden until the first status arrives.
        /// The other end times start at 0 and have already passed, so their texts begin empty.
        /// </summary>
        float afisBitis, buyukAfisBitis, seritBitis = -1f, flasBitis;
        /// <summary>
        /// Holds the WIN count seen on the previous frame; Update compares against it to notice a
        /// new win.
        /// </summary>
        int sonWin;
        readonly List<string> son = new List<string>();
        readonly List<Etiket> etiketler = new List<Etiket>();

        void Awake()
        {
            Ornek = this;
            // The built-in legacy font is used for every Text that Yazi creates, so no font asset
            // has to ship.
            yazi = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            var g = new GameObject("Tuval", typeof(RectTransform));
            g.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            // The GraphicRaycaster and the EventSystem with its input module are what let the
            // buttons and the input field receive clicks and keys; without them the menu would
            // draw but not respond.
            g.AddComponent<GraphicRaycaster>();
            tuval = g.transform;
            var es = new GameObject("EventSystem");
            es.AddComponent<EventSystem>();
            es.AddComponent<StandaloneInputModule>();

            var orta = new Vector2(0.5f, 0.5f);
            // Yer sets the anchors and the pivot to the same point, so each position below is an
            // offset in pixels from that point of the parent. The menu is a 560x520 panel centred
            // on screen.
            menu = Yer("Menu", tuval, orta, Vector2.zero, new Vector2(560, 520)).gameObject;
            menu.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.75f);
            Yazi(menu.transform, new Vector2(0.5f, 1f), new Vector2(0, -50), new Vector2(520, 70), 48).text = "KARGO";
            var alan = Yer("KodAlani", menu.transform, orta, new Vector2(0, 100), new Vector2(460, 56));
            alan.gameObject.AddComponent<Image>().color = Color.white;
            kodAlani = alan.gameObject.AddComponent<InputField>();
            // Limits how many characters the code field accepts before it is sent by KodKaydet.
            kodAlani.characterLimit = 20;
            kodAlani.textComponent = Yazi(alan, orta, Vector2.zero, new Vector2(440, 50), 26);
            kodAlani.textComponent.color = Color.black;
            // The placeholder is a second grey Text stacked on the input text; the InputField
            // shows it only while the field is empty.
            var ipucu = Yazi(alan, orta, Vector2.zero, new Vector2(440, 50), 26);
            ipucu.text = "Oyun kodu";
            ipucu.color = new Color(0.5f, 0.5f, 0.5f);
            kodAlani.placeholder = ipucu;
            Dugme(menu.transform, "Kodu kaydet", new Vector2(0, 30), new Vector2(300, 56), KodKaydet);
            kodNot = Yazi(menu.transform, orta, new Vector2(0, -40), new Vector2(520, 60), 22);
            Dugme(menu.transform, "YAYINA HAZIRIM", new Vector2(0, -150), new Vector2(420, 90), TestHazir);

            hud = new GameObject("Gosterge", typeof(RectTransform));
            hud.transform.SetParent(tuval, false);
            kalan = Yazi(hud.transform, new Vector2(0f, 1f), new Vector2(180, -40), new Vector2(320, 60), 40);
            win = Yazi(hud.transform, new Vector2(1f, 1f), new Vector2(-160, -40), new Vector2(280, 60), 40);
            guc = Yazi(hud.transform, new Vector2(0f, 1f), new Vector2(180, -100), new Vector2(320, 50), 28);
            demo = Yazi(hud.transform, new Vector2(0.5f, 1f), new Vector2(0, -40), new Vector2(300, 60), 36);
            // The event feed is anchored to the middle of the right edge and aligned top-left, so
            // new lines stack downward from its top.
            akis = Yazi(hud.transform, new Vector2(1f, 0.5f), new Vector2(-260, 0), new Vector2(480, 400), 24);
            akis.alignment = TextAnchor.UpperLeft;
            afis = Yazi(hud.transform, orta, new Vector2(0, 200), new Vector2(900, 80), 52);
            buyukAfis = Yazi(hud.transform, orta, new Vector2(0, 40), new Vector2(900, 200), 140);
            // Sized to the screen once in Awake, so the flash covers the window as it was at
            // start-up. raycastTarget is off so the full-screen image never swallows clicks meant
            // for the buttons.
            flas = Yer("Flas", tuval, orta, Vector2.zero, new Vector2(Screen.width, Screen.height)).gameObject.AddComponent<Image>();
            flas.color = Color.clear;
            flas.raycastTarget = false;

            // The status strip is a button: clicking it passes the tap to the connection through a
            // null-conditional call, so nothing happens if there is no connection. Its label
            // becomes serit, and the button object is the one Update shows and hides.
            var s = Dugme(tuval, "", new Vector2(0, -Screen.height / 2f + 40), new Vector2(900, 50), () => KKBaglanti.Ornek?.DurumSeridineDokunuldu());
            serit = s.GetComponentInChildren<Text>();
            serit.color = Color.white;
            s.GetComponent<Image>().color = new Color(0.1f, 0.1f, 0.1f, 0.8f);
        }

        void Start()
        {
            var b = KKBaglanti.Ornek;
            // Without a connection nothing is subscribed. Update then keeps the menu open, because
            // b is null there too.
            if (b == null) return;
            // The connection's requests for a code show up as the note under the code field.
            b.KodGerekli += m => kodNot.text = m;
            b.DurumDegisti += d =>
            {
                serit.text = d.Metin;
                // Başarı 3 saniye görünür; hata bir sonraki duruma dek kalır.
                seritBitis = d.Ok ? Time.time + 3f : float.MaxValue;
            };
            // Every live event from the connection goes through Uygula.
            b.Olay += Uygula;
        }

        // ---------------------------------------------------------------- kurulum yardımcıları

        RectTransform Yer(string ad, Transform ebeveyn, Vector2 capa, Vector2 konum, Vector2 boy)
        {
            // Each element gets its own GameObject with a RectTransform. SetParent with false
            // keeps local values, so the anchors and offsets set next are relative to the parent.
            var r = (RectTransform)new GameObject(ad, typeof(RectTransform)).transform;
            r.SetParent(ebeveyn, false);
            r.anchorMin = r.anchorMax = r.pivot = capa;
            r.anchoredPosition = konum;
            r.sizeDelta = boy;
            return r;
        }

        Text Yazi(Transform ebeveyn, Vector2 capa, Vector2 konum, Vector2 boy, int punto)
        {
            var t = Yer("Yazi", ebeveyn, capa, konum, boy).gameObject.AddComponent<Text>();
            t.font = yazi;
            t.fontSize = punto;
            t.alignment = TextAnchor.MiddleCenter;
            t.color = Color.white;
            return t;
        }

        Button Dugme(Transform ebeveyn, string metin, Vector2 konum, Vector2 boy, UnityEngine.Events.UnityAction tik)
        {
            var r = Yer("Dugme", ebeveyn, new Vector2(0.5f, 0.5f), konum, boy);
            r.gameObject.AddComponent<Image>().color = new Color(1f, 0.8f, 0.2f);
            var b = r.gameObject.AddComponent<Button>();
            b.onClick.AddListener(tik);
            var t = Yazi(r, new Vector2(0.5f, 0.5f), Vector2.zero, boy, 28);
            t.text = metin;
            t.color = Color.black;
            return b;
        }

        // ---------------------------------------------------------------- menü

        async void KodKaydet()
        {
            // The code is sent as typed. The note is cleared on success or shows the returned
            // reason, replacing any note set earlier through KodGerekli.
            var s = await KKBaglanti.Ornek.KodGir(kodAlani.text);
            kodNot.text = s.Gecerli ? "" : s.Neden;
        }

        /// <summary>"YAYINA HAZIRIM" düğmesinin yaptığı.</summary>
        public void TestHazir()
        {
            KKBaglanti.Ornek.YayinaHazirim();
        }

        // ---------------------------------------------------------------- olaylar

        void Uygula(KKOlay o)
        {
            // The gift action runs for every event type, including likes and follows that the feed
            // leaves out below. The sender's name and avatar are optional, so the null-conditional
            // passes null when there is no sender.
            HediyeEylem.Ornek.Uygula(o.Aksiyon, o.Adet, o.Kisi?.Ad, o.Kisi?.Avatar);
            string ad = o.Kisi?.Ad;
            string satir = o.Tur == "chat" ? "@" + ad + ": " + o.Metin :
                           o.Tur == "gift" ? "@" + ad + " ×" + o.Adet :
                           o.Tur == "member" ? "@" + ad + " katıldı" : null;
            // Beğeni, takip ve paylaşım listelenmez; en yeni en üstte, son altı satır.
            if (satir == null) return;
            string eylem = HediyeEylem.EylemAdi(o.Aksiyon);
            // Each feed line gets an arrow and the action name when EylemAdi returns one. For
            // example, "@ad ×5" becomes "@ad ×5 → name".
            son.Insert(0, satir + (eylem != null ? " → " + eylem : ""));
            // Inserting at the front and trimming the tail keeps the list at most six entries,
            // newest first.
            if (son.Count > 6) son.RemoveAt(son.Count - 1);
            akis.text = string.Join("\n", son);
        }

        /// <summary>Aracı olmadan bir olayı fabrika ya da geçerli ayarla eşleyip uygular.</summary>
        public void TestOlay(KKOlay o)
        {
            // The action is filled in from the active settings before the event takes the same
            // path as a live one.
            o.Aksiyon = KKAyar.AksiyonBul(KKAyar.Etkin, o);
            Uygula(o);
        }

        public void KucukAfis(string metin)
        {
            afis.text = metin;
            // The small banner stays for 1.5 seconds; Update clears the text once that time
            // passes.
            afisBitis = Time.time + 1.5f;
        }

        public void Saplak()
        {
            // Update fades the white flash from 0.8 alpha to zero over these 0.4 seconds; after
            // 0.2 seconds it is at 0.4.
            flasBitis = Time.time + 0.4f;
        }

        // ---------------------------------------------------------------- isim etiketleri

        public Etiket EtiketEkle(Transform hedef, string ad, string avatar, float yukseklik, int sn)
        {
            var g = new GameObject("Etiket", typeof(RectTransform));
            // Each tag is its own world-space canvas, so it sits in the scene and follows its
            // target instead of living on the overlay.
            g.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            ((RectTransform)g.transform).sizeDelta = new Vector2(320, 64);
            // At this scale the 320x64 canvas is about 1.28 by 0.26 world units.
            g.transform.localScale = Vector3.one * 0.004f;
            g.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.6f);
            // The tag lives for sn seconds unless Birak shortens it or its target disappears
            // first.
            var e = new Etiket { go = g, hedef = hedef, yukseklik = yukseklik, bitis = Time.time + sn };
            e.foto = Yer("Foto", g.transform, new Vector2(0f, 0.5f), new Vector2(32, 0), new Vector2(56, 56)).gameObject.AddComponent<RawImage>();
            // The photo slot stays hidden until Foto has downloaded and decoded an image.
            e.foto.enabled = false;
            Yazi(g.transform, new Vector2(0.5f, 0.5f), new Vector2(30, 0), new Vector2(250, 60), 30).text = ad;
            if (!string.IsNullOrEmpty(avatar)) StartCoroutine(Foto(e, avatar));
            etiketler.Add(e);
            // Placing the tag at once keeps it from showing for a frame at the origin before
            // Update first moves it.
            Izle(e);
            return e;
        }

        IEnumerator Foto(Etiket e, string adres)
        {
            // The shared HttpClient downloads the image. The coroutine polls the task once per
            // frame instead of awaiting it, so the texture is created back on the main thread.
            var indir = http.GetByteArrayAsync(adres);
            while (!indir.IsCompleted) yield return null;
            // Gives up quietly if the download failed or the tag was destroyed in the meantime;
            // Unity's null check on foto reports true for a destroyed object.
            if (!indir.IsCompletedSuccessfully || !e.foto) yield break;
            // The 2x2 size is only a starting size; LoadImage resizes the texture to the decoded
            // image and returns false for data it cannot decode.
            var t = new Texture2D(2, 2);
            if (!t.LoadImage(indir.Result)) yield break;
            e.foto.texture = t;
            e.foto.enabled = true;
        }

        // Hedefin üstünde durur ve kameraya döner.
        void Izle(Etiket e)
        {
            e.go.transform.position = e.hedef.position + SahneBilgi.Ornek.Yukari * e.yukseklik;
            var kam = Oyun.Ornek ? Oyun.Ornek.Kamera : null;
            // LookRotation from the camera toward the tag points the canvas's forward away from
            // the viewer, which is the way a world-space UI reads correctly. Without a camera, the
            // tag keeps its last rotation.
            if (kam) e.go.transform.rotation = Quaternion.LookRotation(e.go.transform.position - kam.transform.position, SahneBilgi.Ornek.Yukari);
        }

        // ---------------------------------------------------------------- her kare

        void Update()
        {
            var b = KKBaglanti.Ornek;
            // The menu stays open while there is no connection or the streamer has not pressed
            // ready; it also sets the music state for this frame.
            bool menuAcik = b == null || !b.YayinaHazir;
            Sesler.Guncelle(Time.deltaTime, menuAcik);
            menu.SetActive(menuAcik);
            hud.SetActive(!menuAcik);
            var o = Oyun.Ornek;
            if (o)
            {
                // The load line is shown only while the truck bed is open; between trucks it is
                // empty.
                kalan.text = o.KasaAcik ? "KALAN %" + o.Yuzde : "";
                win.text = "WIN " + o.Win;
                // A new win shows the big banner for 2.5 seconds. sonWin is updated every frame,
                // so each increase triggers the banner once.
                if (o.Win > sonWin) { buyukAfis.text = "WIN!"; buyukAfisBitis = Time.time + 2.5f; }
                sonWin = o.Win;
            }
            float gk = HediyeEylem.Ornek ? HediyeEylem.Ornek.GucKalan : 0f;
            // The seconds are rounded up, so 2.1 seconds left reads as 3 sn and the line vanishes
            // only at zero.
            guc.text = gk > 0f ? "GÜÇ ELDİVENİ " + Mathf.CeilToInt(gk) + " sn" : "";
            demo.text = b != null && b.Demo ? "DEMO" : "";
            if (Time.time >= afisBitis) afis.text = "";
            if (Time.time >= buyukAfisBitis) buyukAfis.text = "";
            // The strip's button (the label's parent) is shown only while it has text and its end
            // time has not passed.
            serit.transform.parent.gameObject.SetActive(serit.text.Length > 0 && Time.time < seritBitis);
            flas.color = new Color(1f, 1f, 1f, Mathf.Clamp01((flasBitis - Time.time) / 0.4f) * 0.8f);

            // The loop runs over a copy because expired tags are removed from the list during it.
            // A tag goes when its target is destroyed or inactive, or when its time is up;
            // otherwise it is moved to follow the target.
            foreach (var e in etiketler.ToArray())
            {
                if (!e.hedef || !e.hedef.gameObject.activeInHierarchy || Time.time >= e.bitis)
                {
                    Destroy(e.go);
                    etiketler.Remove(e);
                }
                else Izle(e);
            }
        }
    }
}
