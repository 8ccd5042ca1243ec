/*
 * Parses a JSON string into plain .NET objects by recursive descent: objects become
 * Dictionary<string, object>, arrays become List<object>, strings become string, numbers become
 * double, true and false become bool, and null becomes null. One index passed by ref is the cursor
 * shared by Deger, Metin and Bosluk, so each call resumes exactly where the previous one stopped.
 * F, L and D are casts that callers apply to the returned tree.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Kargo
{
    // Sade ve bağımlılıksız JSON okuyucu.
    public static class KKJson
    {
        /// <summary>
        /// Only the first value is parsed; any text after it is not read.
        /// </summary>
        public static object Oku(string s) { int i = 0; return Deger(s, ref i); }
        static void Bosluk(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }
        static object Deger(string s, ref int i)
        {
            Bosluk(s, ref i); char c = s[i];
            if (c == '{')
            {
                var d = new Dictionary<string, object>(); i++; Bosluk(s, ref i);
                if (s[i] == '}') { i++; return d; }
                // After the key, Bosluk followed by i++ steps over the one separator character
                // before the value. If a key repeats, the later value overwrites the earlier one.
                while (true) { Bosluk(s, ref i); string k = Metin(s, ref i); Bosluk(s, ref i); i++; d[k] = Deger(s, ref i); Bosluk(s, ref i); if (s[i] == ',') { i++; continue; } break; }
                // The loop breaks on any character other than a comma, and this i++ consumes that
                // character as the closing brace.
                i++; return d;
            }
            if (c == '[')
            {
                var l = new List<object>(); i++; Bosluk(s, ref i);
                if (s[i] == ']') { i++; return l; }
                while (true) { l.Add(Deger(s, ref i)); Bosluk(s, ref i); if (s[i] == ',') { i++; continue; } break; }
                i++; return l;
            }
            if (c == '"') return Metin(s, ref i);
            // Literals are recognised by their leading characters, and the cursor then jumps past
            // the literal's length.
            if (s.Substring(i).StartsWith("true")) { i += 4; return true; }
            if (s.Substring(i, Math.Min(5, s.Length - i)).StartsWith("false")) { i += 5; return false; }
            if (s.Substring(i, Math.Min(4, s.Length - i)) == "null") { i += 4; return null; }
            int b = i;
            while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
            return double.Parse(s.Substring(b, i - b), CultureInfo.InvariantCulture);
        }
        static string Metin(string s, ref int i)
        {
            var sb = new StringBuilder(); i++;
            while (s[i] != '"')
            {
                if (s[i] == '\\')
                {
                    i++; char k = s[i];
                    if (k == 'u') { sb.Append((char)int.Parse(s.Substring(i + 1, 4), NumberStyles.HexNumber)); i += 5; }
                    else { sb.Append(k == 'n' ? '\n' : k == 't' ? '\t' : k == 'r' ? '\r' : k == 'f' ? '\f' : k == 'b' ? '\b' : k); i++; }
                }
                else { sb.Append(s[i]); i++; }
            }
            i++; return sb.ToString();
        }
        /// <summary>
        /// Numbers are always boxed as double, so the value must be unboxed to double before
        /// narrowing to float.
        /// </summary>
        public static float F(object o) => (float)(double)o;
        public static List<object> L(object o) => (List<object>)o;
        public static Dictionary<string, object> D(object o) => (Dictionary<string, object>)o;
    }
}
