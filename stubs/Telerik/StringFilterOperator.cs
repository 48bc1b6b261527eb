// Stand-in for Telerik UI for Blazor.
namespace Telerik.Blazor;

/// <summary>
/// Only Contains is defined here; Telerik's enum has more operators.
/// </summary>
public enum StringFilterOperator
{
    Contains
}
