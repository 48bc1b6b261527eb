/*
 * Tracks whether the page loader is visible. Show and Hide set it and raise Changed every time,
 * even when the value stays the same.
 */
namespace Priberex.DmcPlus.Adapters.Blazor.Components.Services;

public class PageLoaderService
{
    public bool IsVisible { get; private set; }

    public event Action Changed;

    public void Show() => SetVisible(true);

    public void Hide() => SetVisible(false);

    private void SetVisible(bool isVisible)
    {
        IsVisible = isVisible;
        Changed?.Invoke();
    }
}
