/*
 * A .NET MAUI view that holds a bindable ROTL form object and writes its intend-to-remain checkbox
 * state into that object's RemainInJob.
 */
using mivalix.RenmeNex.App.Models;

namespace mivalix.RenmeNex.App.Components.Controls
{
    public partial class ROTLDetailsInputs : ContentView
    {

        /// <summary>
        /// Defaults to null and flows one way from the binding source into this view.
        /// </summary>
        public static readonly BindableProperty ROTLProperty =
            BindableProperty.Create(nameof(ROTL), typeof(ROTLFormDTO), typeof(ROTLDetailsInputs), null, BindingMode.OneWay);
        public ROTLFormDTO? ROTL
        {
            get => (ROTLFormDTO?)GetValue(ROTLProperty);
            set => SetValue(ROTLProperty, value);
        }
        public ROTLDetailsInputs()
        {
            InitializeComponent();
        }

        private void IntendToRemain_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // ROTL must be bound before the checkbox changes, because a null ROTL throws here.
            ROTL!.RemainInJob = e.Value;
            OnPropertyChanged();
        }
    }
}
