/*
 * Code-behind for a referral form page that passes its UI events to the view model. The view model
 * is bound before the XAML loads. On navigation the page pads the scroll view, then calls the view
 * model's own navigation hook. The ROTL checkbox copies its state onto the current form and saves
 * it at once.
 */
using mivalix.RenmeNex.App.Services;


namespace mivalix.RenmeNex.App.Views;

public partial class ReferralForm : ContentPage
{
    private readonly LocalDatabaseService _db;

    public ReferralFormViewModel ViewModel { get; set; }

    public ReferralForm(LocalDatabaseService db, ReferralFormViewModel vm)
    {
        _db = db;
        ViewModel = vm;
        // Set before InitializeComponent, so XAML elements pick up the view model as they are
        // created.
        BindingContext = vm;

        InitializeComponent();
    }

    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        // Setting at run time to prevent the keyboard from destroying the
        // buttons on the bottom.
        FormScrollView.Padding = new Thickness(0, 0, 0, 400);
        base.OnNavigatedTo(args);

        ViewModel.OnNavigatedTo();
    }

    async Task ReferralROTL_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        // Whichever way the box is ticked, the form is saved afterwards.
        if(e.Value)
        {

            ViewModel.CurrentForm.ROTL = true;

        }
        else
        {
            ViewModel.CurrentForm.ROTL = false;
        }

        await SaveFormLocally();
    }




    /// <summary>
    /// The caller ignores the int returned by SaveForm.
    /// </summary>
    private async Task<int> SaveFormLocally()
    {
        return await ViewModel.SaveForm();
    }

    private void IsSeriousCrime_OnChange(object sender, CheckedChangedEventArgs e)
    {
        ViewModel.IsSeriousCrimeOnChange(e.Value);
    }

    /// <summary>
    /// The header handlers pass only the event args; the sender is dropped.
    /// </summary>
    void Referrer_Header_Clicked(object sender, EventArgs e)
    {
        ViewModel.ReferrerHeaderClicked(e);
    }

    void Referral_Header_Clicked(object sender, EventArgs e)
    {
        ViewModel.ReferralHeaderClicked(e);
    }

    void ServiceUser_Header_Clicked(object sender, EventArgs e)
    {
        ViewModel.ServiceUserHeaderClicked(e);
    }
}
