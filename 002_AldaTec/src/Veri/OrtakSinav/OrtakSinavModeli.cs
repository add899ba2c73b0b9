namespace AldaTec.Veri.OrtakSinav;

/// <summary>
/// Excel'den öğrenci aktarırken her sütunun ne olduğu.
///
/// 0 her zaman "yoksay"dır.
/// </summary>
public enum SutunTuru
{
    /// <summary>
    /// Values are the column roles used in spreadsheet import. A column left at Yoksay is skipped.
    /// </summary>
    Yoksay = 0,
    OkulNo,
    Adi,
    Soyadi,
    /// <summary>
    /// The whole name in one cell, as opposed to separate Adi and Soyadi columns.
    /// </summary>
    AdiSoyadi,      // tek hücre
    TcNo,
    Cinsiyet,
}

/// <summary>
/// Sinavlar.Durum değerleri: taslak ya da dağıtıldı.
/// </summary>
public enum SinavDurumu
{
    /// <summary>
    /// Numeric values must stay equal to the Durum codes stored in Sinavlar: 0 draft, 1
    /// distributed.
    /// </summary>
    Taslak = 0,
    Dagitildi,
}

/// <summary>
/// Values match the KapiKosesi codes in Salonlar, whose column default 2 corresponds to SagOn.
/// There is no zero member, so default(KapiKosesi) is not a valid corner.
/// </summary>
public enum KapiKosesi
{
    SolOn = 1,
    SagOn = 2,
    SolArka = 3,
    SagArka = 4,
}
