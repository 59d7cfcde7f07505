/*
 * Backs a sync page with one Update command that downloads all lookup data through ApiService and
 * writes its progress text into Status. The update time is saved only when the fetch finishes
 * without throwing. On failure, Status shows the whole chain of exception messages.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using mivalix.RenmeNex.App.Services;

namespace mivalix.RenmeNex.App.ViewModels;

public partial class SyncDataPageViewModel : ObservableObject
{
    private readonly ApiService _api;
    private readonly LocalDatabaseService _db;

    [ObservableProperty]
    private string status = "Idle";

    public SyncDataPageViewModel(ApiService api, LocalDatabaseService db)
    {
        _api = api;
        _db = db;
    }

    [RelayCommand]
    private async Task Update()
    {
        try
        {
            Status = "Updating...";
            await _api.FetchAllLookupsAsync(progress => Status = progress);
            Views.LandingPageHelper.SaveUpdateTime();
        }
        catch (Exception ex)
        {
            var detail = ex.Message;
            var inner = ex.InnerException;
            // Walks the inner exceptions so nested causes stay visible. For example, an outer "A"
            // wrapping "B" wrapping "C" gives "Update failed: A -> B -> C".
            while (inner != null)
            {
                detail += $" -> {inner.Message}";
                inner = inner.InnerException;
            }
            Status = $"Update failed: {detail}";
        }
    }
}
