/*
 * User-list paging and sorting, plus SearchText, which the server matches against Denominazione,
 * Username or Email.
 */
using Priberex.DddInfrastructure.Core.Queries;

namespace Priberex.DmcPlus.CentroServizi.Contracts.QueryParameters;

public class ListaUtentiQueryParameters : PagedSortedQueryParameters
{
    public string SearchText { get; set; }
}
