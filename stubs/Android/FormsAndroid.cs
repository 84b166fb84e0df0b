// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android.dll, which needs Mono.Android):
// Forms.Init installs a headless platform whose screen is Android.Phone; AndroidActivity.SetPage shows a page
// as Xamarin.Forms 5 does; the renderer bases take their element through SetElement. Obsolete texts as in XF 5.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Context = Android.Content.Context;

namespace Xamarin.Forms
{
    public static class Forms
    {
        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, global::Android.OS.Bundle bundle)
        {
#pragma warning disable CS0618
            Context = activity;
#pragma warning restore CS0618
            if (IsInitialized) return;
            // The app's assemblies are all loaded, as from its package: every one in the program's folder.
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                try { Assembly.LoadFrom(file); } catch (Exception e) when (e is BadImageFormatException || e is FileLoadException) { }
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResources>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            global::Android.Phone.Listen();
            IsInitialized = true;
        }

        sealed class HeadlessPlatformServices : IPlatformServices
        {
            static readonly HttpClient Http = new HttpClient();
            static readonly HashSet<Timer> Timers = new HashSet<Timer>();

            public bool IsInvokeRequired => !global::Android.Phone.IsMainThread;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// Always Light here, while Xamarin.Forms on Android reports Dark when the device is in
            /// night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public void BeginInvokeOnMainThread(Action action) => global::Android.Phone.Post(action);
            public Ticker CreateTicker() => new HeadlessTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
            public string GetMD5Hash(string input) => GetHash(input);
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);
            public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore();
            /// <summary>
            /// Gives a zero size for every view, while the Android platform measures the native
            /// view within the constraints.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
            public void QuitApplication() => global::Android.Phone.Out.WriteLine("[quit]");

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 18, NamedSize.Large => 22,
                NamedSize.Body => 16, NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Title => 24,
                NamedSize.Subtitle => 16, _ => 14,
            };

#pragma warning disable CS0618 // Forms.Context: the activity showing the app
            public void OpenUriAction(Uri uri) => Context.StartActivity(new global::Android.Content.Intent(
                global::Android.Content.Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())));
#pragma warning restore CS0618

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => global::Android.Phone.Post(() =>
                {
                    if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else lock (Timers) { Timers.Remove(timer); timer.Dispose(); }
                }));
                lock (Timers) Timers.Add(timer);
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }
        }

        sealed class FolderStore : IIsolatedStorageFile
        {
            /// <summary>
            /// Files go to a shared folder under the temp path, while Xamarin.Forms on Android uses
            /// the app's isolated storage.
            /// </summary>
            static string P(string path) => Path.Combine(Path.GetTempPath(), "xf-store", path);
            public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(P(path)); return Task.CompletedTask; }
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(P(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(P(path), mode, access));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(P(path), mode, access, share));
        }

        sealed class HeadlessTicker : Ticker
        {
            Timer _timer;
            /// <summary>
            /// Signals come from a fixed 16 ms timer, while Xamarin.Forms' Android ticker follows
            /// the display's frames through a ValueAnimator.
            /// </summary>
            protected override void EnableTimer() => _timer = new Timer(_ => global::Android.Phone.Post(() => SendSignals(-1)), null, 16, 16);
            protected override void DisableTimer() { _timer?.Dispose(); _timer = null; }
        }

        sealed class HeadlessDeviceInfo : DeviceInfo
        {
            /// <summary>
            /// The screen size and scale are fixed values here, while the Android platform reads
            /// them from the display's metrics.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        sealed class HeadlessSystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : global::Android.App.Activity
    {
        Application _application;

        [Obsolete("SetPage is obsolete as of version 1.3.0. Please use protected LoadApplication (Application app) instead.")]
        public void SetPage(Page page) => LoadApplication(new Application { MainPage = page });

        protected void LoadApplication(Application application)
        {
            _application = application;
            Application.SetCurrentApplication(application);
            // Only hands the app to Android.Phone, while Xamarin.Forms' activity builds its
            // platform and sets it as the activity's content view here.
            global::Android.Phone.Show(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            _application?.SendStart();
        }
    }

    [Obsolete("AndroidActivity is obsolete as of version 1.3.0. Please use FormsApplicationActivity instead.")]
    public class AndroidActivity : FormsApplicationActivity { }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement NewElement { get; }
        public TElement OldElement { get; }
    }

#pragma warning disable CS0618 // the obsolete constructors take Forms.Context, as in XF 5
    public abstract class VisualElementRenderer<TElement> : global::Android.Views.View, IVisualElementRenderer
        where TElement : VisualElement
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use VisualElementRenderer(Context) instead.")]
        protected VisualElementRenderer() : base(Forms.Context) { }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        /// <summary>
        /// Only swaps the PropertyChanged handler and raises OnElementChanged, while the Forms
        /// renderer also sets up its tracker, its child packager and more.
        /// </summary>
        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null) element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View where TNativeView : global::Android.Views.View
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use ViewRenderer(Context) instead.")]
        protected ViewRenderer() { }

        public TNativeView Control { get; private set; }
        protected void SetNativeControl(TNativeView control) => Control = control;
    }

    public class ViewRenderer : ViewRenderer<View, global::Android.Views.View>
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use ViewRenderer(Context) instead.")]
        public ViewRenderer() { }
    }

    public class ListViewRenderer : ViewRenderer<ListView, global::Android.Widget.ListView>
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use ListViewRenderer(Context) instead.")]
        public ListViewRenderer() { }
    }

    public class TabbedRenderer : VisualElementRenderer<TabbedPage>
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use TabbedRenderer(Context) instead.")]
        public TabbedRenderer() { }
    }
#pragma warning restore CS0618
}
