/*
 * Contract for looking up a display string by its key.
 */
namespace Priberex.DmcPlus.Adapters.Blazor.Components.Localization.Interfaces;

public interface ILocalizationHelper
{
    string GetString(string key);
}
