using System.Net.Http.Json;
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;

namespace Priberex.DmcPlus.Adapters.Auth.Blazor.Client;

// Asks the server who is signed in: the claims of its sign-in cookie, none for nobody.
public class ServerAuthenticationStateProvider(HttpClient httpClient) : AuthenticationStateProvider
{
    public override async Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        var claims = await httpClient.GetFromJsonAsync<List<KeyValuePair<string, string>>>("api/user");
        // A null authentication type leaves the identity unauthenticated, so an empty claim list
        // means nobody is signed in.
        var identity = new ClaimsIdentity(claims.Select(claim => new Claim(claim.Key, claim.Value)), claims.Count > 0 ? "Cookies" : null);
        return new AuthenticationState(new ClaimsPrincipal(identity));
    }
}
