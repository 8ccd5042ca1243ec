/*
 * Keeps one WebSocket link to the broker and turns its JSON messages into C# events for the game.
 * Baglan connects and reads frames on a thread-pool task, but each result is wrapped in an Action
 * and queued on gelen, which Update drains so that events, PlayerPrefs and state changes run on
 * Unity's main thread. Outgoing messages go through Gonder, which chains each send onto the
 * previous one. KodGir parks a TaskCompletionSource that the next kodSonuc message completes; a
 * valid code ends demo mode and is stored, so the next hello message carries it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace ObneRex
{
    // Durum şeridinde gösterilecek bağlantı durumu.
    public class KKDurum
    {
        public string Metin;
        public bool Ok;
    }

    // Girilen oyun kodunun aracıdaki sonucu.
    public class KKKodSonuc
    {
        public bool Gecerli;
        public string Neden;
    }

    // Yayıncının aracısıyla WebSocket bağlantısı. Mesajlar arka planda okunur, ana iş
    // parçacığında (Update) işlenir; olaylar ayardaki aksiyonlarıyla birlikte yayılır.
    public class KKBaglanti : MonoBehaviour
    {
        public static KKBaglanti Ornek;
        // Aracının adresi: komut satırında -araci <ws-adresi>, yoksa bu makinedeki aracı.
        public static string Adres = Arg("-araci", "ws://localhost:8765/");
        const string KOD = "KKKod";

        public event Action<string> KodGerekli;
        public event Action<KKDurum> DurumDegisti;
        public event Action<KKOlay> Olay;

        // Aracı bir kodu kabul edene dek oyun demo kipindedir.
        public bool Demo { get; private set; } = true;
        public bool YayinaHazir { get; private set; }

        private Dictionary<string, object> fabrika;
        private ClientWebSocket ws;
        private bool baglaniyor;
        private Task gonderim = Task.CompletedTask;
        private readonly ConcurrentQueue<Action> gelen = new ConcurrentQueue<Action>();
        private TaskCompletionSource<KKKodSonuc> kodBekleyen;
        /// <summary>
        /// The code last sent, in hello or in kod; it is what gets saved on a valid kodSonuc,
        /// because the reply does not carry the code.
        /// </summary>
        private string sonKod;

        /// <summary>
        /// Returns the argument right after the first occurrence of ad, or yok when ad is absent or
        /// is the last argument: "-araci X" gives X, while a trailing "-araci" gives the default.
        /// </summary>
        static string Arg(string ad, string yok)
        {
            string[] a = Environment.GetCommandLineArgs();
            int i = Array.IndexOf(a, ad);
            return i >= 0 && i + 1 < a.Length ? a[i + 1] : yok;
        }

        void Awake()
        {
            Ornek = this;
            // Fabrika ayarı; aracıdan gelen ayar hep bunun üstüne birleşir.
            var t = Resources.Load<TextAsset>("KKAyar");
            // A missing resource, or JSON whose top level is not an object, leaves fabrika null.
            fabrika = t != null ? KKJson.Parse(t.text) as Dictionary<string, object> : null;
            // Gelen ayar yokken fabrika ayarı etkin olur.
            KKAyar.Birlestir(fabrika, null);
        }

        void Start()
        {
            Baglan();
        }

        void Update()
        {
            while (gelen.TryDequeue(out var a)) a();
        }

        private void Baglan()
        {
            // A connect already in flight or an open socket makes this a no-op, so repeated taps
            // on the strip start at most one attempt.
            if (baglaniyor || (ws != null && ws.State == WebSocketState.Open)) return;
            baglaniyor = true;
            var w = ws = new ClientWebSocket();
            // Read here on the main thread before Task.Run, since PlayerPrefs is a main-thread
            // Unity API; an empty string means no code was saved.
            string kod = PlayerPrefs.GetString(KOD, "");
            Task.Run(async () =>
            {
                try { await w.ConnectAsync(new Uri(Adres), CancellationToken.None); }
                catch (Exception)
                {
                    gelen.Enqueue(() => { baglaniyor = false; Durum("Aracıya bağlanılamadı (" + Adres + "). Tekrar denemek için dokun.", false); });
                    return;
                }
                gelen.Enqueue(() =>
                {
                    baglaniyor = false;
                    Durum("Aracıya bağlandı", true);
                    sonKod = kod;
                    Gonder("{\"tip\":\"merhaba\",\"kod\":" + Yazi(kod) + "}");
                    // After a reconnect the broker gets the ready message again if YayinaHazirim
                    // was called earlier.
                    if (YayinaHazir) Gonder("{\"tip\":\"hazir\"}");
                });
                var tampon = new byte[8192];
                var ms = new MemoryStream();
                try
                {
                    while (w.State == WebSocketState.Open)
                    {
                        var r = await w.ReceiveAsync(new ArraySegment<byte>(tampon), CancellationToken.None);
                        if (r.MessageType == WebSocketMessageType.Close) break;
                        // Fragments accumulate in ms until EndOfMessage: a 20000-byte message
                        // arrives in reads of at most 8192 bytes and is decoded only once whole,
                        // so a UTF-8 character split across reads stays intact.
                        ms.Write(tampon, 0, r.Count);
                        if (!r.EndOfMessage) continue;
                        string m = Encoding.UTF8.GetString(ms.ToArray());
                        ms.SetLength(0);
                        gelen.Enqueue(() => Isle(m));
                    }
                }
                catch (Exception) { }
                // A close frame and a receive error both end up here; baglaniyor was already
                // cleared on connect, so a later tap can reconnect.
                gelen.Enqueue(() => Durum("Aracı bağlantısı koptu. Tekrar denemek için dokun.", false));
            });
        }

        private void Durum(string metin, bool ok)
        {
            DurumDegisti?.Invoke(new KKDurum { Metin = metin, Ok = ok });
        }

        private static string Yazi(string s)
        {
            // Escapes only backslash and double quote; null gives an empty string literal.
            return "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        private void Gonder(string json)
        {
            var w = ws;
            // Messages sent while disconnected are dropped, not queued.
            if (w == null || w.State != WebSocketState.Open) return;
            // The continuation runs whether the previous send succeeded or faulted, so one failed
            // send does not stall the chain, and Unwrap makes gonderim finish only when this send
            // does.
            var b = Encoding.UTF8.GetBytes(json);
            // Gönderimler sıraya dizilir: WebSocket aynı anda tek gönderime izin verir.
            gonderim = gonderim.ContinueWith(_ => w.SendAsync(new ArraySegment<byte>(b), WebSocketMessageType.Text, true, CancellationToken.None)).Unwrap();
        }

        private void Isle(string metin)
        {
            Dictionary<string, object> d;
            try { d = KKJson.Parse(metin) as Dictionary<string, object>; }
            catch (FormatException) { Debug.LogWarning("KK aracı: okunamayan mesaj " + metin); return; }
            // A missing or unknown tip falls through with no effect.
            switch (KKJson.Str(d, "tip", ""))
            {
                case "kodGerekli":
                    KodGerekli?.Invoke(KKJson.Str(d, "metin", ""));
                    break;
                case "kodSonuc":
                    var s = new KKKodSonuc { Gecerli = KKJson.Bool(d, "gecerli"), Neden = KKJson.Str(d, "neden", "") };
                    if (s.Gecerli)
                    {
                        Demo = false;
                        // A kodSonuc answering hello saves the stored code again; one answering
                        // KodGir saves the newly typed code.
                        PlayerPrefs.SetString(KOD, sonKod ?? "");
                        PlayerPrefs.Save();
                    }
                    // The pending task is cleared before it is completed, so a continuation that
                    // calls KodGir again sets a fresh one this message cannot overwrite.
                    var b = kodBekleyen;
                    kodBekleyen = null;
                    b?.TrySetResult(s);
                    break;
                case "ayar":
                    KKAyar.Birlestir(fabrika, KKJson.Obj(d, "ayar"));
                    break;
                case "olay":
                    var k = KKJson.Obj(d, "kisi");
                    // Missing numbers default to 1 for adet and 0 elsewhere; the casts truncate,
                    // so adet 2.7 gives 2.
                    var o = new KKOlay
                    {
                        Tur = KKJson.Str(d, "tur", ""), Metin = KKJson.Str(d, "metin", ""),
                        HediyeAd = KKJson.Str(d, "hediyeAd", ""), HediyeId = (long)KKJson.Num(d, "hediyeId", 0),
                        Adet = (int)KKJson.Num(d, "adet", 1), Jeton = (int)KKJson.Num(d, "jeton", 0),
                        Kisi = new KKKisi { Id = KKJson.Str(k, "id", ""), Ad = KKJson.Str(k, "ad", ""), Avatar = KKJson.Str(k, "avatar", "") }
                    };
                    // The action is looked up in the settings active when the event is handled on
                    // the main thread.
                    o.Aksiyon = KKAyar.AksiyonBul(KKAyar.Etkin, o);
                    Olay?.Invoke(o);
                    break;
            }
        }

        // Girilen kodu aracıya sorar; bağlantı yoksa hemen geçersiz döner.
        public Task<KKKodSonuc> KodGir(string kod)
        {
            if (ws == null || ws.State != WebSocketState.Open)
                return Task.FromResult(new KKKodSonuc { Gecerli = false, Neden = "Aracıya bağlı değil" });
            // A call made while an earlier one is pending replaces it, and the earlier task never
            // completes.
            kodBekleyen = new TaskCompletionSource<KKKodSonuc>();
            sonKod = kod;
            Gonder("{\"tip\":\"kod\",\"kod\":" + Yazi(kod) + "}");
            return kodBekleyen.Task;
        }

        public void YayinaHazirim()
        {
            // The flag is set even when disconnected, so the connect handler sends ready once the
            // link opens.
            YayinaHazir = true;
            Gonder("{\"tip\":\"hazir\"}");
        }

        // Şeride dokunmak, bağlantı yoksa yeniden bağlanmayı dener.
        public void DurumSeridineDokunuldu()
        {
            Baglan();
        }
    }
}
