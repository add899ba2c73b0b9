/*
 * Returns optional blocking and warning texts that gate a restore.
 */
namespace AldaTec.Servisler;

public interface IGeriYuklemeKapisi
{
    string? Engel();
    string? Uyari();
}
