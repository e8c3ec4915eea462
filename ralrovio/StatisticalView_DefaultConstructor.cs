/*
 * Creates the view and loads its XAML-defined layout through InitializeComponent.
 */
#region Using Directives


using LTest;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion

namespace ralrovio {
    public partial class StatisticalView : ContentView {
        public StatisticalView() {
            InitializeComponent();
        }
    }
}
