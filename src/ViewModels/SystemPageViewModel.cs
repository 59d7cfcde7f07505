/*
 * Backs the system page: it shows the last update time, runs a version check followed by a lookup
 * refresh, opens the app download page, and logs out. LoadStatus reads the timestamp that a
 * successful Update saves through LandingPageHelper, so it has to be called again for the text to
 * change. IsUpdating and UpdateProgress expose update state for binding. OpenUpdatesPage refuses
 * to leave the app while unsent forms remain in the local database.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using mivalix.RenmeNex.App.Services;
using mivalix.RenmeNex.App.Views;

namespace mivalix.RenmeNex.App.ViewModels;

public partial class SystemPageViewModel : ObservableObject
{
    private readonly ApiService api;
    private readonly AuthService auth;
    private readonly LocalDatabaseService db;

    public SystemPageViewModel(ApiService api, AuthService auth, LocalDatabaseService db)
    {
        this.api = api;
        this.auth = auth;
        this.db = db;
    }

    [ObservableProperty]
    private string updateStatus = "Never updated";

    [ObservableProperty]
    private double updateProgress;

    [ObservableProperty]
    private bool isUpdating;

    /// <summary>
    /// A missing key returns null and an unparseable value fails TryParse; both show "Never
    /// updated". A valid value is converted to device local time and shown day-first in 24-hour
    /// format.
    /// </summary>
    public void LoadStatus()
    {
        var raw = Preferences.Default.Get<string>(LandingPageHelper.LastUpdateKey, null!);
        if (raw != null && DateTime.TryParse(raw, out var parsed))
        {
            var local = parsed.ToLocalTime();
            UpdateStatus = $"Last updated: {local:dd/MM/yyyy HH:mm}";
        }
        else
            UpdateStatus = "Never updated";
    }

    [RelayCommand]
    private async Task Update()
    {
        try
        {
            IsUpdating = true;
            UpdateProgress = 0;
            UpdateStatus = "Checking version...";

            var checkIn = await api.CheckInAsync();
            // A null check-in result skips the alert. The alert is only informational, and the
            // lookup refresh runs either way.
            if (checkIn != null && !checkIn.IsCurrentVersion)
                await Shell.Current.DisplayAlert(
                    "Update Available",
                    checkIn.Message,
                    "OK");
            UpdateStatus = "Updating...";
            // The first callback receives status text and the second receives a numeric progress
            // value.
            await api.FetchAllLookupsAsync(
                progress => UpdateStatus = progress,
                progress => UpdateProgress = progress);
            LandingPageHelper.SaveUpdateTime();
        }
        catch (Exception ex)
        {
            var detail = ex.Message;
            var inner = ex.InnerException;
            while (inner != null)
            {
                detail += $" -> {inner.Message}";
                inner = inner.InnerException;
            }
            UpdateStatus = $"Update failed: {detail}";
            // Resets progress on failure so a partly filled value is not left showing.
            UpdateProgress = 0;
        }
        finally
        {
            // In finally so the busy flag clears whether the update succeeds or throws.
            IsUpdating = false;
        }
    }

    [RelayCommand]
    private async Task OpenUpdatesPage()
    {
        var forms = await db.GetAllFormsAsync();
        // Any unsent form blocks the download page. The wording is pluralised: 1 gives "1 form
        // that has", 3 gives "3 forms that have".
        if (forms.Count > 0)
        {
            await Shell.Current.DisplayAlert(
                "Outstanding Forms",
                $"You have {forms.Count} form{(forms.Count == 1 ? "" : "s")} that {(forms.Count == 1 ? "has" : "have")} not been sent to the server. Please submit all forms before updating the app.",
                "OK");
            return;
        }

        await Browser.Default.OpenAsync(AppConfig.UpdatesPageUrl);
    }

    [RelayCommand]
    private async Task Logout()
    {
        var confirm = await Shell.Current.DisplayAlert(
            "Log Out",
            "Are you sure you want to log out? You will need to sign in again before updating data or sending forms.",
            "Log Out", "Cancel");

        // Cancel returns before LogoutAsync, so the session is left untouched.
        if (!confirm) return;

        await auth.LogoutAsync();
        await Shell.Current.DisplayAlert("Logged Out", "You have been logged out.", "OK");
    }
}
