/*
 * Plain code-and-description pair; nullable warnings are off for this file.
 */
#nullable disable
namespace SyteVel.Services.Domain.Models
{
  public class ComboItem
  {
    public string Codigo { get; set; }

    public string Descricao { get; set; }
  }
}
