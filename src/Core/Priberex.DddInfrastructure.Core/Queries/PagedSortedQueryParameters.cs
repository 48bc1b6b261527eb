namespace Priberex.DddInfrastructure.Core.Queries;

public class PagedSortedQueryParameters
{
    public int Page { get; set; } = 1;
    public int PageSize { get; set; } = 10;
    public string SortField { get; set; }
    public bool SortDescending { get; set; }
}
