/*
 * Reads strings from a ResourceManager in the current UI culture; a missing key comes back
 * unchanged.
 */
using System.Resources;
using Priberex.DmcPlus.Adapters.Blazor.Components.Localization.Interfaces;

namespace Priberex.DmcPlus.Adapters.Blazor.Components.Localization;

public class LocalizationHelper(ResourceManager resources) : ILocalizationHelper
{
    public string GetString(string key) => resources.GetString(key) ?? key;
}
