/*
 * Holds the per-box state that other code reads and writes directly, derives weight and required
 * click count from the box type, and plays landing sounds from physics collisions. Durum stamps
 * each state change with the current time in durumZaman. Sifirla returns a box to a fresh in-truck
 * state so the same object can be reused.
 */
using UnityEngine;

namespace Kargo
{
    // Kasadaki tek bir kolinin durumu ve çarpma sesleri.
    public class Koli : MonoBehaviour
    {
        public KoliTur tur;
        public KoliDurum durum = KoliDurum.Icerde;
        public float durumZaman;
        public Rigidbody rb;
        public BoxCollider bc;
        public int tik; // toplanan tık sayısı
        public bool bantli;
        public GameObject bant;
        public bool kafesten; // kafes vurulunca içindekiler buna geçti
        public float yayliBitis; // yaylı koli bu zamana kadar yanıp sönüyor
        public Arayuz.Etiket etiket; // kolinin üzerindeki etiket
        public string sahip; // bu kolinin / etiketin sahibi
        public string sahipFoto;
        public Renderer lamba;
        public float yukseklik;

        /// <summary>
        /// Kafes, and any type not listed here, weighs 0.
        /// </summary>
        public float Agirlik => tur switch { KoliTur.Kucuk => 1f, KoliTur.Orta => 2f, KoliTur.Buyuk => 3f, KoliTur.Sandik => 5f, KoliTur.Yayli => 2f, _ => 0f };
        /// <summary>
        /// Compared against tik: Sandik needs 4 clicks, Kafes needs 3, and every other type needs
        /// 1.
        /// </summary>
        public int GerekenTik => tur == KoliTur.Sandik ? 4 : tur == KoliTur.Kafes ? 3 : 1;
        /// <summary>
        /// Only a Yayli box blinks, and only until yayliBitis; Sifirla sets that to 0, so a reset
        /// box stops blinking at once.
        /// </summary>
        public bool Yanip => tur == KoliTur.Yayli && Time.time < yayliBitis;

        public void Durum(KoliDurum d)
        {
            durum = d;
            durumZaman = Time.time;
        }

        public void Sifirla()
        {
            tik = 0;
            bantli = false;
            kafesten = false;
            yayliBitis = 0f;
            sahip = sahipFoto = null;
            if (bant) bant.SetActive(false);
            // The label is released and the reference dropped, so a later reset does not touch it
            // again.
            if (etiket != null) { etiket.Birak(0f); etiket = null; }
            transform.localScale = Vector3.one;
            // Physics is switched back on and both velocities are zeroed before the state returns
            // to Icerde, so a reused box carries no motion from its previous flight.
            rb.isKinematic = false;
            bc.enabled = true;
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            Durum(KoliDurum.Icerde);
        }

        /// <summary>
        /// Time of the last hit sound, shared by both branches below to space the sounds out.
        /// </summary>
        float sonGum;

        private void OnCollisionEnter(Collision c)
        {
            float hiz = c.relativeVelocity.magnitude;
            // A flying box lands on its first hit against anything that is not another box; a hit
            // on another box keeps it in Ucuyor.
            if (durum == KoliDurum.Ucuyor && c.collider.GetComponent<Koli>() == null)
            {
                Durum(KoliDurum.Yerde);
                // Art arda çarpmalarda ses üst üste binmesin.
                if (Time.time - sonGum > 0.3f) { sonGum = Time.time; Sesler.Cal(Sesler.Gum(), 0.55f, tur == KoliTur.Sandik ? 0.7f : 1.1f, 0.4f); }
            }
            else if (durum == KoliDurum.Icerde && hiz > 3.2f && Time.time - sonGum > 0.25f && Time.timeSinceLevelLoad > 3f)
            {
                // Inside the truck, only hits faster than 3.2 play a sound, at most once every
                // 0.25 s, and never in the first 3 s after the level loads. The second argument
                // grows with speed: a hit at 4.5 gives Clamp01(0.5) * 0.7 = 0.35, and anything
                // from 9 upward gives 0.7.
                sonGum = Time.time;
                Sesler.Cal(Sesler.Gum(), Mathf.Clamp01(hiz / 9f) * 0.7f, tur == KoliTur.Sandik ? 0.65f : tur == KoliTur.Buyuk ? 0.85f : 1.05f, 0.35f);
            }
        }
    }
}
