/*
 * Code-behind for a discovery screen that uses a DiscoveryVM as its binding context and forwards
 * collection selections and list taps to the view model's OnDeviceTapped.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralrovio
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DiscoveryView : ContentView
    {
        public DiscoveryVM ViewModel
        {
            // Returns null when the binding context is not a DiscoveryVM.
            get { return BindingContext as DiscoveryVM; }
            set { BindingContext = value; }
        }

        public DiscoveryView(DiscoveryVM vm)
        {
            // The XAML elements are built first, so setting the binding context afterwards reaches
            // them.
            InitializeComponent();

            ViewModel = vm;
        }

        void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty selection is ignored.
            if (e.CurrentSelection == null || e.CurrentSelection.Count == 0)
                return;

            foreach (object item in e.CurrentSelection)
            {
                // Non-PELSALIADevice items become null and are still passed on.
                PELSALIADevice d = item as PELSALIADevice;
                ViewModel.OnDeviceTapped(d);
            }
        }

        void OnDeviceTapped(object sender, ItemTappedEventArgs e)
        {
            // Passes the tapped item's index rather than the item itself.
            ViewModel.OnDeviceTapped(e.ItemIndex);
        }

    }
}
