/*
 * Keeps an in-memory list of in-app notifications, each with a tone and a duration in
 * milliseconds, and raises Degisti after every change so the UI can redraw. The four tone methods
 * all funnel into Ekle, and Kaldir and HepsiniTemizle raise the event only when something was
 * actually removed.
 */
using System;
using System.Collections.Generic;

namespace AldaTec.UI.Servisler;

/// <summary>
/// Uygulama içi bildirimci. Sayfa kendi içinde küçük bir uyarı gösterir,
/// kullanıcı OK'a veya timer'a bakar, devam eder.
/// </summary>
public sealed class Bildirimci
{
    private readonly List<Bildirim> _liste = new List<Bildirim>();

    public IReadOnlyList<Bildirim> Liste => _liste;

    /// <summary>Liste değiştiğinde UI'ı yenileyen olay.</summary>
    public event Action? Degisti;

    public void Bilgi(string metin, int sureMs = 3500) =>
        Ekle(metin, BildirimTonu.Bilgi, sureMs);

    public void Basarili(string metin, int sureMs = 3000) =>
        Ekle(metin, BildirimTonu.Basarili, sureMs);

    public void Uyari(string metin, int sureMs = 5000) =>
        Ekle(metin, BildirimTonu.Uyari, sureMs);

    public void Hata(string metin, int sureMs = 0) =>
        Ekle(metin, BildirimTonu.Hata, sureMs);

    private void Ekle(string metin, BildirimTonu ton, int sureMs)
    {
        // A fresh Guid per entry lets Kaldir target one notification even when two share the same
        // text.
        _liste.Add(new Bildirim(Guid.NewGuid(), metin, ton, sureMs));
        Degisti?.Invoke();
    }

    public void Kaldir(Guid kimlik)
    {
        // An unknown or already removed id matches nothing, so no redraw is triggered.
        if (_liste.RemoveAll(b => b.Kimlik == kimlik) > 0)
            Degisti?.Invoke();
    }

    public void HepsiniTemizle()
    {
        if (_liste.Count == 0) return;
        _liste.Clear();
        Degisti?.Invoke();
    }
}
