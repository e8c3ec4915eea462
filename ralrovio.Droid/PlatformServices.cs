/*
 * Android implementations of the shared code's service interfaces, each registered with
 * Xamarin.Forms DependencyService by the assembly attributes. Permission checks ask ContextCompat
 * about the application context. Hiding the keyboard and requesting write access need
 * MainActivity.Shared; without it they do nothing or return false. The write-permission answer
 * arrives later through the activity's WritePermissionHandler and is passed on as
 * WriteExtFilePermissionChanged.
 */
using System;
using Android.Content;
using Android.Content.PM;
using Android.Views.InputMethods;
using AndroidX.Core.Content;
using ralrovio.Droid;
using ralrovio.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(PermissionService))]
[assembly: Dependency(typeof(KeyboardHelper))]
[assembly: Dependency(typeof(NavBarUtils))]
[assembly: Dependency(typeof(NativeUtils))]
[assembly: Dependency(typeof(WriteExtFilePermission))]
namespace ralrovio.Droid
{
    /// <summary>
    /// The Android services the shared code takes from DependencyService.
    /// </summary>
    public class PermissionService : IPermission
    {
        public bool CheckLocationPermission()
        {
            return ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.AccessFineLocation) == Permission.Granted;
        }
    }

    public class KeyboardHelper : IKeyboardHelper
    {
        public void HideKeyboard()
        {
            var activity = MainActivity.Shared;
            var imm = activity?.GetSystemService(Context.InputMethodService) as InputMethodManager;
            // If activity is null, imm is null too, and this call, with its activity.CurrentFocus,
            // is skipped. With no focused view, a null token is passed.
            imm?.HideSoftInputFromWindow(activity.CurrentFocus?.WindowToken, HideSoftInputFlags.None);
        }
    }

    public class NavBarUtils : INavBarUtils
    {
        /// <summary>
        /// The height of Android's navigation bar in view units; 0 where the system has none.
        /// </summary>
        public float GetNavigationBarHeight()
        {
            var resources = Android.App.Application.Context.Resources;
            int id = resources.GetIdentifier("navigation_bar_height", "dimen", "android");
            // GetIdentifier gives 0 when the system defines no such dimension. The pixel size is
            // divided by the scaling factor, so 96 px at 3.0 gives 32.
            return id > 0 ? (float)(resources.GetDimensionPixelSize(id) / Device.Info.ScalingFactor) : 0;
        }
    }

    public class NativeUtils : LTest.INativeUtils
    {
        /// <summary>
        /// The view's position on the page: its own and its parents' positions, less the scroll
        /// of the scrolling parents.
        /// </summary>
        public Point GetCoordinates(VisualElement view)
        {
            double x = 0, y = 0;
            // Each element's X and Y are relative to its parent, so summing them up the chain
            // gives the page position. Ancestor ScrollViews subtract their scroll offset; the
            // view's own scroll is skipped, since it moves only its content. A label at Y 300 in a
            // ScrollView at Y 50 scrolled by 200 ends at Y 150.
            for (Element e = view; e != null; e = e.Parent)
            {
                if (e is VisualElement v)
                {
                    x += v.X;
                    y += v.Y;
                }
                if (e is ScrollView s && e != view)
                {
                    x -= s.ScrollX;
                    y -= s.ScrollY;
                }
            }
            return new Point(x, y);
        }
    }

    public class WriteExtFilePermission : IWriteExtFilePermission
    {
        public event EventHandler<bool> WriteExtFilePermissionChanged;

        public bool CheckWriteExtFilePermission()
        {
            return ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.WriteExternalStorage) == Permission.Granted;
        }

        public bool RequestWriteExtFilePermission()
        {
            var activity = MainActivity.Shared;
            if (activity == null)
                return false;
            // Removing before adding keeps a single subscription however often this is called, so
            // each answer raises the event once. True means the request was made, not that it was
            // granted.
            activity.WritePermissionHandler -= OnWritePermission;
            activity.WritePermissionHandler += OnWritePermission;
            activity.RequestWritePermission();
            return true;
        }

        void OnWritePermission(object sender, bool granted)
        {
            WriteExtFilePermissionChanged?.Invoke(this, granted);
        }

        public string GetWriteExtDirectoryPath()
        {
            return Android.OS.Environment.ExternalStorageDirectory?.AbsolutePath;
        }
    }
}
