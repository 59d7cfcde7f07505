/*
 * Hosts the data sync page, with the injected view model as its binding context.
 */
using mivalix.RenmeNex.App.ViewModels;

namespace mivalix.RenmeNex.App.Views;

public partial class SyncDataPage : ContentPage
{
    public SyncDataPage(SyncDataPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
