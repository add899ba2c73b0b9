using AldaTec.Lisans;
using AldaTec.Servisler;
using AldaTec.Veri;

namespace AldaTec.Desktop.Servisler
{
    public enum OturumDurumu
    {
        /// <summary>Lisans denetleniyor.</summary>
        Basliyor,
        /// <summary>Geçerli lisans yok; lisans ekranı gösterilir.</summary>
        LisansGerekli,
        /// <summary>Lisans geçerli, okul verisi açık.</summary>
        Hazir,
        /// <summary>Lisans geçerli ama okul verisi açılamadı.</summary>
        VeriHatasi,
    }

    /// <summary>
    /// Masaüstü oturumu: açılışta lisansı denetler, lisanstaki modülleri etkinleştirir ve
    /// okulun okul_{numara}.db dosyasını güncellemenin dokunmadığı "Veri" klasöründe açar.
    /// Bütün pencereler aynı oturumu paylaşır.
    /// </summary>
    public sealed class MasaustuOturum
    {
        private readonly LisansServisi _lisans;
        private readonly ModulYetkileri _yetkiler;
        private readonly ProgramOturumu _program;
        private readonly Lock _kilit = new();
        private Task? _baslatma;

        public MasaustuOturum(LisansServisi lisans, ModulYetkileri yetkiler, ProgramOturumu program)
        {
            _lisans = lisans;
            _yetkiler = yetkiler;
            _program = program;
        }

        public event Action? Degisti;

        public OturumDurumu Durum { get; private set; } = OturumDurumu.Basliyor;

        /// <summary>Son lisans denetiminin sonucu; veri hatasında hatanın iletisini taşır.</summary>
        public LisansDogrulamaSonucu? SonSonuc { get; private set; }

        public string KarsilikKodu => _lisans.KarsilikKodu();

        /// <summary>Okul veritabanının klasörü: program klasöründeki, güncellemenin koruduğu "Veri".</summary>
        public string VeriKlasoru { get; init; } = Path.Combine(AppContext.BaseDirectory, "Veri");

        /// <summary>Denetimi bir kez başlatır; her pencerenin kapısı çağırır ve aynı işi bekler.</summary>
        public Task BaslatAsync()
        {
            lock (_kilit)
                return _baslatma ??= DenetleAsync();
        }

        private async Task DenetleAsync()
        {
            Uygula(await _lisans.MevcutLisansiDogrulaAsync());
        }

        /// <summary>Girilen anahtarı doğrular; geçerliyse kaydeder ve okulu açar.</summary>
        public async Task<LisansDogrulamaSonucu> AnahtarGirAsync(string anahtar)
        {
            var sonuc = await _lisans.AnahtariDogrulaVeKaydetAsync(anahtar.Trim());
            if (sonuc.Gecerli)
                Uygula(sonuc);
            return sonuc;
        }

        private void Uygula(LisansDogrulamaSonucu sonuc)
        {
            SonSonuc = sonuc;
            if (sonuc.Gecerli && sonuc.Bilgi is { } bilgi)
            {
                OkuluAc(bilgi);
                return;
            }
            Durum = OturumDurumu.LisansGerekli;
            Duyur();
        }

        /// <summary>
        /// Lisans doğrulandıktan sonraki adım: modülleri etkinleştirir, okulun dosyasını kurar
        /// (yoksa) ve açar. Açılamazsa durum VeriHatasi olur ve ileti SonSonuc'ta durur.
        /// </summary>
        internal void OkuluAc(LisansBilgisi bilgi)
        {
            _yetkiler.Ayarla(bilgi.ModulIdleri);
            try
            {
                OkulVeritabaniKurucu.EminOl(VeriKlasoru, bilgi.MusteriId);
                Uygulama.Ac(VeritabaniCozucu.MusteriIle(VeriKlasoru, bilgi.MusteriId, "lisans"));
                Durum = OturumDurumu.Hazir;
                _program.Duyur();
            }
            catch (Exception ex)
            {
                SonSonuc = new LisansDogrulamaSonucu
                {
                    Durum = SonSonuc?.Durum ?? LisansDurum.Gecerli, Bilgi = bilgi,
                    Mesaj = $"Okul verisi açılamadı ({OkulVeritabani.DosyaAdi(bilgi.MusteriId)}): {ex.Message}",
                };
                Durum = OturumDurumu.VeriHatasi;
            }
            Duyur();
        }

        private void Duyur() => Degisti?.Invoke();
    }
}
