/*
 * Hosts the Xamarin.Forms app in a landscape, fullscreen, keep-screen-on activity and holds back
 * startup until Bluetooth and location permissions are granted. OnCreate registers the BLE
 * manager, works out scale ratios from the display size, fills the permission list and loads the
 * app. OnStart checks those permissions, asking for them when any are missing, and reports the
 * result to AppState. If the user grants them later, OnRequestPermissionsResult reports startup
 * again. A separate write-storage request sends its result through WritePermissionHandler, which
 * callers can reach through the static Shared reference.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Xamarin.Forms.Platform.Android;
using Android;
using Android.Content;
using Android.Runtime;
using Android.Views;
using System;
using Xamarin.Forms;
using Android.Widget;

namespace ralrovio.Droid
{
    [Activity(Label = "Western Monitor", Icon = "@mipmap/app_icon", RoundIcon = "@mipmap/app_icon", Theme = "@style/MainTheme.Launcher", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Records whether OnStart already saw every permission granted, so a later grant result
        /// does not report startup a second time.
        /// </summary>
        private bool permissionGrantedOnStart = false;
        /// <summary>
        /// Stays null until InitPermissions runs in OnCreate; CheckPermissions treats null as not
        /// granted.
        /// </summary>
        private string[] requiredPermissions = null;
        /// <summary>
        /// These request codes let OnRequestPermissionsResult tell the startup request apart from
        /// the write request, so they only need to differ.
        /// </summary>
        const int REQUEST_PERMISSIONS = 187;
        const int REQUEST_WRITE_PERMISSION = 204;
        /// <summary>
        /// Raised with true or false once the write-permission result arrives. It is not raised
        /// when the result array is null or does not hold exactly one entry, nor when the user
        /// cancels the rationale dialog.
        /// </summary>
        public event EventHandler<bool> WritePermissionHandler;
        /// <summary>
        /// Set in OnCreate to the newest instance so shared code can call RequestWritePermission
        /// and subscribe to its event.
        /// </summary>
        public static MainActivity Shared;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Layout resources and the theme are set before base.OnCreate so the Forms base
            // activity uses them; SetTheme replaces the launcher theme named in the attribute.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            RequestedOrientation = ScreenOrientation.Landscape;
            this.SetTheme(Resource.Style.MainTheme);
            base.OnCreate(savedInstanceState);
            Shared = this;
            Window.AddFlags(WindowManagerFlags.Fullscreen);
            Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            // The flag must be set before Forms.Init for it to take effect.
            Xamarin.Forms.Forms.SetFlags("Brush_Experimental");
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            // Registered before LoadApplication so the app resolves this one shared BLE manager
            // through DependencyService.
            DependencyService.RegisterSingleton<BLE.IBLEManager>(new BLE.Droid.BLEManager());

            //Global value for scaling (602)
            var metrics = new Android.Util.DisplayMetrics();
            WindowManager.DefaultDisplay.GetMetrics(metrics);
            float realHeight, realWidth;
            realHeight = metrics.HeightPixels;
            realWidth = metrics.WidthPixels;
            float density = metrics.ScaledDensity;
            // The longer side in scaled units becomes h and the shorter becomes w, so the ratios
            // do not depend on the current orientation. For example, 1280x800 pixels at density 1
            // gives ScaleW = 1280/1024 = 1.25 and ScaleH = 800/768 ≈ 1.04.
            float h = Math.Max(realHeight / density, realWidth / density), w = Math.Min(realHeight / density, realWidth / density);

            // If the metrics report a zero size, the previous scale values are kept.
            if (h > 0)
            {
                DeviceSpecificDef.ScaleW = h / 1024; //Horizontal scale ratio
            }
            if (w > 0)
            {
                DeviceSpecificDef.ScaleH = w / 768; //Vertical scale ratio
            }

            // Must run before OnStart, which calls CheckPermissions with this list.
            InitPermissions();
            LoadApplication(new App());
            AppState.State.OnAppCreated();
        }
        void InitPermissions()
        {
            // Both branches request the same four Bluetooth and location permissions.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
            {
                requiredPermissions = new string[] {
                    Manifest.Permission.Bluetooth,
                    Manifest.Permission.BluetoothAdmin,
                    Manifest.Permission.AccessCoarseLocation,
                    Manifest.Permission.AccessFineLocation
                };
            }
            else
            {
                requiredPermissions = new string[] {
                    Manifest.Permission.Bluetooth,
                    Manifest.Permission.BluetoothAdmin,
                    Manifest.Permission.AccessCoarseLocation,
                    Manifest.Permission.AccessFineLocation
                };
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            AppState.State.OnAppWillTerminate();
        }
        protected override void OnStart()
        {
            base.OnStart();
            // CheckPermissions may start a permission request and return false; the user's answer
            // then arrives in OnRequestPermissionsResult.
            var granted = CheckPermissions();
            permissionGrantedOnStart = granted;
            AppState.State.OnAppStart(granted);
        }
        protected override void OnStop()
        {
            base.OnStop();
            AppState.State.OnAppStop();
        }
        public bool CheckPermissions()
        {
            if (requiredPermissions == null)
            {
                return false;
            }
            bool permissionsGranted = true;
            // Stops at the first permission that is not granted.
            foreach (var permission in requiredPermissions)
            {
                if (BaseContext.CheckSelfPermission(permission) != Permission.Granted)
                {
                    permissionsGranted = false;
                    break;
                }
            }
            if (permissionsGranted == true)
            {
                return true;
            }
            else
            {
                // Do we need to rationalize permissions?
                bool shouldRationalize = false;
                // If any permission needs an explanation, a dialog is shown first. Ok starts the
                // request, while Cancel only shows a toast, so no result callback follows.
                foreach (var permission in requiredPermissions)
                {
                    if (ActivityCompat.ShouldShowRequestPermissionRationale(this, permission))
                    {
                        shouldRationalize = true;
                        break;
                    }
                }
                if (shouldRationalize)
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("Permissions");
                    builder.SetMessage("Permissions are needed for connect to PELSALIA devices.");
                    builder.SetPositiveButton("Ok", (senderAlert, args) => {
                        ActivityCompat.RequestPermissions(this, requiredPermissions, REQUEST_PERMISSIONS);
                    });
                    builder.SetNegativeButton("Cancel", (senderAlert, args) => {
                        Toast.MakeText(this, "No device will be found.", ToastLength.Short).Show();
                    });
                    Dialog dialog = builder.Create();
                    dialog.Show();
                }
                else
                {
                    ActivityCompat.RequestPermissions(this, requiredPermissions, REQUEST_PERMISSIONS);
                }
                // Returns false even while a request is pending, because the grant is handled
                // later in the result callback.
                return false;
            }
        }

        private string writePermission = Manifest.Permission.WriteExternalStorage;
        /// <summary>
        /// Follows the same rationale-then-request pattern for write storage alone; it issues a
        /// request or shows a rationale on every call, and the outcome comes back through
        /// WritePermissionHandler.
        /// </summary>
        public void RequestWritePermission()
        {
            if (ActivityCompat.ShouldShowRequestPermissionRationale(this, writePermission))
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle("Write Permission");
                builder.SetMessage("Permissions are needed for connect to Accordion.");
                builder.SetPositiveButton("Ok", (senderAlert, args) => {
                    ActivityCompat.RequestPermissions(this, new string[] { writePermission }, REQUEST_WRITE_PERMISSION);
                });
                builder.SetNegativeButton("Cancel", (senderAlert, args) => {
                    Toast.MakeText(this, "You could not export the log file.", ToastLength.Short).Show();
                });
                Dialog dialog = builder.Create();
                dialog.Show();
            }
            else
            {
                ActivityCompat.RequestPermissions(this, new string[] { writePermission }, REQUEST_WRITE_PERMISSION);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            if (requestCode == REQUEST_PERMISSIONS)
            {
                bool permissionGranted = true;
                // If the number of results differs from the requested list, the permissions count
                // as not granted; an empty array from an interrupted request is one such case.
                if (grantResults == null || requiredPermissions == null || grantResults.Length != requiredPermissions.Length)
                {
                    permissionGranted = false;
                }
                for (int i = 0; i < grantResults.Length; ++i)
                {
                    if (grantResults[i] != Permission.Granted)
                    {
                        permissionGranted = false;
                    }
                }
                // Startup is only reported when OnStart did not already see every permission
                // granted, which avoids a second OnAppStart(true).
                if (permissionGranted && !permissionGrantedOnStart)
                {
                    AppState.State.OnAppStart(true);
                }
            }
            else if (requestCode == REQUEST_WRITE_PERMISSION)
            {
                // Exactly one result is expected, because only writePermission was requested.
                if (grantResults == null || grantResults.Length != 1)
                {
                    return;
                }
                if (grantResults[0] == Permission.Granted)
                {
                    WritePermissionHandler?.Invoke(this, true);
                }
                else
                {
                    WritePermissionHandler?.Invoke(this, false);
                }
                
            }
        }
    }
}
