// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android) and for
// Xamarin.Essentials' Platform.Init. No renderer draws here: Forms.Init gives Xamarin.Forms its
// platform services on the main looper, and LoadApplication enables the views for layout, lays the
// main page out at the display size and sends it Appearing.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using SkiaSharp;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static void LoadReferences(Assembly assembly)
        {
            foreach (var name in assembly.GetReferencedAssemblies())
                if (!AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == name.Name))
                    LoadReferences(Assembly.Load(name));
        }

        public static void SetFlags(params string[] flags)
        {
            Device.SetFlags(flags);
        }

        public static void Init(Context activity, Bundle bundle)
        {
            // The app's assemblies are all loaded, as from an APK, so that DependencyService and
            // the visuals find what they declare.
            LoadReferences(activity.GetType().Assembly);
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            ExpressionSearch.Default = new Platform.Android.AndroidExpressionSearch();
            Device.Info = new Platform.Android.AndroidDeviceInfo();
            // Always a tablet here; Xamarin.Forms on Android chooses Phone or Tablet from the
            // screen's smallest width.
            Device.SetIdiom(TargetIdiom.Tablet);
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResourcesProvider>();
        }
    }
}

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Finds the objects of a type that an expression reads, as RelativeLayout's constraints need:
    /// the values of the constants and captured variables it reaches.
    /// </summary>
    class AndroidExpressionSearch : System.Linq.Expressions.ExpressionVisitor, IExpressionSearch
    {
        readonly System.Collections.Generic.List<object> results = new System.Collections.Generic.List<object>();
        Type targetType;

        public System.Collections.Generic.List<T> FindObjects<T>(System.Linq.Expressions.Expression expression) where T : class
        {
            results.Clear();
            targetType = typeof(T);
            Visit(expression);
            return results.OfType<T>().ToList();
        }

        protected override System.Linq.Expressions.Expression VisitMember(System.Linq.Expressions.MemberExpression node)
        {
            if (node.Expression is System.Linq.Expressions.ConstantExpression constant && constant.Value != null)
            {
                object value = node.Member is FieldInfo field ? field.GetValue(constant.Value) : ((PropertyInfo)node.Member).GetValue(constant.Value);
                if (value != null && targetType.IsInstanceOfType(value))
                    results.Add(value);
            }
            return base.VisitMember(node);
        }
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary, so the built-in Device.Styles keys resolve to nothing; the Android
        /// platform supplies styles for them.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class AndroidDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize
        {
            get
            {
                var info = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
                return new Size(info.Width, info.Height);
            }
        }

        public override Size ScaledScreenSize => new Size(PixelScreenSize.Width / ScalingFactor, PixelScreenSize.Height / ScalingFactor);

        public override double ScalingFactor => Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density;
    }

    /// <summary>Animation frames every 16 ms on the main looper while the ticker is enabled.</summary>
    class LooperTicker : Ticker
    {
        bool enabled;

        protected override void EnableTimer()
        {
            enabled = true;
            Looper.MainLooper.PostDelayed(Tick, 16);
        }

        protected override void DisableTimer()
        {
            enabled = false;
        }

        void Tick()
        {
            if (!enabled)
                return;
            SendSignals();
            Looper.MainLooper.PostDelayed(Tick, 16);
        }
    }

    class AndroidPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

        /// <summary>
        /// Fixed at Light; the Android platform reads the night mode of the configuration.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

        public Ticker CreateTicker() => new LooperTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Fixed sizes, with the target type and useOldSizes ignored; Android's values depend on
        /// the target view and the old-sizes setting.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Always throws, where the Android platform downloads the stream over HTTP.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException("no network here");

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        /// <summary>
        /// Does nothing; Android opens the URI through an ACTION_VIEW intent.
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            long ms = (long)interval.TotalMilliseconds;
            Action tick = null;
            tick = () =>
            {
                if (callback())
                    Looper.MainLooper.PostDelayed(tick, ms);
            };
            Looper.MainLooper.PostDelayed(tick, ms);
        }

        public void QuitApplication()
        {
            Looper.MainLooper.Quit();
        }

        /// <summary>
        /// What a native view would ask for: text at its font size (SkiaSharp's measure), with the
        /// padding of a button or an entry; other views their platform's usual minimum.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = null;
            double fontSize = 14, padW = 0, padH = 0, minW = 0;
            switch (view)
            {
                case Label label:
                    text = label.Text ?? label.FormattedText?.ToString();
                    fontSize = label.FontSize;
                    break;
                case Button button:
                    text = button.Text;
                    fontSize = button.FontSize;
                    padW = 32;
                    padH = 24;
                    break;
                case Entry entry:
                    text = string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text;
                    fontSize = entry.FontSize;
                    padH = 16;
                    minW = 100;
                    break;
                case Switch _:
                    return new SizeRequest(new Size(50, 30));
                case ActivityIndicator _:
                    return new SizeRequest(new Size(40, 40));
                default:
                    return new SizeRequest(new Size(0, 0));
            }
            using (var paint = new SKPaint { TextSize = (float)Math.Max(1, fontSize) })
            {
                double w = paint.MeasureText(text ?? "") + padW, h = paint.FontSpacing + padH;
                w = Math.Max(w, minW);
                if (w > widthConstraint)
                {
                    // Text wraps: more lines of the constrained width.
                    h *= Math.Ceiling(w / Math.Max(1, widthConstraint));
                    w = widthConstraint;
                }
                return new SizeRequest(new Size(w, h));
            }
        }
    }

    public class FormsAppCompatActivity : Activity
    {
        Application application;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            this.application = application;
            application.DescendantAdded += (s, e) => EnablePlatform(e.Element);
            EnablePlatform(application.MainPage);
            var info = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
            application.MainPage.Layout(new Rectangle(0, 0, info.Width / info.Density, info.Height / info.Density));
            application.MainPage.SendAppearing();
        }

        /// <summary>What a renderer does when it is made for an element and its children.</summary>
        static void EnablePlatform(Element element)
        {
            if (element is VisualElement visual)
                visual.IsPlatformEnabled = true;
            foreach (var child in element.LogicalChildren)
                EnablePlatform(child);
        }

        protected override void OnStart()
        {
            base.OnStart();
            application?.SendStart();
        }

        protected override void OnStop()
        {
            base.OnStop();
            application?.SendSleep();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    /// <summary>A native text field that nothing draws: its styling changes nothing.</summary>
    public class EditText : global::Android.Views.View
    {
        public void SetBackground(global::Android.Graphics.Drawables.Drawable background)
        {
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public void SetRawInputType(global::Android.Text.InputTypes type)
        {
        }
    }

    public class VisualElementRenderer<TElement> : global::Android.Views.View where TElement : VisualElement
    {
        public VisualElementRenderer(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public TElement Element { get; private set; }

        /// <summary>Host hook: the platform gives the renderer its element.</summary>
        public void SetElement(TElement element)
        {
            var old = Element;
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        public virtual bool OnTouchEvent(global::Android.Views.MotionEvent e) => false;
    }

    public class EntryRenderer : VisualElementRenderer<Entry>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        public EditText Control { get; private set; }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            // The control is made once and never takes the entry's text, font or other properties,
            // as Android's EntryRenderer does on each property change.
            if (Control == null && e.NewElement != null)
                Control = new EditText();
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>Nothing of the activity is needed by the Essentials stand-in.</summary>
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}
