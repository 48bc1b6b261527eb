/*
 * Form data for editing a user. Unlike creation, it carries Id and Abilitato, and Password may
 * stay empty, with Compare only requiring ConfermaPassword to equal it.
 */
using System.ComponentModel.DataAnnotations;

namespace Priberex.DmcPlus.Adapters.Auth.Blazor.Shared.Models;

public class ModificaUtenteModel
{
    /// <summary>
    /// Returns CreaUtenteModel's array itself.
    /// </summary>
    public static string[] ProfiliDisponibili => CreaUtenteModel.ProfiliDisponibili;

    public Guid Id { get; set; }
    [Required]
    public string Denominazione { get; set; }
    [Required, EmailAddress]
    public string Email { get; set; }
    [Required]
    public string Username { get; set; }
    public string Password { get; set; }
    [Compare(nameof(Password))]
    public string ConfermaPassword { get; set; }
    [Required]
    public string Profilo { get; set; }
    [MinLength(1)]
    public List<Guid> IdsCentriSelezionati { get; set; } = new();
    public bool Abilitato { get; set; }
}
