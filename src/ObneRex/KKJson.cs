/*
 * Reads JSON text by recursive descent. Parse starts at index 0, and Deger dispatches on the first
 * non-space character, recursing for objects and arrays and calling Metin for strings. Every step
 * advances one shared index passed by ref. Objects come back as Dictionary<string, object>, arrays
 * as List<object>, numbers as double, true and false as bool, and null as null. Malformed input
 * throws FormatException. Str, Num, Bool, Obj and Arr read one key from a parsed object and return
 * a fallback instead of throwing, so callers can chain them without null checks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ObneRex
{
    // Küçük JSON okuyucu: nesneler sözlük, diziler liste, sayılar double olarak döner.
    public static class KKJson
    {
        public static object Parse(string s)
        {
            int i = 0;
            return Deger(s, ref i);
        }

        public static string Str(Dictionary<string, object> d, string k, string yok)
        {
            object v;
            // A null dictionary, a missing key or a JSON null gives the fallback; other values
            // become invariant text, so 2.5 gives "2.5" and true gives "True".
            if (d == null || !d.TryGetValue(k, out v) || v == null) return yok;
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }
        public static double Num(Dictionary<string, object> d, string k, double yok)
        {
            object v;
            if (d == null || !d.TryGetValue(k, out v) || v == null) return yok;
            // Parsed numbers are already double; text values are parsed too, so "3" gives 3 and
            // "abc" the fallback.
            if (v is double) return (double)v;
            double r;
            if (!double.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture),
                NumberStyles.Float, CultureInfo.InvariantCulture, out r)) return yok;
            return r;
        }
        public static bool Bool(Dictionary<string, object> d, string k)
        {
            object v;
            // Only a real boolean counts; the string "true" gives false.
            if (d == null || !d.TryGetValue(k, out v) || !(v is bool)) return false;
            return (bool)v;
        }
        public static Dictionary<string, object> Obj(Dictionary<string, object> d, string k)
        {
            object v;
            if (d == null || !d.TryGetValue(k, out v)) return null;
            // A value of the wrong type returns null, the same as a missing key.
            return v as Dictionary<string, object>;
        }
        public static List<object> Arr(Dictionary<string, object> d, string k)
        {
            object v;
            if (d == null || !d.TryGetValue(k, out v)) return null;
            return v as List<object>;
        }

        private static void Bosluk(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
        }

        private static object Deger(string s, ref int i)
        {
            Bosluk(s, ref i);
            // Empty or whitespace-only input, or input ending where a value is expected, throws
            // here.
            if (i >= s.Length) throw new FormatException("JSON bitti");
            char c = s[i];
            if (c == '{')
            {
                var nesne = new Dictionary<string, object>();
                i++;
                Bosluk(s, ref i);
                // Handles {} before the loop, because the loop always expects a key.
                if (i < s.Length && s[i] == '}') { i++; return nesne; }
                while (true)
                {
                    Bosluk(s, ref i);
                    string anahtar = Metin(s, ref i);
                    Bosluk(s, ref i);
                    if (i >= s.Length || s[i] != ':') throw new FormatException("':' bekleniyordu");
                    i++;
                    // Duplicate keys keep the later value.
                    nesne[anahtar] = Deger(s, ref i);
                    Bosluk(s, ref i);
                    // A trailing comma before '}' fails in Metin, which requires a quote next.
                    if (i < s.Length && s[i] == ',') { i++; continue; }
                    break;
                }
                if (i < s.Length && s[i] == '}') { i++; return nesne; }
                throw new FormatException("'}' bekleniyordu");
            }
            if (c == '[')
            {
                var dizi = new List<object>();
                i++;
                Bosluk(s, ref i);
                if (i < s.Length && s[i] == ']') { i++; return dizi; }
                while (true)
                {
                    dizi.Add(Deger(s, ref i));
                    Bosluk(s, ref i);
                    if (i < s.Length && s[i] == ',') { i++; continue; }
                    break;
                }
                if (i < s.Length && s[i] == ']') { i++; return dizi; }
                throw new FormatException("']' bekleniyordu");
            }
            if (c == '"') return Metin(s, ref i);
            // Literals are checked before the number scan; CompareOrdinal returns non-zero when
            // fewer characters remain than the word needs.
            if (string.CompareOrdinal(s, i, "true", 0, 4) == 0) { i += 4; return true; }
            if (string.CompareOrdinal(s, i, "false", 0, 5) == 0) { i += 5; return false; }
            if (string.CompareOrdinal(s, i, "null", 0, 4) == 0) { i += 4; return null; }
            int b = i;
            while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
            if (b == i) throw new FormatException("beklenmeyen karakter: " + c);
            return double.Parse(s.Substring(b, i - b), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static string Metin(string s, ref int i)
        {
            // Expects i on the opening quote and leaves it just past the closing quote.
            if (i >= s.Length || s[i] != '"') throw new FormatException("'\"' bekleniyordu");
            i++;
            var sb = new StringBuilder();
            while (i < s.Length)
            {
                char c = s[i++];
                if (c == '"') return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                // Metin kaçıştan ya da \u'nun dört hanesinden önce biterse aşağıdaki "metin bitmedi".
                if (i >= s.Length || (s[i] == 'u' && i + 5 > s.Length)) break;
                char k = s[i++];
                switch (k)
                {
                    case 'n': sb.Append('\n'); break;
                    case 't': sb.Append('\t'); break;
                    case 'r': sb.Append('\r'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u': sb.Append((char)Convert.ToInt32(s.Substring(i, 4), 16)); i += 4; break;
                    // Escapes such as \", \\ and \/ append the character itself.
                    default: sb.Append(k); break;
                }
            }
            throw new FormatException("metin bitmedi");
        }
    }
}
