/*
 * One option of a multi-select: a Guid value and its text.
 */
namespace Priberex.DmcPlus.Adapters.Blazor.Shared.Models;

public class MultiSelectModel
{
    public Guid Value { get; set; }
    public string Text { get; set; }
}
