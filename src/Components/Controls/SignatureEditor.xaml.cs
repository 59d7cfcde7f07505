/*
 * A signature field that lets the user draw on DrawBoard and stores the result in ManagedField as
 * a base64 string of the rendered image. Accepting encodes the drawing into ManagedField. Its
 * change callback then switches the view: a non-empty value shows SignedImage and hides the board
 * and the sign button, while an empty value brings them back. Clearing wipes the board and empties
 * the field.
 */
using CommunityToolkit.Maui.Core;

namespace mivalix.RenmeNex.App.Components.Controls;

public partial class SignatureEditor : ContentView
{

    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(
            nameof(Title),
            typeof(string),
            typeof(SignatureEditor),
            string.Empty,
            BindingMode.OneWay, null, null, null, null, null);

    public static readonly BindableProperty ManagedFieldProperty =
        BindableProperty.Create(
            nameof(ManagedField),
            typeof(string),
            typeof(SignatureEditor),
            string.Empty,
             BindingMode.TwoWay,
             null,
             OnManagedFieldChanged);

    private static void OnManagedFieldChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = (SignatureEditor)bindable;
        // Null and empty both take the else branch, which restores drawing mode.
        if (newValue is string base64 && !string.IsNullOrEmpty(base64))
        {
            // The base64 text is decoded each time the image asks for its stream, so malformed
            // text fails at load rather than here.
            control.SignedImage.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(base64)));
            control.SignedImage.IsVisible = true;
            control.DrawBoard.IsVisible = false;
            control.SignButton.IsVisible = false;
            // With the sign button hidden, Clear spans both grid columns.
            control.ButtonGrid.SetColumnSpan(control.ClearButton, 2);
        }
        else
        {
            control.SignedImage.IsVisible = false;
            control.DrawBoard.IsVisible = true;
            control.SignButton.IsVisible = true;
            control.ButtonGrid.SetColumnSpan(control.ClearButton, 1);
        }
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string ManagedField
    {
        get => (string)GetValue(ManagedFieldProperty);
        // Bindings call SetValue directly, so this extra code runs only on sets made from code,
        // such as Clear and Accept.
        set
        {
            SetValue(ManagedFieldProperty, value);
            // SetValue above has already fired OnManagedFieldChanged if the value differed.
            if (value.Length > 0)
            {
                SignedImage.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(value)));
                SignedImage.IsVisible = true;
                DrawBoard.IsVisible = false;
                OnPropertyChanged(nameof(ManagedField));
            }
        }
    }

    public SignatureEditor()
    {
        InitializeComponent();
    }

    private async void Clear_Clicked(object sender, EventArgs e)
    {
        // Setting the field to empty afterwards lets the callback show the board again.
        DrawBoard.Clear();
        ManagedField = string.Empty;
        SignButton.IsVisible = true;
    }

    private async void Accept_Clicked(object sender, EventArgs e)
    {
        try
        {
            // An empty board leaves ManagedField untouched.
            if (DrawBoard.Lines.Count > 0)
            {
                // The drawing is always rendered at 1024 by 768.
                var iStream = await DrawBoard.GetImageStream(1024, 768, CancellationToken.None);
                var mStream = new MemoryStream();
                iStream.CopyTo(mStream);
                string base64String = Convert.ToBase64String(mStream.ToArray());
                ManagedField = base64String;
                OnPropertyChanged(nameof(Accept_Clicked));
            }
        }
        catch (Exception)
        {
        }
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // This restores the saved-signature view when a new binding context brings a non-empty
        // value.
        if (!string.IsNullOrEmpty(ManagedField))
        {
            SignedImage.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(ManagedField)));
            SignedImage.IsVisible = true;
            DrawBoard.IsVisible = false;
        }
    }
}
