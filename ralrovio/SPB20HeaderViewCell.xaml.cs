using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralrovio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SPB20HeaderViewCell : ViewCell
    {
        /// <summary>
        /// A thin separator row; its layout is defined in the XAML file.
        /// </summary>
        public SPB20HeaderViewCell()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// The WDualB group header: the same thin separator row.
    /// </summary>
    public class WDualBHeaderViewCell : SPB20HeaderViewCell
    {
    }
}
