using mivalix.RenmeNex.App.Views;

namespace mivalix.RenmeNex.App;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();

        // These route names are the strings passed to Shell navigation. Renaming one here means
        // renaming every caller.
        Routing.RegisterRoute("referralform", typeof(ReferralForm));
        Routing.RegisterRoute("assessmentform", typeof(AssessmentForm));
        Routing.RegisterRoute("rotlform", typeof(ROTLForm));
        Routing.RegisterRoute("serviceuserlookup", typeof(Views.Lookups.ServiceUserLookup.ServiceUser));
        Routing.RegisterRoute("referrerlookup", typeof(Views.Lookups.ReferrerLookup.Referrer));
    }
}
