/*
 * One page of items plus the total count across all pages.
 */
namespace Priberex.DddInfrastructure.Core.Queries;

public class PagedQueryResult<T>
{
    public List<T> Items { get; set; } = new();
    public int TotalCount { get; set; }
}
