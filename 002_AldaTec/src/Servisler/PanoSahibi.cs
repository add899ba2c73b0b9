/*
 * Lists three board owner kinds, each with an explicit integer value.
 */
namespace AldaTec.Servisler;

public enum PanoSahibi { Ogretmen = 0, Sinif = 1, Derslik = 2 }
