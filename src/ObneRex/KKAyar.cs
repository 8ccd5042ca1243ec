/*
 * Builds the active settings by laying a received dictionary over a defaults dictionary and
 * storing the result in the shared static Etkin field. Guc and Sure read the "eylemAyar" object
 * from Etkin, so they return 1 until Birlestir has run and a matching entry exists. AksiyonBul
 * works on whichever settings dictionary it is given. It picks an action name for a KKOlay: gifts
 * by id or normalized name, chat by keyword, and anything left over through the per-type names
 * under "olaylar". All lookups go through the KKJson accessors, so missing or wrongly typed keys
 * turn into fallbacks rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ObneRex
{
    // Aracının yayına açtığı ayar. Sitedeki tazeleFabrika ile aynı birleştirme.
    // Hazır değerlerle çalışır; ayar gelmezse fabrika değerleri geçerli kalır.
    public static class KKAyar
    {
        // Sunucudan gelen "etkin" ayar: eylemAyar da burada
        public static Dictionary<string, object> Etkin;

        // "olaylar" nesnesi anahtar anahtar birleşir, diğer her şey gelen değerle değişir.
        public static Dictionary<string, object> Birlestir(
            Dictionary<string, object> varsayilan, Dictionary<string, object> gelen)
        {
            // Shallow copy, so adding keys never changes the caller's defaults; null defaults
            // start from an empty dictionary.
            var s = new Dictionary<string, object>(varsayilan ?? new Dictionary<string, object>());
            // With nothing received, the copied defaults still become Etkin.
            if (gelen == null) return Etkin = s;
            foreach (var kv in gelen)
            {
                var mevcut = s.ContainsKey(kv.Key) ? s[kv.Key] as Dictionary<string, object> : null;
                var gelenD = kv.Value as Dictionary<string, object>;
                // For example, defaults olaylar {yorum:a, takip:b} plus received {takip:c} gives
                // {yorum:a, takip:c}; if either side is not an object, the received value simply
                // replaces it.
                if (kv.Key == "olaylar" && mevcut != null && gelenD != null)
                {
                    // A fresh dictionary keeps the defaults' nested olaylar object unchanged.
                    var birlesik = new Dictionary<string, object>(mevcut);
                    foreach (var k2 in gelenD) birlesik[k2.Key] = k2.Value;
                    s[kv.Key] = birlesik;
                }
                else s[kv.Key] = kv.Value;
            }
            // Each call replaces Etkin outright, so the latest merge is what Guc, Sure and Carpan
            // see.
            Etkin = s;
            return s;
        }

        // Eylem çarpanı — izinli adımlar içinde. Ayar gelmezse 1 (fabrika davranışı).
        private static readonly double[] GUC_IZIN = { 1, 1.5, 2, 3 };
        /// <summary>
        /// A field missing from the settings yields the default 1, which both step lists contain,
        /// so it comes back as 1.
        /// </summary>
        private static readonly double[] SURE_IZIN = { 0.5, 1, 1.5, 2 };

        public static float Guc(string aksiyon) { return Carpan(aksiyon, "guc", GUC_IZIN); }
        public static float Sure(string aksiyon) { return Carpan(aksiyon, "sure", SURE_IZIN); }

        private static float Carpan(string aksiyon, string alan, double[] izin)
        {
            var hepsi = KKJson.Obj(Etkin, "eylemAyar");
            if (hepsi == null || string.IsNullOrEmpty(aksiyon)) return 1;
            var benim = KKJson.Obj(hepsi, aksiyon);
            double v = KKJson.Num(benim, alan, 1);
            // Exact double comparison against the steps. With eylemAyar {"zipla":{"guc":2}},
            // Guc("zipla") is 2, but a guc of 2.5 gives 1.
            if (Array.IndexOf(izin, v) < 0) return 1;
            return (float)v;
        }

        // Sitedeki sade: küçük harf, boşluk/altçizgi/tire silinmiş.
        // Yoksa olayda aracı hediye adını kendi dilinde verip eşleşme hiç olmuyor.
        private static string Sade(string s)
        {
            // For example, "Big_Heart-2" and "big heart 2" both become "bigheart2".
            return (s ?? "").ToLowerInvariant().Replace(" ", "").Replace("_", "").Replace("-", "");
        }

        // Bir olaya ayarda karşılık gelen aksiyonu bulur.
        // Hediyede id ya da sadeleştirilmiş ad eşleşir; hiçbiri tutmazsa bilinmeyenHediye kullanılır.
        public static string AksiyonBul(Dictionary<string, object> ayar, KKOlay o)
        {
            if (ayar == null || o == null) return null;
            if (o.Tur == "gift")
            {
                var hediyeler = KKJson.Arr(ayar, "hediyeler");
                if (hediyeler != null)
                    foreach (var h in hediyeler)
                    {
                        var d = h as Dictionary<string, object>;
                        if (d == null) continue;
                        // An id of 0 means none was set, so such entries can only match by name.
                        long id = (long)KKJson.Num(d, "hediyeId", 0);
                        // Entries are tried in list order, and the first id or name match wins.
                        if ((id != 0 && id == o.HediyeId) ||
                            (d.ContainsKey("hediye") && Sade(KKJson.Str(d, "hediye", "")) == Sade(o.HediyeAd)))
                            return KKJson.Str(d, "aksiyon", null);
                    }
                // Gift events never reach the "olaylar" lookup; when nothing matches, the result
                // is bilinmeyenHediye or null.
                return KKJson.Str(ayar, "bilinmeyenHediye", null);
            }
            if (o.Tur == "chat")
            {
                var komutlar = KKJson.Arr(ayar, "komutlar");
                string m = (o.Metin ?? "").ToLower(new CultureInfo("tr-TR"));
                if (komutlar != null)
                    foreach (var k in komutlar)
                    {
                        var d = k as Dictionary<string, object>;
                        if (d == null) continue;
                        var kelime = KKJson.Str(d, "kelime", "").ToLower(new CultureInfo("tr-TR"));
                        // Substring match, so a keyword anywhere in the message counts; an empty
                        // keyword is skipped, and the first listed keyword found wins.
                        if (kelime.Length > 0 && m.Contains(kelime)) return KKJson.Str(d, "aksiyon", null);
                    }
            }
            // Chat with no keyword hit, and every type other than gift, falls back to the per-type
            // name in olaylar.
            var e = KKJson.Obj(ayar, "olaylar");
            if (e == null) return null;
            // Any event type outside these five maps to no action.
            string ad = o.Tur == "chat" ? "yorum" :
                        o.Tur == "like" ? "begeni" :
                        o.Tur == "follow" ? "takip" :
                        o.Tur == "share" ? "paylasim" :
                        o.Tur == "member" ? "giris" : null;
            return ad == null ? null : KKJson.Str(e, ad, null);
        }
    }
}
