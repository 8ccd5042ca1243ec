namespace ObneRex
{
    // Aracıdan gelen tek bir canlı yayın olayı. Tur: gift, chat, like, follow, share ya da member.
    // Aksiyon, olayın ayarda karşılık geldiği eylemdir (KKAyar.AksiyonBul).
    public class KKOlay
    {
        public string Tur;
        public string Metin;
        public string HediyeAd;
        public long HediyeId;
        public int Adet;
        public int Jeton;
        public KKKisi Kisi;
        public string Aksiyon;
    }

    // Olayı yapan izleyici.
    public class KKKisi
    {
        public string Id;
        public string Ad;
        public string Avatar;
    }
}
