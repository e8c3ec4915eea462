/*
 * Xamarin.Forms view that takes a SettingsVM as its binding context and resets its
 * selected-setting property whenever the settings list reports a selection.
 */
namespace ralrovio
{
	using System;

	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	using LTest;

	public partial class SettingsView : ContentView
	{
		SettingVM selSetting = null;

		public SettingVM SelSetting { get => selSetting; set { selSetting = value; OnPropertyChanged(); } }

		/// <summary>
		/// Returns null when BindingContext holds anything other than a SettingsVM.
		/// </summary>
		public SettingsVM ViewModel { get => BindingContext as SettingsVM; set => BindingContext = value; }

		public SettingsView (SettingsVM vm)
		{
			InitializeComponent ();

			ViewModel = vm;
		}

		void SettingsList_ItemSelected (System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
		{
			// Ignores e.SelectedItem, so every selection change leaves SelSetting null.
			SelSetting = null;
		}
	}
}
