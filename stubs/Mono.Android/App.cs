// Stand-in for the Android application framework that the head calls (Android.App, Content, Views,
// Widget, Util, Runtime, AndroidX.Core): an activity the host drives through its lifecycle, the
// application context with its broadcast receivers and system services, runtime permissions that
// the host grants, and a display of the size of Xamarin.Essentials' DeviceDisplay.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Bluetooth = "android.permission.BLUETOOTH";
            public const string BluetoothAdmin = "android.permission.BLUETOOTH_ADMIN";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
    }

    public class PackageManager
    {
        public const string FeatureBluetoothLe = "android.hardware.bluetooth_le";

        /// <summary>The stand-in tablet has Bluetooth Low Energy.</summary>
        public bool HasSystemFeature(string name) => name == FeatureBluetoothLe;
    }
}

namespace Android.Content
{
    public class Intent
    {
        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }

        public Intent PutExtra(string name, object value)
        {
            extras[name] = value;
            return this;
        }

        /// <summary>
        /// A stored value that is not an int throws here on the cast, where Android returns the
        /// default value.
        /// </summary>
        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var v) ? (int)v : defaultValue;

        public object GetParcelableExtra(string name) => extras.TryGetValue(name, out var v) ? v : null;
    }

    public class IntentFilter
    {
        public IntentFilter(string action)
        {
            Action = action;
        }

        public string Action { get; }
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
    }

    public class Context
    {
        public const string LocationService = "location";
        public const string InputMethodService = "input_method";

        public string PackageName => "com.ralrovio.droid";

        public PackageManager PackageManager { get; } = new PackageManager();

        public virtual Res.Resources Resources => Android.App.Application.Context.Resources;

        public Context BaseContext => this;

        public virtual object GetSystemService(string name) => Android.App.Application.Context.GetSystemService(name);

        public virtual void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => Android.App.Application.Context.RegisterReceiver(receiver, filter);

        /// <summary>
        /// Only permissions passed earlier to ActivityCompat.RequestPermissions count as granted.
        /// Normal ones such as BLUETOOTH therefore read as denied until requested, while Android
        /// grants them at install.
        /// </summary>
        public Permission CheckSelfPermission(string permission) =>
            Android.App.Application.Context.granted.Contains(permission) ? Permission.Granted : Permission.Denied;
    }
}

namespace Android.App
{
    /// <summary>
    /// The application context: receivers, system services and granted permissions. The host
    /// starts a new one for each run of the program.
    /// </summary>
    public class Application : Context
    {
        internal readonly HashSet<string> granted = new HashSet<string>();
        readonly List<(BroadcastReceiver receiver, IntentFilter filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();
        readonly Locations.LocationManager locationManager = new Locations.LocationManager();
        readonly Views.InputMethods.InputMethodManager inputMethodManager = new Views.InputMethods.InputMethodManager();
        readonly Content.Res.Resources resources = new Content.Res.Resources();

        public static Application Context { get; private set; } = new Application();

        /// <summary>Host hook: a fresh application context for a new run.</summary>
        public static void Reset()
        {
            Context = new Application();
        }

        public override Content.Res.Resources Resources => resources;

        public override object GetSystemService(string name)
        {
            switch (name)
            {
                case LocationService: return locationManager;
                case InputMethodService: return inputMethodManager;
                // Only the location and input-method names give a service in this stub. Any other
                // name gives null, where Android answers many more, such as its Bluetooth service.
                default: return null;
            }
        }

        public override void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
                receivers.Add((receiver, filter));
        }

        /// <summary>Delivers an intent, on the main thread, to the receivers of its action.</summary>
        public void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> targets;
            lock (receivers)
                targets = receivers.Where(r => r.filter.Action == intent.Action).Select(r => r.receiver).ToList();
            Looper.MainLooper.Post(() =>
            {
                foreach (var receiver in targets)
                    receiver.OnReceive(this, intent);
            });
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity : Context
    {
        public ScreenOrientation RequestedOrientation { get; set; }

        public Views.Window Window { get; } = new Views.Window();

        public Views.IWindowManager WindowManager { get; } = new Views.WindowManager();

        /// <summary>
        /// This is always null, where Android gives the focused view, so KeyboardHelper passes a
        /// null window token.
        /// </summary>
        public Views.View CurrentFocus => null;

        /// <summary>No theme is drawn here.</summary>
        public void SetTheme(int resId)
        {
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Runtime.GeneratedEnum] Permission[] grantResults)
        {
        }

        // Host hooks: what Android does to the activity.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformStart() => OnStart();
        public void PerformStop() => OnStop();
        public void PerformDestroy() => OnDestroy();
    }

