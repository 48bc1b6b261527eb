/*
 * Calls the server's JSON API for dropdown entries, grid pages and single records, deriving each
 * address from the model type's name. Reads return a success flag with the decoded body, or false
 * and default on a failed status. Writes return only whether the status was a success.
 */
using System.Net.Http.Json;
using Priberex.DddInfrastructure.Core.Queries;

namespace Priberex.DmcPlus.Adapters.Blazor.Components.Services;

public class CrudService(HttpClient httpClient)
{
    public Task<(bool, Dictionary<Guid, string>)> TryLoadDropDownData(string name) =>
        TryReadAsync<Dictionary<Guid, string>>(httpClient.GetAsync($"api/DropDown/{name}"));

    public Task<(bool, PagedQueryResult<TModel>)> TryLoadGridDataAsync<TParameters, TModel>(TParameters parameters, string action) =>
        TryReadAsync<PagedQueryResult<TModel>>(httpClient.PostAsJsonAsync(Address<TModel>(action), parameters));

    public Task<(bool, TModel)> TryGetAsync<TModel>(Guid id) => TryReadAsync<TModel>(httpClient.GetAsync(Address<TModel>(id)));

    public async Task<bool> CreateAsync<TModel>(TModel model) => (await httpClient.PostAsJsonAsync(Address<TModel>(), model)).IsSuccessStatusCode;

    public async Task<bool> UpdateAsync<TModel>(TModel model) => (await httpClient.PutAsJsonAsync(Address<TModel>(), model)).IsSuccessStatusCode;

    public async Task<bool> DeleteAsync<TModel>(Guid id) => (await httpClient.DeleteAsync(Address<TModel>(id))).IsSuccessStatusCode;

    /// <summary>
    /// The suffix is an id or the grid action: ListaUtentiQueryModel with id g gives
    /// api/ListaUtentiQueryModel/g. With no suffix, the address ends in a slash, as in
    /// api/CreaUtenteModel/.
    /// </summary>
    private static string Address<TModel>(object suffix = null) => $"api/{typeof(TModel).Name}/{suffix}";

    private static async Task<(bool, T)> TryReadAsync<T>(Task<HttpResponseMessage> request)
    {
        var response = await request;
        return response.IsSuccessStatusCode ? (true, await response.Content.ReadFromJsonAsync<T>()) : (false, default);
    }
}
