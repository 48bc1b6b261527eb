// Stand-in for the DMC+ back end and its sign-in service: it hosts the client, answers CrudService
// in memory for the life of the process, and signs in the users it holds, starting from appsettings.json.
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Priberex.DddInfrastructure.Core.Queries;
using Priberex.DmcPlus.Adapters.Auth.Blazor.Shared.Models;
using Priberex.DmcPlus.CentroServizi.Contracts.QueryModels;
using Priberex.DmcPlus.CentroServizi.Contracts.QueryParameters;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme).AddCookie(options =>
{
    options.Events.OnRedirectToLogin = context => Task.FromResult(context.Response.StatusCode = 401);
    options.Events.OnRedirectToAccessDenied = context => Task.FromResult(context.Response.StatusCode = 403);
});
builder.Services.AddAuthorization();
var app = builder.Build();
var utenti = app.Configuration.GetSection("Utenti").Get<List<ModificaUtenteModel>>();

app.UseBlazorFrameworkFiles();
app.UseStaticFiles();

app.MapGet("login", (bool? error) => Results.Content($"""
    <!DOCTYPE html><html lang="it"><body><form method="post">
    {(error == true ? "<p>Credenziali non valide</p>" : "")}
    <input name="username" placeholder="Username"> <input name="password" type="password" placeholder="Password">
    <button type="submit">Accedi</button></form></body></html>
    """, "text/html"));
app.MapPost("login", async (HttpContext context) =>
{
    var form = await context.Request.ReadFormAsync();
    var utente = utenti.Find(u => u.Abilitato && u.Username == form["username"] && u.Password == form["password"]);
    if (utente == null)
    {
        return Results.Redirect("login?error=true");
    }
    Claim[] claims = [new(ClaimTypes.Name, utente.Username), new(ClaimTypes.Role, utente.Profilo)];
    await context.SignInAsync(new ClaimsPrincipal(new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme)));
    return Results.Redirect("/");
});
app.MapGet("api/user", (ClaimsPrincipal user) => user.Claims.Select(claim => KeyValuePair.Create(claim.Type, claim.Value)));

var api = app.MapGroup("api").RequireAuthorization(policy => policy.RequireRole("AMMINISTRATORE"));
api.MapGet("DropDown/{name}", (string name) => app.Configuration.GetSection($"DropDown:{name}").Get<Dictionary<string, string>>().OrderBy(x => x.Value).ToDictionary());
api.MapPost("ListaUtentiQueryModel", (ListaUtentiQueryParameters parameters) =>
{
    var search = parameters.SearchText ?? string.Empty;
    var sort = typeof(ListaUtentiQueryModel).GetProperty(parameters.SortField);
    var trovati = utenti
        .Where(u => new[] { u.Denominazione, u.Username, u.Email }.Any(x => x.Contains(search, StringComparison.OrdinalIgnoreCase)))
        .Select(u => new ListaUtentiQueryModel { Id = u.Id, Denominazione = u.Denominazione, Username = u.Username, Profilo = u.Profilo, Abilitato = u.Abilitato })
        .ToList();
    var ordinati = parameters.SortDescending ? trovati.OrderByDescending(sort.GetValue) : trovati.OrderBy(sort.GetValue);
    return new PagedQueryResult<ListaUtentiQueryModel>
    {
        Items = ordinati.Skip((parameters.Page - 1) * parameters.PageSize).Take(parameters.PageSize).ToList(),
        TotalCount = trovati.Count
    };
});
api.MapGet("ModificaUtenteModel/{id}", (Guid id) => utenti.Find(u => u.Id == id) is { } u
    ? Results.Ok(new ModificaUtenteModel
    {
        Id = u.Id, Denominazione = u.Denominazione, Email = u.Email, Username = u.Username,
        Profilo = u.Profilo, IdsCentriSelezionati = u.IdsCentriSelezionati, Abilitato = u.Abilitato
    })
    : Results.NotFound());
api.MapPost("CreaUtenteModel", (CreaUtenteModel model) => utenti.Add(new ModificaUtenteModel
{
    Id = Guid.NewGuid(), Denominazione = model.Denominazione, Email = model.Email, Username = model.Username,
    Password = model.Password, Profilo = model.Profilo, IdsCentriSelezionati = model.IdsCentriSelezionati, Abilitato = true
}));
api.MapPut("ModificaUtenteModel", (ModificaUtenteModel model) =>
{
    var index = utenti.FindIndex(u => u.Id == model.Id);
    if (index < 0)
    {
        return Results.NotFound();
    }
    model.Password = string.IsNullOrEmpty(model.Password) ? utenti[index].Password : model.Password;
    utenti[index] = model;
    return Results.Ok();
});
api.MapDelete("ModificaUtenteModel/{id}", (Guid id) => utenti.RemoveAll(u => u.Id == id) > 0 ? Results.Ok() : Results.NotFound());

app.MapFallbackToFile("index.html");
app.Run();

public partial class Program;
