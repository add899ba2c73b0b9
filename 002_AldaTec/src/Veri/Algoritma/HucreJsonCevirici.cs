/*
 * Converts the nested Hucre value to and from JSON for System.Text.Json: writing always emits the
 * compact string form, while reading accepts either that string or an object whose properties are
 * walked until the closing brace.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AldaTec.Veri.Algoritma;

/// Hucre'yi JSON'da okunaklı bir metin olarak serileştirir: "Gun-Saat" (ör. "0-14").
/// Okurken { "Gun": 0, "Saat": 14 } biçimindeki nesneleri de kabul eder.
sealed class HucreJsonCevirici : JsonConverter<YerlesimAnligi.Hucre> {
    public override YerlesimAnligi.Hucre Read(ref Utf8JsonReader o, Type t, JsonSerializerOptions ayar) {
        if (o.TokenType == JsonTokenType.String) {
            string metin = o.GetString() ?? "";
            int ayraci = metin.IndexOf('-');
            // The separator must come after at least one character, so "0-14" gives day 0 and hour
            // 14, while "-5" or "abc" fails.
            if (ayraci > 0 && int.TryParse(metin[..ayraci], out int gun) && int.TryParse(metin[(ayraci + 1)..], out int saatDizeli)) {
                return new YerlesimAnligi.Hucre(gun, saatDizeli);
            }
            // A malformed string yields the default cell instead of throwing.
            return default;
        }
        int donenGun = 0, donenSaat = 0;
        while (o.Read()) {
            if (o.TokenType == JsonTokenType.EndObject) break;
            if (o.TokenType != JsonTokenType.PropertyName) continue;
            string ad = o.GetString() ?? "";
            // Steps from the property name onto its value; names match case-insensitively, and a
            // Gun or Saat absent from the object stays 0.
            o.Read();
            if (ad.Equals("Gun", StringComparison.OrdinalIgnoreCase)) donenGun = o.GetInt32();
            else if (ad.Equals("Saat", StringComparison.OrdinalIgnoreCase)) donenSaat = o.GetInt32();
        }
        return new YerlesimAnligi.Hucre(donenGun, donenSaat);
    }

    public override void Write(Utf8JsonWriter y, YerlesimAnligi.Hucre h, JsonSerializerOptions ayar)
        => y.WriteStringValue($"{h.Gun}-{h.Saat}");
}
