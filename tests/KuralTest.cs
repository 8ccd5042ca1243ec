/*
 * Tests the settings and parsing layer with no running scene. KKAyar merges factory settings with
 * overrides, publishes the result as KKAyar.Etkin, reads per-action multipliers and maps a KKOlay
 * to an action name. Two separate JSON readers are also covered (ObneRex.KKJson, aliased Json, and
 * Kargo.KKJson), along with the SahneBilgi axis conversion. Settings come from JSON text through
 * D, so every number is a double, which is why expectations are written as 3.0 or 2.0.
 */
using System;
using System.Collections.Generic;
using Kargo;
using ObneRex;
using UnityEngine;
using Xunit;
using Json = ObneRex.KKJson;

namespace Testler
{
    // Ayar birleştirme ve eşleme kuralları, iki JSON okuyucu ve sahne eksenleri.
    public class KuralTest
    {
        /// <summary>
        /// Parses the text and casts the root to a dictionary, so it throws if the JSON root is not
        /// an object.
        /// </summary>
        static Dictionary<string, object> D(string json) => (Dictionary<string, object>)Json.Parse(json);

        /// <summary>
        /// Builds a minimal event: a type plus an optional gift name, gift id and chat text, with a
        /// fresh empty KKKisi attached.
        /// </summary>
        static KKOlay Ol(string tur, string hediye = null, long id = 0, string metin = null) =>
            new KKOlay { Tur = tur, HediyeAd = hediye, HediyeId = id, Metin = metin, Kisi = new KKKisi() };

        [Fact]
        public void Birlestir_olaylari_anahtar_anahtar_birlestirir_digerlerini_degistirir_fabrikaya_dokunmaz()
        {
            var fabrika = D("{\"olaylar\":{\"begeni\":\"Koli\",\"takip\":\"Sandik\"},\"bilinmeyenHediye\":\"Koli\",\"hediyeler\":[1,2]}");
            // The override shares olaylar and hediyeler with the factory, adds giris inside
            // olaylar and omits bilinmeyenHediye, so one call covers merge, replace and keep.
            var s = KKAyar.Birlestir(fabrika, D("{\"olaylar\":{\"takip\":\"Bant\",\"giris\":\"Koli\"},\"hediyeler\":[3]}"));
            Assert.Same(s, KKAyar.Etkin);
            // olaylar merges key by key: begeni survives from the factory, takip becomes Bant and
            // giris is added.
            Assert.Equal(new Dictionary<string, object> { { "begeni", "Koli" }, { "takip", "Bant" }, { "giris", "Koli" } }, Json.Obj(s, "olaylar"));
            // Other keys are replaced whole, so [1,2] becomes [3] rather than a concatenation.
            Assert.Equal(new List<object> { 3.0 }, Json.Arr(s, "hediyeler"));
            Assert.Equal("Koli", Json.Str(s, "bilinmeyenHediye", null));
            // The factory's own olaylar still says Sandik, so merging leaves its input unchanged.
            Assert.Equal("Sandik", Json.Str(Json.Obj(fabrika, "olaylar"), "takip", null));
            // An explicit null for olaylar stays null in the result instead of being merged.
            Assert.Null(KKAyar.Birlestir(fabrika, D("{\"olaylar\":null}"))["olaylar"]);
            Assert.Same(KKAyar.Birlestir(fabrika, null), KKAyar.Etkin);
            // With neither factory nor override the result is an empty dictionary, not null.
            Assert.Empty(KKAyar.Birlestir(null, null));
        }

        [Fact]
        public void Carpanlar_yalniz_izinli_adimlarda_gecer()
        {
            KKAyar.Etkin = D("{\"eylemAyar\":{\"Koli\":{\"guc\":2,\"sure\":0.5},\"Bant\":{\"guc\":2.5,\"sure\":3},\"Vakum\":{\"guc\":0.5}}}");
            Assert.Equal(2f, KKAyar.Guc("Koli"));
            Assert.Equal(0.5f, KKAyar.Sure("Koli"));
            // Bant's 2.5 and 3 are not accepted and fall back to 1.
            Assert.Equal(1f, KKAyar.Guc("Bant"));
            Assert.Equal(1f, KKAyar.Sure("Bant"));
            // Vakum's 0.5 power is rejected although 0.5 passes as Koli's duration, so which
            // values are accepted depends on the multiplier read.
            Assert.Equal(1f, KKAyar.Guc("Vakum"));
            Assert.Equal(1f, KKAyar.Guc("Forklift"));
            KKAyar.Etkin = D("{}");
            Assert.Equal(1f, KKAyar.Guc("Koli"));
        }

