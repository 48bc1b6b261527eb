/*
 * Drives the users page through bUnit against the in-memory server: each test signs in over HTTP,
 * adds users through the API, renders the page and waits for the grid to show the expected rows.
 * The shared HttpClient keeps the sign-in cookie, so later API calls and the rendered components
 * act as whoever signed in last. Names reads the first cell of every body row, and Row finds a row
 * by that text.
 */
using System.Net.Http.Json;
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Priberex.DmcPlus.Adapters.Auth.Blazor.Client;
using Priberex.DmcPlus.Adapters.Auth.Blazor.Shared.Models;
using Xunit;
using ClientProgram = Priberex.DmcPlus.Adapters.Auth.Blazor.Client.Program;
using IndexPage = Priberex.DmcPlus.Adapters.Auth.Blazor.Client.Pages.Index;

namespace Security.Tests;

// Each test renders the client as Program.cs joins it, against stubs/Server hosted in memory.
public class UsersPageTests : BunitContext
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test gets its own server, and users
    /// created in one test never reach another.
    /// </summary>
    private readonly WebApplicationFactory<Program> server = new();
    private readonly HttpClient http;

    public UsersPageTests()
    {
        // Waits cover HTTP round trips to the in-memory server, so they are allowed up to ten
        // seconds.
        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        // Redirects are not followed, so a sign-in response keeps its Location header: / on
        // success, login?error=true on failure.
        http = server.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        // AddAuthorizationCore registers with TryAdd, so any IAuthorizationService already present
        // is removed first to let the one from AddServices take effect.
        Services.RemoveAll<IAuthorizationService>();
        ClientProgram.AddServices(Services);
        // CrudService and ServerAuthenticationStateProvider receive this client, so they reach the
        // in-memory server carrying its cookie.
        Services.AddSingleton(http);
    }

    [Fact]
    public async Task ListShowsUsersSortedByNameTenAPage()
    {
        await SignInAsync("admin", "admin");
        // The eleven names are created in reverse, Utente 11 first, so the server's insertion
        // order differs from the sorted order the page must show.
        var names = Enumerable.Range(1, 11).Select(i => $"Utente {i:00}").Reverse().ToList();
        foreach (var name in names)
        {
            await CreateUserAsync(name);
        }
        // Amministratore, already held by the server, joins the list. After sorting, it and Utente
        // 01 to 09 fill page one, and Utente 10 and 11 fill page two.
        names.Add("Amministratore");
        names.Sort();

        var cut = RenderPage();
        cut.WaitForAssertion(() => Assert.Equal(names.Take(10), Names(cut)));
        // Clicks the second pager button, which the test expects to open page two.
        cut.FindAll(".k-pager button")[1].Click();
        cut.WaitForAssertion(() => Assert.Equal(names.Skip(10), Names(cut)));
    }

    [Fact]
    public async Task SearchLeavesOnlyMatchingUsers()
    {
        await SignInAsync("admin", "admin");
        await CreateUserAsync("Luigi Verdi");
        var cut = RenderPage();
        // Waits until both Amministratore and Luigi Verdi are listed, so the search then filters a
        // loaded grid.
        cut.WaitForAssertion(() => Assert.Equal(2, Names(cut).Length));

        // Lower-case text still matches, because the server compares ignoring case.
        cut.Find("input[type=search]").Input("luigi");

        cut.WaitForAssertion(() => Assert.Equal(["Luigi Verdi"], Names(cut)));
    }

    [Fact]
    public async Task CreateSavesOnlyAValidForm()
    {
        await SignInAsync("admin", "admin");
        var cut = RenderPage();
        cut.Find(".page-header-inner button").Click();

        // Submitting the empty form must show a validation message.
        cut.WaitForElement(".modal form").Submit();
        cut.WaitForAssertion(() => Assert.Contains("The Denominazione field is required.", cut.Markup));

        // The inputs are filled in order: Denominazione, Email, Username, Password, then a
        // ConfermaPassword that differs.
        string[] values = ["Anna Neri", "anna@example.com", "anna", "segreta", "diversa"];
        for (var i = 0; i < values.Length; i++)
        {
            cut.FindAll(".modal input.form-control")[i].Change(values[i]);
        }
        // Picks the OPERATORE profile and the first item the multi-select offers, so the password
        // mismatch is the only error left.
        cut.FindAll(".modal button").First(button => button.TextContent == "OPERATORE").Click();
        cut.Find(".k-multiselect input").Click();
        cut.WaitForElement(".k-multiselect li").Click();
        cut.Find(".modal form").Submit();
        cut.WaitForAssertion(() => Assert.Contains("'ConfermaPassword' and 'Password' do not match.", cut.Markup));
        // The grid still lists only Amministratore, so the invalid form saved nothing.
        Assert.Equal(["Amministratore"], Names(cut));

        // Matching the confirmation makes the form valid.
        cut.FindAll(".modal input.form-control")[4].Change("segreta");
        cut.Find(".modal form").Submit();

        cut.WaitForAssertion(() => Assert.Equal(["Amministratore", "Anna Neri"], Names(cut)));
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".modal")));
        // Signing in as the new user answers with a redirect to /, which proves the password was
        // stored.
        Assert.Equal("/", (await SignInAsync("anna", "segreta")).Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task EditLoadsTheUserAndSavesTheChanges()
    {
        await SignInAsync("admin", "admin");
        await CreateUserAsync("Luigi Verdi");
        var cut = RenderPage();

        // The click is retried inside WaitForAssertion until the row and its edit icon exist.
        cut.WaitForAssertion(() => Row(cut, "Luigi Verdi").QuerySelector("i.fa-edit").ParentElement.Click());
        cut.WaitForAssertion(() => Assert.Equal("Luigi Verdi", cut.FindAll(".modal input.form-control")[0].GetAttribute("value")));
        // The password box starts empty, because the server's GET leaves Password out.
        Assert.Null(cut.FindAll(".modal input.form-control")[3].GetAttribute("value"));
        cut.FindAll(".modal input.form-control")[0].Change("Luigi Rossi");
        cut.Find(".modal form").Submit();

        cut.WaitForAssertion(() => Assert.Equal(["Amministratore", "Luigi Rossi"], Names(cut)));
        // The blank password kept the old one: luigi verdi, the lower-cased username from
        // CreateUserAsync, still signs in with pw.
        Assert.Equal("/", (await SignInAsync("luigi verdi", "pw")).Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task DeleteAsksFirstAndRemovesOnlyWhenConfirmed()
    {
        await SignInAsync("admin", "admin");
        await CreateUserAsync("Luigi Verdi");
        await CreateUserAsync("Mario Rossi");
        var cut = RenderPage();

        cut.WaitForAssertion(() => Row(cut, "Luigi Verdi").QuerySelector("i.fa-trash").ParentElement.Click());
        // The secondary footer button cancels: the modal closes and Luigi Verdi stays.
        cut.WaitForElement(".modal-footer .btn-secondary").Click();
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".modal")));
        Row(cut, "Mario Rossi").QuerySelector("i.fa-trash").ParentElement.Click();
        // The primary button confirms, removing only Mario Rossi.
        cut.WaitForElement(".modal-footer .btn-primary").Click();

        cut.WaitForAssertion(() => Assert.Equal(["Amministratore", "Luigi Verdi"], Names(cut)));
    }

    /// <summary>
    /// Three visitors: nobody, expected to be sent to the login page; an OPERATORE, expected to see
    /// Non hai i permessi; and an administrator, expected to see the table.
    /// </summary>
    [Theory]
    [InlineData("", "", "http://localhost/login")]
    [InlineData("op", "pw", "Non hai i permessi")]
    [InlineData("admin", "admin", "<table")]
    public async Task OnlyAnAdministratorReachesThePage(string username, string password, string expected)
    {
        // An admin must sign in to create Op, whose username is op and password pw. Signing in
        // again then replaces the cookie with that user's.
        if (username != "")
        {
            await SignInAsync("admin", "admin");
            await CreateUserAsync("Op");
            await SignInAsync(username, password);
        }

        // Renders App rather than the page, so the outcome depends on how App handles the
        // signed-in user.
        var cut = Render<App>();

        var navigation = Services.GetRequiredService<NavigationManager>();
        // Joining the URI and the markup lets one check cover either a navigation to login or text
        // on the page.
        cut.WaitForAssertion(() => Assert.Contains(expected, navigation.Uri + cut.Markup));
    }

    /// <summary>
    /// Posts the login form as a browser would; on success the server sets the cookie on this
    /// client.
    /// </summary>
    private Task<HttpResponseMessage> SignInAsync(string username, string password) =>
        http.PostAsync("login", new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = username, ["password"] = password }));

    /// <summary>
    /// Needs the admin cookie, since the api group requires the AMMINISTRATORE role. Each user gets
    /// profile OPERATORE, password pw and the lower-cased name as username.
    /// </summary>
    private async Task CreateUserAsync(string name)
    {
        var response = await http.PostAsJsonAsync("api/CreaUtenteModel/", new CreaUtenteModel
        {
            Denominazione = name, Email = "utente@example.com", Username = name.ToLowerInvariant(), Password = "pw",
            Profilo = "OPERATORE", IdsCentriSelezionati = [Guid.Parse("0c6b1f4e-5a1d-4e8b-8f2a-9d7c3b2a1e02")]
        });
        // Fails the test at once if the server refused the user.
        response.EnsureSuccessStatusCode();
    }

    private IRenderedComponent<IndexPage> RenderPage()
    {
        var cut = Render<IndexPage>();
        // Waits for the first body row, so callers start from a loaded grid.
        cut.WaitForElement("tbody tr");
        return cut;
    }

    private static string[] Names(IRenderedComponent<IndexPage> cut) =>
        cut.FindAll("tbody tr").Select(row => row.Children[0].TextContent).ToArray();

    private static IElement Row(IRenderedComponent<IndexPage> cut, string name) =>
        cut.FindAll("tbody tr").First(row => row.Children[0].TextContent == name);
}
