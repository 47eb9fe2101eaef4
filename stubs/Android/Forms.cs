// Stand-in for Xamarin.Forms.Platform.Android (no Android workload here): Forms.Init gives Xamarin.Forms a headless device whose UI thread is the caller's SynchronizationContext.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new Services(SynchronizationContext.Current ?? new SynchronizationContext());
            Device.Info = new Info();
            // Always phone here; Android's Forms.Init picks the idiom from the device, giving
            // tablet on large screens.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Resources>();
        }

        // The phone that Xamarin.Essentials' DeviceDisplay stand-in describes: 1080 x 2400 px at density 3.
        class Info : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 2400);
            public override Size ScaledScreenSize => new Size(360, 800);
            public override double ScalingFactor => 3;
        }

        class Resources : ISystemResourcesProvider
        {
            /// <summary>
            /// Empty here, so Device.Styles keys find nothing; Android's provider fills them with
            /// platform text styles.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class Ticker : Internals.Ticker
        {
            readonly SynchronizationContext ui;
            Timer timer;
            public Ticker(SynchronizationContext ui) => this.ui = ui;
            protected override void EnableTimer() => timer = new Timer(_ => ui.Post(_ => SendSignals(), null), null, 16, 16);
            protected override void DisableTimer() => timer?.Dispose();
        }

        // Image downloads are not cached: a store that keeps nothing.
        class Store : IIsolatedStorageFile
        {
            public Task CreateDirectoryAsync(string path) => Task.CompletedTask;
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(true);
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(false);
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(DateTimeOffset.MinValue);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new MemoryStream());
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => OpenFileAsync(path, mode, access);
        }

        class Services : IPlatformServices
        {
            readonly SynchronizationContext ui;
            readonly Thread uiThread = Thread.CurrentThread;
            public Services(SynchronizationContext ui) => this.ui = ui;

            public string RuntimePlatform { get; } = Environment.GetEnvironmentVariable("RUNTIME_PLATFORM") ?? Device.Android;
            public bool IsInvokeRequired => Thread.CurrentThread != uiThread;
            /// <summary>
            /// Always light, whereas Android reports dark when system night mode is on.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public void BeginInvokeOnMainThread(Action action) => ui.Post(_ => action(), null);
            public Internals.Ticker CreateTicker() => new Ticker(ui);
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
            public IIsolatedStorageFile GetUserStoreForApplication() => new Store();
            /// <summary>
            /// Only prints the address; Android opens it with an activity.
            /// </summary>
            public void OpenUriAction(Uri uri) => Console.WriteLine("browser: " + uri);
            public void QuitApplication() { }
            /// <summary>
            /// Every view measures 0 by 0 here; Android measures the native control.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

            // Android's sizes in dp for each named size.
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
                NamedSize.Body => 16, NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16,
                NamedSize.Caption => 12, _ => 14,
            };

            // Runs the callback on the UI thread after each interval until it returns false.
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => ui.Post(_ =>
                {
                    if (callback())
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else
                        timer.Dispose();
                }, null), null, interval, Timeout.InfiniteTimeSpan);
            }
        }
    }

    public class FormsAppCompatActivity : Activity
    {
        /// <summary>
        /// Only sets Application.Current; the real method also builds the renderers and shows
        /// MainPage.
        /// </summary>
        protected void LoadApplication(Application application) => Application.Current = application;
    }
}