    public class Dialog
    {
        public virtual void Show()
        {
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The host shows no dialog: a shown dialog is answered at once with its positive button.
    /// </summary>
    public class AlertDialog : Dialog
    {
        EventHandler<DialogClickEventArgs> positive;

        public override void Show()
        {
            positive?.Invoke(this, new DialogClickEventArgs());
        }

        public class Builder
        {
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context)
            {
            }

            /// <summary>
            /// The title, message and negative button are dropped, where Android shows them and
            /// lets the user choose; only the positive handler is ever called.
            /// </summary>
            public Builder SetTitle(string title) => this;

            public Builder SetMessage(string message) => this;

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.positive = handler;
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => this;

            public AlertDialog Create() => dialog;
        }
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>The user has never denied a permission here.</summary>
        public static bool ShouldShowRequestPermissionRationale(Android.App.Activity activity, string permission) => false;

        /// <summary>
        /// The host grants every permission asked for, and answers on the main thread as Android
        /// does.
        /// </summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
            // Permissions the app's manifest does not declare are granted too, where Android
            // denies them.
            foreach (var p in permissions)
                Android.App.Application.Context.granted.Add(p);
            var results = permissions.Select(p => Permission.Granted).ToArray();
            Looper.MainLooper.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
        public float ScaledDensity { get; set; }
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80,
        Fullscreen = 0x400,
    }

    /// <summary>The stand-in screen is always on and full: flags change nothing.</summary>
    public class Window
    {
        public void AddFlags(WindowManagerFlags flags)
        {
        }
    }

    public class Display
    {
        public void GetMetrics(Util.DisplayMetrics metrics)
        {
            var info = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
            metrics.WidthPixels = (int)info.Width;
            metrics.HeightPixels = (int)info.Height;
            metrics.Density = (float)info.Density;
            // Android's ScaledDensity also includes the user's font scale; here it simply equals
            // Density.
            metrics.ScaledDensity = (float)info.Density;
        }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    class WindowManager : IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public class View
    {
        public object WindowToken => null;
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    /// <summary>A touch, with its position in pixels.</summary>
    public class MotionEvent
    {
        readonly float x, y;

        public MotionEvent(MotionEventActions action, float x, float y)
        {
            ActionMasked = action;
            this.x = x;
            this.y = y;
        }

        public MotionEventActions ActionMasked { get; }

        public float GetX() => x;

        public float GetY() => y;
    }

    /// <summary>
    /// The stand-in's screen reports one finger at a time, so no pinch is ever detected.
    /// </summary>
    public class ScaleGestureDetector
    {
        public ScaleGestureDetector(Content.Context context, IOnScaleGestureListener listener)
        {
        }

        public float ScaleFactor => 1f;
        public float FocusX => 0f;
        public float FocusY => 0f;

        /// <summary>
        /// Android's detector returns true here; this one returns false and never calls the
        /// listener.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e) => false;

        public interface IOnScaleGestureListener
        {
            bool OnScaleBegin(ScaleGestureDetector detector);
            bool OnScale(ScaleGestureDetector detector);
            void OnScaleEnd(ScaleGestureDetector detector);
        }

        public class SimpleOnScaleGestureListener : IOnScaleGestureListener
        {
            public virtual bool OnScaleBegin(ScaleGestureDetector detector) => true;
            public virtual bool OnScale(ScaleGestureDetector detector) => false;
            public virtual void OnScaleEnd(ScaleGestureDetector detector)
            {
            }
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0,
    }

    /// <summary>The stand-in has no soft keyboard: hiding it always succeeds.</summary>
    public class InputMethodManager
    {
        public bool HideSoftInputFromWindow(object windowToken, HideSoftInputFlags flags) => true;
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    /// <summary>A toast is written to the console.</summary>
    public class Toast
    {
        string text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

        public void Show()
        {
            Console.WriteLine("Toast: " + text);
        }
    }
}

namespace Android.Locations
{
    /// <summary>The location providers of the stand-in tablet; the host may turn GPS off.</summary>
    public class LocationManager
    {
        public const string GpsProvider = "gps";
        public const string ProvidersChangedAction = "android.location.PROVIDERS_CHANGED";

        bool gpsEnabled = true;

        public bool IsProviderEnabled(string provider) => provider == GpsProvider && gpsEnabled;

        /// <summary>Host hook: turns the GPS provider on or off, as the user would.</summary>
        public void SetGpsEnabled(bool enabled)
        {
            gpsEnabled = enabled;
            Android.App.Application.Context.SendBroadcast(new Intent(ProvidersChangedAction));
        }
    }
}
