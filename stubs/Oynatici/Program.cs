/*
 * Unity oynatıcısının yerine geçen program. Sahnenin ilk nesnesini kurar (Kargo.Oyun; -sahne ornek
 * ile KKBaglanti ve KKOrnekEkran) ve Application.Quit çağrılana dek saniyede 60 kare döndürür.
 * Standart girdi fare ve klavyedir, her satır bir komut:
 *   tikla <yazı>     yazısı böyle başlayan düğmeye tıklar
 *   yaz <yazı>       ekrandaki yazı alanına yazar
 *   ekran            ekrandaki yazıları basar
 *   fare <x> <y>     fareyi piksel konumuna götürür (sol alt 0 0, ekran 1920x1080)
 *   sol              farenin olduğu yere sol tık
 *   surukle <dx> <dy> sağ düğmeyle sürükler (bakışı çevirir)
 *   cik              oynatıcıyı kapatır
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Kargo;
using ObneRex;
using UnityEngine;

namespace Oynatici
{
    static class Program
    {
        static void Main(string[] args)
        {
            Motor.Sifirla();
            var go = new GameObject("Sahne");
            int i = Array.IndexOf(args, "-sahne");
            if (i >= 0 && i + 1 < args.Length && args[i + 1] == "ornek")
            {
                go.AddComponent<KKBaglanti>();
                go.AddComponent<KKOrnekEkran>();
            }
            else go.AddComponent<Oyun>();

            var komutlar = new ConcurrentQueue<string>();
            new Thread(() => { string s; while ((s = Console.ReadLine()) != null) komutlar.Enqueue(s); }) { IsBackground = true }.Start();
            var saat = Stopwatch.StartNew();
            for (long kare = 1; !Motor.Bitti; kare++)
            {
                while (komutlar.TryDequeue(out var k)) Komut(k.Trim());
                Motor.Kare();
                long bekle = kare * 1000 / 60 - saat.ElapsedMilliseconds;
                if (bekle > 0) Thread.Sleep((int)bekle);
            }
        }

        static Vector3 fare;

        static void Komut(string k)
        {
            string[] p = k.Split(' ', 2);
            string arg = p.Length > 1 ? p[1] : "";
            float[] s = Array.ConvertAll(arg.Split(' ', StringSplitOptions.RemoveEmptyEntries), a => float.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : 0f);
            switch (p[0])
            {
                case "tikla": Ekran.Tikla(arg); break;
                case "yaz": Ekran.Yaz(arg); break;
                case "ekran": foreach (var m in Ekran.Metinler()) Console.WriteLine("ekran: " + m.Replace("\n", " | ")); break;
                case "fare" when s.Length >= 2: fare = new Vector3(s[0], s[1]); Input.Fare(fare); break;
                case "sol": Input.Fare(fare, 0, true); Input.Fare(fare, 0, false); break;
                case "surukle" when s.Length >= 2:
                    Input.Fare(fare, 1, true);
                    for (int i = 1; i <= 10; i++) Input.Fare(fare + new Vector3(s[0], s[1]) * (i / 10f), 1, true);
                    fare += new Vector3(s[0], s[1]);
                    Input.Fare(fare, 1, false);
                    break;
                case "cik": Application.Quit(); break;
                default: Console.WriteLine("bilinmeyen komut: " + k); break;
            }
        }
    }
}
