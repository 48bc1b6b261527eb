/*
 * Starts the Blazor WebAssembly client: it mounts App on the #app element and HeadOutlet after the
 * head, gives components an HttpClient rooted at the host's base address, and registers the shared
 * services through AddServices before running.
 */
using System.Resources;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Priberex.DmcPlus.Adapters.Blazor.Components.Localization;
using Priberex.DmcPlus.Adapters.Blazor.Components.Localization.Interfaces;
using Priberex.DmcPlus.Adapters.Blazor.Components.Services;

namespace Priberex.DmcPlus.Adapters.Auth.Blazor.Client;

public class Program
{
    public static async Task Main(string[] args)
    {
        var builder = WebAssemblyHostBuilder.CreateDefault(args);
        builder.RootComponents.Add<App>("#app");
        builder.RootComponents.Add<HeadOutlet>("head::after");
        builder.Services.AddScoped(_ => new HttpClient { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });
        AddServices(builder.Services);
        await builder.Build().RunAsync();
    }

    /// <summary>
    /// Registers every service except the HttpClient, which each caller supplies. The
    /// ResourceManager reads this assembly's Strings resources, and authentication state comes from
    /// the server through ServerAuthenticationStateProvider.
    /// </summary>
    public static void AddServices(IServiceCollection services)
    {
        services.AddScoped<CrudService>();
        services.AddScoped<PageLoaderService>();
        services.AddSingleton<ILocalizationHelper>(new LocalizationHelper(
            new ResourceManager("Priberex.DmcPlus.Adapters.Auth.Blazor.Client.Resources.Strings", typeof(Program).Assembly)));
        services.AddAuthorizationCore();
        services.AddCascadingAuthenticationState();
        services.AddScoped<AuthenticationStateProvider, ServerAuthenticationStateProvider>();
    }
}
