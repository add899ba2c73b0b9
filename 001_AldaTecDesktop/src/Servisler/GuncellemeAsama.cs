namespace AldaTec.Desktop.Servisler
{
    /// <summary>Güncelleme işinin o anki adımı.</summary>
    public enum GuncellemeAsama
    {
        Bosta = 0,
        Kontrol,
        Indiriliyor,
        Dogrulaniyor,
        Aciliyor,
        Uygulaniyor,
        Hata,
    }
}
