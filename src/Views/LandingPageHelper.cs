using System.Globalization;
using Microsoft.Maui.Storage;

namespace mivalix.RenmeNex.App.Views;

internal static class LandingPageHelper
{
    internal const string LastUpdateKey = "LastUpdateTime";
    private const string LoadCountKey = "LandingPageLoadCount";

    /// <summary>
    /// Increments a page-load counter and, every third load, checks whether the
    /// lookup data is more than 24 hours old. If so, prompts the user to update.
    /// </summary>
    public static async Task CheckSyncPromptAsync()
    {
        // The count is saved before the modulo check, so loads 3, 6, 9 prompt.
        int count = Preferences.Default.Get(LoadCountKey, 0) + 1;
        Preferences.Default.Set(LoadCountKey, count);

        // Only prompt every third page load.
        if (count % 3 != 0)
            return;

        string lastUpdate = Preferences.Default.Get(LastUpdateKey, (string?)null);
        // A missing or unparsable timestamp counts as outdated, so the prompt still appears.
        bool outdated = true;
        // RoundtripKind keeps the UTC kind written by SaveUpdateTime's "O" format, so subtracting
        // from UtcNow is not shifted by the local offset.
        if (lastUpdate != null && DateTime.TryParse(lastUpdate, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime parsed))
            outdated = (DateTime.UtcNow - parsed).TotalHours > 24;

        if (!outdated)
            return;

        bool update = await Shell.Current.DisplayAlert(
            "Lookup Data May Be Outdated",
            "The lookup data on this device was last updated more than 24 hours " +
            "ago. Update it now to ensure accurate information.",
            "Update Now",
            "Not Now");

        if (update)
            await Shell.Current.GoToAsync("///system");
    }

    public static void SaveUpdateTime() =>
        Preferences.Default.Set(LastUpdateKey, DateTime.UtcNow.ToString("O"));
}
