/*
 * Backs the about screen: it exposes its binding context as an AboutVM and hands the
 * firmware-update and version-tap gestures to that view model. The feedback button zips the log
 * folder on a worker thread. It then returns to the main thread to email the archive, or to show
 * an error message. The firmware update first goes through a confirmation dialog, and only that
 * dialog's Proceed action calls the view model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ralrovio.Utils;

namespace ralrovio
{
    public partial class AboutView : ContentView
    {
        /// <summary>
        /// Returns null when the binding context is anything other than an AboutVM, so the handlers
        /// below depend on the constructor having set it.
        /// </summary>
        public AboutVM ViewModel
        {
            get => BindingContext as AboutVM;
            set => BindingContext = value;
        }

        public AboutView(AboutVM vm)
        {
            InitializeComponent();
			ViewModel = vm;
        }

        void BTN_updtfw_clicked(object sender, EventArgs e)
		{
            // The view model is not called here; OnBootloaderProceed is handed to the message view
            // as the Proceed action.
            AppState.State.ShowMessageView(true, Messages.TitleWarning, Messages.BootloaderEnter, Messages.Proceed, OnBootloaderProceed, Messages.Cancel);
		}

        private void OnBootloaderProceed()
		{
            LOGUtils.Log("AboutView", "OnBootloaderProceed", AppDef.VerbI);
            ViewModel.OnBootloaderProceed();
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			ViewModel.OnAppVersionTapped();
		}

		void BTN_feedback_clicked(object sender, EventArgs e)
		{
			// Zipping runs off the UI thread; the dialog and email calls are then marshalled back
			// with BeginInvokeOnMainThread because they touch the UI.
			Task.Run(async () =>
			{
                var (success, zip_filepath) = PrepareZipFile();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // A failed zip and a false send result both end in the same error message; a
                    // successful send shows nothing here.
                    if (success && !string.IsNullOrEmpty(zip_filepath))
                    {
                        if (!(await SendZipEmail(zip_filepath)))
                        {
                            AppState.State.ShowMessageView(true, Messages.Title, Messages.LOGSentError, Messages.Ok, null);
                        }
                    }
                    else
                    {
                        AppState.State.ShowMessageView(true, Messages.Title, Messages.LOGSentError, Messages.Ok, null);
                    }
                });
            });
		}

        (bool, string) PrepareZipFile()
        {
            (bool Success, string Zip_filepath) retval = (false, null);
            // The archive name is fixed, so each feedback run reuses the same file path.
            string zip_filename = "logs.zip";
            if (FileSystemUtils.DirectoryExists(AppDef.ROOT_SPECIALFOLDER, AppDef.LOG_FOLDER_NAME))
            {
                var source_folder = FileSystemUtils.GetFolderPath(AppDef.ROOT_SPECIALFOLDER, AppDef.LOG_FOLDER_NAME);
                if (!string.IsNullOrEmpty(source_folder))
                {
                    var zip_folder = Environment.GetFolderPath(AppDef.ROOT_SPECIALFOLDER);
                    if (zip_folder != null)
                    {
                        // ZipFile.CreateFromDirectory throws if the destination file exists, so an
                        // archive left by an earlier run is deleted first.
                        if (FileSystemUtils.FileExists(AppDef.ROOT_SPECIALFOLDER, zip_filename, AppDef.ROOT_FOLDER_NAME))
                        {
                            FileSystemUtils.DeleteFileInDirectory(AppDef.ROOT_SPECIALFOLDER, AppDef.ROOT_FOLDER_NAME, zip_filename);
                        }
                        // The archive is written to the root folder under the special folder,
                        // while its contents come from the log folder.
                        zip_folder = Path.Combine(zip_folder, AppDef.ROOT_FOLDER_NAME);
                        if (zip_folder != null)
                        {
                            string zip_filepath = Path.Combine(zip_folder, zip_filename);
                            try
                            {
                                ZipFile.CreateFromDirectory(source_folder, zip_filepath);
                            }
                            catch (Exception)
                            {
                                // Any zip failure is reported as (false, null) instead of being
                                // thrown to the caller.
                                return retval;
                            }
                            retval.Success = true;
                            retval.Zip_filepath = zip_filepath;
                        }
                    }
                }
            }
            return retval;
        }

        async Task<bool> SendZipEmail(string zip_filepath)
        {
            // The result is whatever SendLogEmail reports for this single fixed recipient.
            return await AppState.State.SendLogEmail(new List<string>() { "service@vendor.example" }, zip_filepath);
        }
        
    }
}
