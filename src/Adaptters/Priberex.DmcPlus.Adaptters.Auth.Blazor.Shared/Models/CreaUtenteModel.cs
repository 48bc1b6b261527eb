/*
 * Form data for a new user, checked by data annotations: all text fields are required, Email must
 * look like an address, ConfermaPassword must equal Password, and IdsCentriSelezionati needs at
 * least one id.
 */
using System.ComponentModel.DataAnnotations;

namespace Priberex.DmcPlus.Adapters.Auth.Blazor.Shared.Models;

public class CreaUtenteModel
{
    public static readonly string[] ProfiliDisponibili = ["AMMINISTRATORE", "OPERATORE"];

    [Required]
    public string Denominazione { get; set; }
    [Required, EmailAddress]
    public string Email { get; set; }
    [Required]
    public string Username { get; set; }
    [Required]
    public string Password { get; set; }
    [Required, Compare(nameof(Password))]
    public string ConfermaPassword { get; set; }
    [Required]
    public string Profilo { get; set; }
    [MinLength(1)]
    public List<Guid> IdsCentriSelezionati { get; set; } = new();
}
