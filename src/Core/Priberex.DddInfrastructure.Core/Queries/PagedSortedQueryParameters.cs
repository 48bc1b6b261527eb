/*
 * Paging and sorting request; the server skips (Page - 1) * PageSize items, so Page starts at 1.
 */
namespace Priberex.DddInfrastructure.Core.Queries;

public class PagedSortedQueryParameters
{
    public int Page { get; set; }
    public int PageSize { get; set; }
    public string SortField { get; set; }
    public bool SortDescending { get; set; }
}
