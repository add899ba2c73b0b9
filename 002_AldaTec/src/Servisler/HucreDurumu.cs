/*
 * Lists the states a cell can have, numbered 0 to 4.
 */
namespace AldaTec.Servisler;

public enum HucreDurumu
{
    Bos = 0,
    Dolu = 1,
    Sabit = 2,
    Kapali = 3,
    AlanDisi = 4
}
