/*
 * Sizes a modal can take; Large is the only one.
 */
namespace Priberex.DmcPlus.Adapters.Blazor.Components.Models;

public enum ModalSize
{
    Large
}
