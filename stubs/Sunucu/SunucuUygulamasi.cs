// Stand-in for the vendor's update and backup server (the routes SunucuIstemcisi calls).
// The update package is the newest .zip in the Paket folder; its size, date and SHA-256 are
// computed from the file. Backups are kept per school in Yedekler/<school number>/, named as
// OkulYedegi names them.
using System.Security.Cryptography;
using AldaTec.Modeller;
using AldaTec.Veri;

namespace AldaTec.Sunucu;

public static class SunucuUygulamasi
{
    /// <summary>Sunucuyu kurar; başlatmak çağıranın işi (Run ya da StartAsync).</summary>
    public static WebApplication Kur(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var app = builder.Build();
        var paketKlasoru = Klasor("Klasorler:Paket");
        var yedekKoku = Klasor("Klasorler:Yedekler");

        app.MapGet("/guncelleme/bilgi", async () =>
        {
            if (Paket() is not { } paket) return new GuncellemePaketBilgisi();
            await using var akis = paket.OpenRead();
            return new GuncellemePaketBilgisi
            {
                Mevcut = true, Boyut = paket.Length, Tarih = paket.LastWriteTime, IndirmeUrl = "guncelleme/paket",
                Sha256 = Convert.ToHexStringLower(await SHA256.HashDataAsync(akis)),
            };
        });

        app.MapGet("/guncelleme/paket", () => Paket() is { } paket
            ? Results.File(paket.FullName, "application/zip", paket.Name)
            : Results.NotFound());

        app.MapGet("/yedek/{musteriId:int}", (int musteriId) => Yedekler(musteriId).Select(Satir));

        app.MapGet("/yedek/{musteriId:int}/bilgi", (int musteriId) =>
        {
            var yedekler = Yedekler(musteriId).ToList();
            var son = yedekler.FirstOrDefault();
            return new SunucuYedekBilgisi
            {
                Var = son is not null, MusteriId = musteriId, DosyaAdi = son?.Name, Boyut = son?.Length ?? 0,
                Zaman = son is null ? null : OkulYedegi.ZamanCoz(son.Name) ?? son.LastWriteTime, Adet = yedekler.Count,
            };
        });

        app.MapPost("/yedek/{musteriId:int}", async (int musteriId, string dosyaAdi, HttpRequest istek) =>
        {
            if (musteriId <= 0 || OkulYedegi.GuvenliYol(yedekKoku, musteriId, dosyaAdi) is not { } yol)
                return Results.BadRequest("Yedek adı bu okula ait değil.");
            Directory.CreateDirectory(Path.GetDirectoryName(yol)!);
            await using (var dosya = File.Create(yol))
                await istek.Body.CopyToAsync(dosya);
            return Results.Ok(Satir(new FileInfo(yol)));
        });

        app.MapGet("/yedek/{musteriId:int}/indir", (int musteriId, string? dosyaAdi) =>
        {
            var yol = dosyaAdi is null
                ? Yedekler(musteriId).FirstOrDefault()?.FullName
                : musteriId > 0 ? OkulYedegi.GuvenliYol(yedekKoku, musteriId, dosyaAdi) : null;
            return yol is not null && File.Exists(yol) ? Results.File(yol, "application/zip", Path.GetFileName(yol)) : Results.NotFound();
        });

        app.MapDelete("/yedek/{musteriId:int}", (int musteriId, string dosyaAdi) =>
        {
            if (musteriId <= 0 || OkulYedegi.GuvenliYol(yedekKoku, musteriId, dosyaAdi) is not { } yol || !File.Exists(yol))
                return Results.NotFound();
            File.Delete(yol);
            return Results.Ok();
        });

        app.MapPost("/yedek/{musteriId:int}/geri-yukleme", (int musteriId, string dosyaAdi, string? kaynak) =>
        {
            if (musteriId <= 0 || OkulYedegi.GuvenliYol(yedekKoku, musteriId, dosyaAdi) is not { } yol || !File.Exists(yol))
                return Results.NotFound();
            File.AppendAllText(Path.Combine(OkulYedegi.Klasor(yedekKoku, musteriId), "geri-yuklemeler.log"),
                $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}\t{dosyaAdi}\t{kaynak}{Environment.NewLine}");
            return Results.Ok();
        });

        return app;

        FileInfo? Paket() => Directory.EnumerateFiles(paketKlasoru, "*.zip")
            .Select(y => new FileInfo(y)).OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault();

        IEnumerable<FileInfo> Yedekler(int musteriId) => OkulYedegi.Listele(yedekKoku, musteriId).Select(y => new FileInfo(y));

        SunucuYedekSatiri Satir(FileInfo f) => new()
        {
            DosyaAdi = f.Name, Boyut = f.Length, Zaman = OkulYedegi.ZamanCoz(f.Name) ?? f.LastWriteTime,
        };

        string Klasor(string ayar) => Directory.CreateDirectory(Path.GetFullPath(builder.Configuration[ayar]
            ?? throw new InvalidOperationException($"{ayar} ayarı yok."), builder.Environment.ContentRootPath)).FullName;
    }
}
