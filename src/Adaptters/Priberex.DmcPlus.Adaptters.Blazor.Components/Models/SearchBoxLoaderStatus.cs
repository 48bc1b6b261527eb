/*
 * Holds whether a search box shows its loader, raising Changed after each show or hide, even an
 * unchanged one.
 */
namespace Priberex.DmcPlus.Adapters.Blazor.Components.Models;

public class SearchBoxLoaderStatus
{
    public bool IsLoading { get; private set; }

    public event Action Changed;

    public void ShowLoader() => SetLoading(true);

    public void HideLoader() => SetLoading(false);

    private void SetLoading(bool isLoading)
    {
        IsLoading = isLoading;
        Changed?.Invoke();
    }
}
