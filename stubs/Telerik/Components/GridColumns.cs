// Stand-in for Telerik UI for Blazor: the grid's columns and the arguments of its events.
using System.Collections;
using Microsoft.AspNetCore.Components;
using Telerik.DataSource;

namespace Telerik.Blazor.Components;

public abstract class GridColumnBase : ComponentBase
{
    [CascadingParameter] private List<GridColumnBase> Columns { get; set; }
    [Parameter] public string Title { get; set; }
    [Parameter] public string Width { get; set; }

    protected override void OnInitialized() => Columns.Add(this);

    public abstract RenderFragment Cell(object item);
}

public class GridColumn : GridColumnBase
{
    [Parameter] public string Field { get; set; }
    [Parameter] public RenderFragment<object> Template { get; set; }

    public override RenderFragment Cell(object item) =>
        Template?.Invoke(item) ?? (cell => cell.AddContent(0, item.GetType().GetProperty(Field).GetValue(item)));
}

public class GridCommandColumn : GridColumnBase
{
    [Parameter] public RenderFragment<object> ChildContent { get; set; }

    public override RenderFragment Cell(object item) => cell =>
    {
        cell.OpenComponent<CascadingValue<object>>(0);
        cell.AddAttribute(1, "Name", "GridItem");
        cell.AddAttribute(2, "Value", item);
        cell.AddAttribute(3, "ChildContent", ChildContent(item));
        cell.CloseComponent();
    };
}

public class GridCommandEventArgs
{
    public object Item { get; set; }
}

/// <summary>
/// Page, PageSize and Sorts sit directly on these arguments here, while Telerik reads them from the
/// Request property, a DataSourceRequest.
/// </summary>
public class GridReadEventArgs
{
    public int Page { get; set; }
    public int PageSize { get; set; }
    public List<SortDescriptor> Sorts { get; set; }
    public IEnumerable Data { get; set; }
    public int Total { get; set; }
}
