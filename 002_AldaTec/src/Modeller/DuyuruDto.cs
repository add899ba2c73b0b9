/*
 * Holds one announcement's id, title, body and creation time.
 */
namespace AldaTec.Modeller;

public class DuyuruDto
{
    public int Id { get; set; }
    public string? Baslik { get; set; }
    public string? Icerik { get; set; }
    public DateTime OlusturmaTarihi { get; set; }
}
