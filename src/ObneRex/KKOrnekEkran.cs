/*
 * A Unity IMGUI screen subscribes in Start to the KodGerekli, DurumDegisti and Olay events of
 * KKBaglanti.Ornek and keeps what they deliver in fields. OnGUI redraws from those fields every
 * frame. Code entry goes through Gir, which awaits KodGir and hides the field once the code is
 * accepted. KKBaglanti.Ornek must exist when Start runs; otherwise the component disables itself.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObneRex
{
    // Motoru denemek için örnek ekran: yayına hazır olunmadıkça kod girişi ve
    // "yayına hazırım" düğmesi görünür, gelen olaylar son sekiz satır olarak akar.
    public class KKOrnekEkran : MonoBehaviour
    {
        private string kodYazi = "";
        private bool kodAcik;
        private string not = "";
        private string serit = "";
        /// <summary>
        /// -1 hides the status strip, and float.MaxValue keeps it visible until the next status
        /// arrives.
        /// </summary>
        private float seritBitis = -1;
        private readonly List<string> son = new List<string>();

        void Start()
        {
            var b = KKBaglanti.Ornek;
            // Disabling the component also stops Unity from calling OnGUI.
            if (b == null) { Debug.LogError("Sahnede KKBaglanti yok"); enabled = false; return; }
            b.KodGerekli += (yazi) => { kodAcik = true; not = yazi; };
            b.DurumDegisti += (d) =>
            {
                serit = d.Metin;
                // Successful statuses disappear after three seconds, while others stay until
                // replaced.
                seritBitis = d.Ok ? Time.time + 3f : float.MaxValue;
            };
            b.Olay += (o) =>
            {
                string satir = o.Tur == "chat" ? "@" + o.Kisi.Ad + ": " + o.Metin :
                               o.Tur == "gift" ? "@" + o.Kisi.Ad + " ×" + o.Adet :
                               o.Tur == "member" ? "@" + o.Kisi.Ad + " katıldı" : null;
                // Like, follow and share events are not listed.
                if (satir == null) return;
                // Newest line goes on top; the oldest is dropped beyond eight.
                son.Insert(0, satir + (o.Aksiyon != null ? " → " + o.Aksiyon : ""));
                if (son.Count > 8) son.RemoveAt(son.Count - 1);
            };
        }

        void OnGUI()
        {
            var b = KKBaglanti.Ornek;
            if (b == null) return;
            GUILayout.BeginArea(new Rect(20, 20, 420, Screen.height - 40));
            if (b.Demo) GUILayout.Label("DEMO");
            if (!b.YayinaHazir)
            {
                if (!kodAcik && GUILayout.Button("Oyun kodu gir")) kodAcik = true;
                if (kodAcik)
                {
                    // Input is capped at 20 characters.
                    kodYazi = GUILayout.TextField(kodYazi, 20);
                    if (GUILayout.Button("Kodu kaydet")) Gir();
                    if (not.Length > 0) GUILayout.Label(not);
                }
                if (GUILayout.Button("YAYINA HAZIRIM", GUILayout.Height(48))) b.YayinaHazirim();
            }
            foreach (var satir in son) GUILayout.Label(satir);
            GUILayout.EndArea();
            // The strip is drawn as a button, so tapping it reports back to the connection.
            if (serit.Length > 0 && Time.time < seritBitis &&
                GUI.Button(new Rect(20, Screen.height - 50, 420, 30), serit))
                b.DurumSeridineDokunuldu();
        }

        /// <summary>
        /// A valid code clears the note and closes entry; otherwise the returned reason is shown
        /// under the field.
        /// </summary>
        private async void Gir()
        {
            var s = await KKBaglanti.Ornek.KodGir(kodYazi);
            not = s.Gecerli ? "" : s.Neden;
            if (s.Gecerli) kodAcik = false;
        }
    }
}
