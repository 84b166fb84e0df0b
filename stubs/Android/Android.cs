// Stand-in for Mono.Android (Android.* and Java.Lang): only the types and members JalnoTo.Droid calls, acting as
// the device. Started Intents go to Android.Phone (printed and kept); LocationManager reports the position in
// the setting JALNOTO_DEVICE_LOCATION ("lat,lon") through a "gps" provider, and has no such provider without it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject
    {
        public IntPtr Handle { get; protected set; }
        /// <summary>
        /// Does nothing here, while Mono.Android's Java.Lang.Object.Dispose releases the reference
        /// to the Java peer.
        /// </summary>
        public void Dispose() { }
    }
}

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string _text;
        Uri(string text) { _text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => _text;
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string LocationService = "location";
        public virtual void StartActivity(Intent intent) => Phone.Start(intent, null);
        /// <summary>
        /// Any name but "location" gives null here, and each call makes a new LocationManager;
        /// Android returns its other system services for their names.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name) =>
            name == LocationService ? new Locations.LocationManager() : null;
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraIntent = "android.intent.extra.INTENT";

        readonly Dictionary<string, object> _extras = new Dictionary<string, object>();
        internal System.Action Opened; // what the started screen does once it is up (the sign-in screen)

        public Intent() { }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent PutExtra(string name, string value) { _extras[name] = value; return this; }
        public string GetStringExtra(string name) => _extras.TryGetValue(name, out var v) ? v as string : null;
        public object GetParcelableExtra(string name) => _extras.TryGetValue(name, out var v) ? v : null;

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent { Action = ActionChooser };
            chooser._extras[ExtraIntent] = target;
            chooser._extras[ExtraTitle] = title;
            return chooser;
        }

        public override string ToString() => string.Join(" ", new[]
        {
            Action, Data?.ToString(), Type == null ? null : "type=" + Type,
            _extras.Count == 0 ? null : $"{{{string.Join(", ", _extras.Select(e => $"{e.Key}={e.Value}"))}}}",
        }.Where(part => part != null));
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        public ActionBar ActionBar { get; } = new ActionBar();

        public void StartActivityForResult(Intent intent, int requestCode) => Phone.Start(intent, requestCode);

        /// <summary>What Android does when the launcher starts the activity: OnCreate, then OnStart.</summary>
        public void Launch(Bundle savedInstanceState = null)
        {
            OnCreate(savedInstanceState);
            OnStart();
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
    }

    public class ActionBar : Java.Lang.Object
    {
        readonly List<Tab> _tabs = new List<Tab>();

        /// <summary>
        /// Always true here, while Android's ActionBar.IsShowing turns false once the bar is
        /// hidden.
        /// </summary>
        public bool IsShowing => true;
        public int TabCount => _tabs.Count;
        public int SelectedNavigationIndex { get; private set; } = -1;
        public Tab SelectedTab => SelectedNavigationIndex < 0 ? null : _tabs[SelectedNavigationIndex];
        public Tab GetTabAt(int index) => _tabs[index];

        // Filled by the Forms platform for the TabbedPage on screen, as Xamarin.Forms' non-AppCompat platform does.
        internal void SetTabs(IEnumerable<string> titles, int selected)
        {
            _tabs.Clear();
            _tabs.AddRange(titles.Select(t => new Tab().SetText(t)));
            SelectedNavigationIndex = selected;
        }

        public class Tab : Java.Lang.Object
        {
            public string Text { get; private set; }
            public int Icon { get; private set; } // the drawable's resource id (a Drawable on Android)
            public Tab SetIcon(int resId) { Icon = resId; return this; }
            public Tab SetText(string text) { Text = text; return this; }
        }
    }
}

namespace Android.Graphics
{
    public class Canvas : Java.Lang.Object { }
}

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        public Context Context { get; }
        public void Draw(Graphics.Canvas canvas) => OnDraw(canvas);
        public void DispatchWindowVisibilityChanged(ViewStates visibility) => OnWindowVisibilityChanged(visibility);
        protected virtual void OnDraw(Graphics.Canvas canvas) { }
        protected virtual void OnWindowVisibilityChanged(ViewStates visibility) { }
    }
}

namespace Android.Widget
{
    public class ListView : Views.View
    {
        public ListView(Context context) : base(context) { }
    }
}

namespace Android.Locations
{
    public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }

    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface ILocationListener : Runtime.IJavaObject
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string PassiveProvider = "passive";
        readonly List<ILocationListener> _listeners = new List<ILocationListener>();

        static double[] Fix()
        {
            var setting = Environment.GetEnvironmentVariable("JALNOTO_DEVICE_LOCATION");
            return string.IsNullOrWhiteSpace(setting) ? null
                : setting.Split(',').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>
        /// enabledOnly is ignored here; Android also lists disabled providers when it is false.
        /// </summary>
        public IList<string> GetProviders(bool enabledOnly) =>
            Fix() == null ? new List<string> { PassiveProvider } : new List<string> { GpsProvider, PassiveProvider };

        public bool IsProviderEnabled(string provider) => GetProviders(true).Contains(provider);

        /// <summary>The fix reaches the listener on the main thread (Phone.Pump), unless it stops listening first.</summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            _listeners.Add(listener);
            var fix = Fix();
            if (fix != null && provider == GpsProvider)
                Phone.Post(() =>
                {
                    if (_listeners.Contains(listener))
                        listener.OnLocationChanged(new Location(provider) { Latitude = fix[0], Longitude = fix[1] });
                });
        }

        public void RemoveUpdates(ILocationListener listener) => _listeners.RemoveAll(l => l == listener);
    }
}
