// Stand-in for Telerik UI for Blazor.
namespace Telerik.DataSource;

public enum ListSortDirection
{
    Ascending,
    Descending
}

public class SortDescriptor(string member, ListSortDirection sortDirection)
{
    public string Member { get; } = member;
    public ListSortDirection SortDirection { get; } = sortDirection;
}
