/*
 * One row of the user list, without Email, Password or IdsCentriSelezionati.
 */
namespace Priberex.DmcPlus.CentroServizi.Contracts.QueryModels;

public class ListaUtentiQueryModel
{
    public Guid Id { get; set; }
    public string Denominazione { get; set; }
    public string Username { get; set; }
    public string Profilo { get; set; }
    public bool Abilitato { get; set; }
}
