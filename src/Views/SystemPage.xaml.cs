using mivalix.RenmeNex.App.ViewModels;

namespace mivalix.RenmeNex.App.Views;

public partial class SystemPage : ContentPage
{
    private readonly SystemPageViewModel viewModel;

    public SystemPage(SystemPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = viewModel = vm;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        viewModel.LoadStatus();
    }
}
