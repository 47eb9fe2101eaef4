// Stand-in for Mono.Android (no Android workload here): the activity, its window's brightness, intents and resources.
using System;
using System.Globalization;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.OS
{
    public class Bundle { }
}

namespace Android.Content
{
    public class Context { }

    public class Intent
    {
        // The activity the intent starts: it runs until the user closes it, then answers with a
        // result and data (here only Google's account picker is ever started).
        internal Func<(App.Result, Intent)> Start;
        internal object Extra;
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800 }
}

namespace Android.Views
{
    public class WindowManagerLayoutParams
    {
        // -1: no override, the screen keeps the user's brightness.
        public float ScreenBrightness { get; set; } = -1;
    }

    public class Window
    {
        WindowManagerLayoutParams attributes = new WindowManagerLayoutParams();

        // Android hands out a copy; changes take effect when it is assigned back.
        public WindowManagerLayoutParams Attributes
        {
            get => new WindowManagerLayoutParams { ScreenBrightness = attributes.ScreenBrightness };
            set
            {
                attributes = value;
                Console.WriteLine("brightness: " + value.ScreenBrightness.ToString(CultureInfo.InvariantCulture));
            }
        }
    }
}

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        public Window Window { get; } = new Window();

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        // The started activity answers later, on the UI thread, as Android does.
        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            var (result, data) = intent.Start();
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => OnActivityResult(requestCode, result, data));
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}
