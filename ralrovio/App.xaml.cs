using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ralrovio.Utils;
using Sharpnado.Shades;

namespace ralrovio
{
    public partial class App : Application
    {
        
        public App()
        {
            // Resources such as the scale converters and styles must be loaded before any page is
            // built.
            this.InitializeComponent();

            //init UI effects
            Initializer.Initialize();

            //setting the cryptography, need to be fisrt
            ralrovio.Utils.Cryptography.Init(ralrovio.AppDef.LOG_ENC_KEY);

            //create state
            AppState.Init();
            // The state has to exist and build its GUI before mainPage can be read.
            AppState.State.InitializeGUI();
            
            //set the main page
            MainPage = AppState.State.mainPage;
            
            //check initialization
            AppState.State.CheckInitialization();            
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
