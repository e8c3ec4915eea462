/*
 * Declares a content view whose constructor does no work.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralrovio
{
	public partial class UpdateFWView : ContentView
	{
		public UpdateFWView()
		{
		}
	}
}
