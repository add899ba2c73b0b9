namespace AldaTec.UI.Servisler;

/// <summary>Bir bildirim (toast); SureMs 0 ise kullanıcı kapatana kadar kalır.</summary>
public sealed record Bildirim(Guid Kimlik, string Metin, BildirimTonu Ton, int SureMs);