        [Fact]
        public void AksiyonBul_hediyeyi_id_ya_da_sade_adla_olayi_turuyle_esler()
        {
            // Gift rules are keyed by id 7 and by name only, with a fallback for unknown gifts.
            // There are two chat keywords, the first one empty, and one action per event type.
            var ayar = D("{\"hediyeler\":[{\"hediyeId\":7,\"hediye\":\"Rose\",\"aksiyon\":\"Koli\"},{\"hediye\":\"Hand-Hearts\",\"aksiyon\":\"Sandik\"}]," +
                         "\"bilinmeyenHediye\":\"Bant\",\"komutlar\":[{\"kelime\":\"\",\"aksiyon\":\"Tokat\"},{\"kelime\":\"KATIL\",\"aksiyon\":\"Vakum\"}]," +
                         "\"olaylar\":{\"yorum\":\"Yayli\",\"begeni\":\"Koli\",\"takip\":\"Kafes\",\"paylasim\":\"Forklift\",\"giris\":\"Sarsinti\"}}");
            // Id 7 wins even though the name does not match.
            Assert.Equal("Koli", KKAyar.AksiyonBul(ayar, Ol("gift", "Başka", 7)));
            // hand hearts matches Hand-Hearts, so names are compared with case and the hyphen
            // normalised.
            Assert.Equal("Sandik", KKAyar.AksiyonBul(ayar, Ol("gift", "hand hearts")));
            // A gift matching neither id nor name gets bilinmeyenHediye.
            Assert.Equal("Bant", KKAyar.AksiyonBul(ayar, Ol("gift", "Lale", 8)));
            // Türkçe küçük harf: "KATIL" → "katıl", "Katil" → "katil" tutmaz.
            Assert.Equal("Vakum", KKAyar.AksiyonBul(ayar, Ol("chat", metin: "hadi katıl!")));
            // With no keyword hit, chat falls back to the yorum event action.
            Assert.Equal("Yayli", KKAyar.AksiyonBul(ayar, Ol("chat", metin: "Katil")));
            // like, follow, share and member map to begeni, takip, paylasim and giris in turn.
            Assert.Equal("Koli", KKAyar.AksiyonBul(ayar, Ol("like")));
            Assert.Equal("Kafes", KKAyar.AksiyonBul(ayar, Ol("follow")));
            Assert.Equal("Forklift", KKAyar.AksiyonBul(ayar, Ol("share")));
            Assert.Equal("Sarsinti", KKAyar.AksiyonBul(ayar, Ol("member")));
            // An unknown event type and null settings both give null instead of throwing.
            Assert.Null(KKAyar.AksiyonBul(ayar, Ol("baska")));
            Assert.Null(KKAyar.AksiyonBul(null, Ol("like")));
        }

        [Fact]
        public void ObneRex_KKJson_degerleri_ve_kacislari_okur()
        {
            // Leading space and trailing text are both accepted. The array covers an integer, an
            // exponent, both booleans, null and each string escape.
            var d = D(" {\"a\": [1, -2.5e1, true, false, null, \"x\\\"\\\\\\/\\n\\t\\u00e7\"], \"b\": {}, \"c\": \"2\"} fazlası");
            var a = Json.Arr(d, "a");
            Assert.Equal(new object[] { 1.0, -25.0, true, false, null, "x\"\\/\n\tç" }, a);
            Assert.Empty(Json.Obj(d, "b"));
            // Num converts the string "2", and on an object it returns the default 9.
            Assert.Equal(2.0, Json.Num(d, "c", 0));
            Assert.Equal(9.0, Json.Num(d, "b", 9));
            Assert.Equal("1", Json.Str(new Dictionary<string, object> { { "n", 1.0 } }, "n", null));
            // Bool does not convert the string "true", so it reads false.
            Assert.False(Json.Bool(D("{\"t\":\"true\"}"), "t"));
            // Obj and Arr return null when the value is the other container type.
            Assert.Null(Json.Obj(d, "a"));
            Assert.Null(Json.Arr(d, "b"));
        }

        [Theory]
        [InlineData("")]
        [InlineData("{\"a\" 1}")]
        [InlineData("{\"a\":1,}")]
        [InlineData("{\"a\":1")]
        [InlineData("[1,2")]
        [InlineData("\"abc")]
        [InlineData("{")]
        [InlineData("\"a\\")]
        [InlineData("\"\\u12")]
        [InlineData("@")]
        public void ObneRex_KKJson_bozuk_girdide_FormatException_atar(string s)
        {
            Assert.Throws<FormatException>(() => Json.Parse(s));
        }

        [Fact]
        public void Kargo_KKJson_agaci_okur_ve_cevirir()
        {
            // Oku builds the tree, and D, L and F cast a node to dictionary, list and float.
            var d = Kargo.KKJson.D(Kargo.KKJson.Oku("{\"l\": [0.5, \"a\\u0041\\n\", {}], \"t\": true, \"f\": false, \"n\": null, \"l2\": []}"));
            var l = Kargo.KKJson.L(d["l"]);
            Assert.Equal(0.5f, Kargo.KKJson.F(l[0]));
            Assert.Equal("aA\n", l[1]);
            Assert.Empty(Kargo.KKJson.D(l[2]));
            Assert.Equal(true, d["t"]);
            Assert.Equal(false, d["f"]);
            // JSON null is kept as a present key with a null value.
            Assert.Null(d["n"]);
            Assert.Empty(Kargo.KKJson.L(d["l2"]));
        }

        [Fact]
        public void SahneBilgi_U_ve_B_birbirini_geri_alir()
        {
            Sahne.Sifirla();
            var s = new GameObject("S").AddComponent<SahneBilgi>();
            Assert.Same(s, SahneBilgi.Ornek);
            // With the default axes, input x goes to world x, y to world z and z to world y, so
            // (2,-1,0) becomes (2,0,-1).
            Assert.Equal(new Vector3(2f, 0f, -1f), s.U(2f, -1f, 0f));
            Assert.Equal(new Vector3(1f, 2f, 3f), s.B(s.U(new Vector3(1f, 2f, 3f))));
            s.cx = Vector3.forward;
            s.cy = Vector3.up;
            s.cz = Vector3.right;
            // With cx forward, cy up and cz right, U(1,2,3) = 1·forward + 2·up + 3·right =
            // (3,2,1), and B maps it back.
            Assert.Equal(new Vector3(3f, 2f, 1f), s.U(1f, 2f, 3f));
            Assert.Equal(new Vector3(1f, 2f, 3f), s.B(new Vector3(3f, 2f, 1f)));
            // After the change, Ileri reports Vector3.up, the value just given to cy.
            Assert.Equal(Vector3.up, s.Ileri);
        }
    }
}
