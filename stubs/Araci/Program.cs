/*
 * Yayıncının aracı programının yerine geçen sade WebSocket sunucusu, yalnızca bu makinede.
 * Bağlanan oyuna ayar dosyasını "ayar" mesajı olarak yollar, standart girdinin her satırını (bir
 * "olay" mesajı) oyuna iletir ve oyunun yolladıklarını yazar. Kod denetimi bir lisans sunucusunun
 * yerine geçer: her kodu nedeniyle reddeder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Araci
{
    public class Sunucu : IDisposable
    {
        readonly HttpListener dinleyici = new HttpListener();
        readonly List<WebSocket> oyunlar = new List<WebSocket>();
        readonly SemaphoreSlim gonderim = new SemaphoreSlim(1);
        readonly string ayar;

        /// <summary>Oyunun yolladığı her mesaj.</summary>
        public event Action<string> Geldi;

        public Sunucu(int port, string ayarJson)
        {
            ayar = ayarJson;
            dinleyici.Prefixes.Add($"http://localhost:{port}/");
            dinleyici.Start();
            Task.Run(Kabul);
        }

        async Task Kabul()
        {
            while (dinleyici.IsListening)
            {
                HttpListenerContext c;
                try { c = await dinleyici.GetContextAsync(); }
                catch (Exception) { return; }
                if (!c.Request.IsWebSocketRequest) { c.Response.StatusCode = 400; c.Response.Close(); continue; }
                var w = (await c.AcceptWebSocketAsync(null)).WebSocket;
                lock (oyunlar) oyunlar.Add(w);
                _ = Task.Run(() => Oku(w));
            }
        }

        async Task Oku(WebSocket w)
        {
            if (ayar != null) await Yolla(w, "{\"tip\":\"ayar\",\"ayar\":" + ayar + "}");
            var tampon = new byte[8192];
            var ms = new MemoryStream();
            try
            {
                while (w.State == WebSocketState.Open)
                {
                    var r = await w.ReceiveAsync(tampon, CancellationToken.None);
                    if (r.MessageType == WebSocketMessageType.Close) break;
                    ms.Write(tampon, 0, r.Count);
                    if (!r.EndOfMessage) continue;
                    string m = Encoding.UTF8.GetString(ms.ToArray());
                    ms.SetLength(0);
                    Geldi?.Invoke(m);
                    await Yanitla(w, m);
                }
            }
            catch (Exception) { }
            lock (oyunlar) oyunlar.Remove(w);
        }

        async Task Yanitla(WebSocket w, string m)
        {
            string tip = "", kod = "";
            try
            {
                var d = JsonDocument.Parse(m).RootElement;
                if (d.TryGetProperty("tip", out var t)) tip = t.GetString();
                if (d.TryGetProperty("kod", out var k)) kod = k.GetString();
            }
            catch (Exception) { return; }
            if (tip == "kod" || (tip == "merhaba" && kod != ""))
                await Yolla(w, "{\"tip\":\"kodSonuc\",\"gecerli\":false,\"neden\":\"Kod doğrulanamadı: lisans sunucusuna ulaşılamıyor\"}");
            if (tip == "merhaba")
                await Yolla(w, "{\"tip\":\"kodGerekli\",\"metin\":\"Tam sürüm için oyun kodunu gir\"}");
        }

        async Task Yolla(WebSocket w, string m)
        {
            await gonderim.WaitAsync();
            try { await w.SendAsync(Encoding.UTF8.GetBytes(m), WebSocketMessageType.Text, true, CancellationToken.None); }
            catch (Exception) { }
            finally { gonderim.Release(); }
        }

        /// <summary>Bağlı her oyuna bir mesaj yollar.</summary>
        public void Gonder(string m)
        {
            WebSocket[] l;
            lock (oyunlar) l = oyunlar.ToArray();
            foreach (var w in l) Yolla(w, m).Wait();
        }

        public void Dispose()
        {
            dinleyici.Close();
            lock (oyunlar) foreach (var w in oyunlar) w.Abort();
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            int port = 8765;
            string ayar = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                if (args[i] == "--ayar") ayar = File.ReadAllText(args[i + 1]);
            }
            using var s = new Sunucu(port, ayar);
            s.Geldi += m => Console.WriteLine("oyun: " + m);
            Console.WriteLine($"aracı ws://localhost:{port}/ üzerinde; her satır bir olay mesajı olarak oyuna gider");
            string satir;
            while ((satir = Console.ReadLine()) != null)
                if (satir.Trim().Length > 0) s.Gonder(satir.Trim());
        }
    }
}
