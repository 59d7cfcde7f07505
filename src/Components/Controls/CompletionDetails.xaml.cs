/*
 * A content view that exposes an assessment form through a bindable property, so XAML bindings or
 * styles can supply the form it shows.
 */
using mivalix.RenmeNex.App.LocalEntities;
using mivalix.RenmeNex.App.Models.Forms;

namespace mivalix.RenmeNex.App.Components.Controls;

public partial class CompletionDetails : ContentView
{
    public CompletionDetails()
    {
        InitializeComponent();
    }

    public static readonly BindableProperty AssessmentProperty =
         BindableProperty.Create(nameof(Assessment), typeof(AssessmentFormDTO), typeof(CompletionDetails));

    public AssessmentFormDTO Assessment
    {
        get => (AssessmentFormDTO)GetValue(AssessmentProperty);
        set => SetValue(AssessmentProperty, value);
    }

    /// <summary>
    /// Plain auto-property, not bindable: assigning it raises no change notification, and it starts
    /// as a new instance rather than null.
    /// </summary>
    public WorkTypes SelectedWorkType { get; set; } = new();
}
