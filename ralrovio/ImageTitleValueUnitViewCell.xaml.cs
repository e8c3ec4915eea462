/*
 * Xamarin.Forms list cell whose layout is defined by its XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralrovio
{
    public partial class ImageTitleValueUnitViewCell : ViewCell
    {        
        public ImageTitleValueUnitViewCell()
        {
            // Builds the view tree declared in the XAML.
            InitializeComponent();
        }
    }
}
