#region Using Directives


using LTest;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion

namespace ralrovio {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticalView : ContentView {
        /// <summary>
        /// Builds the controls declared in the compiled XAML markup.
        /// </summary>
        public StatisticalView() {
            InitializeComponent();
        }
    }
}
