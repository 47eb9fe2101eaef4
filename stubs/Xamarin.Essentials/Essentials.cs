// Stand-in for the Xamarin.Essentials package (1.8.1 is served but throws off-device): the device's preferences, secure storage, display, browser and Apple sign-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using StandIns;

namespace Xamarin.Essentials
{
    // A JSON file under LocalApplicationData ($XDG_DATA_HOME): a new folder is a fresh install.
    class Store
    {
        readonly string path;
        Dictionary<string, string> values;

        /// <summary>
        /// Preferences and secure storage are both kept as plain JSON files in this stub, unlike
        /// Xamarin.Essentials, which uses the platform's settings store and its keystore or
        /// keychain.
        /// </summary>
        public Store(string file) =>
            path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), file);

        Dictionary<string, string> Values => values ??= File.Exists(path)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
            : new Dictionary<string, string>();

        public string Get(string key)
        {
            lock (this)
                return Values.TryGetValue(key, out var v) ? v : null;
        }

        public void Set(string key, string value)
        {
            lock (this)
            {
                if (value == null)
                    Values.Remove(key);
                else
                    Values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(Values));
            }
        }

        public void Clear()
        {
            lock (this)
            {
                values = new Dictionary<string, string>();
                File.Delete(path);
            }
        }
    }

    public static class Preferences
    {
        static readonly Store store = new Store("ralretix.preferences.json");

        public static void Clear() => store.Clear();

        public static void Set(string key, int value) => store.Set(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));

        public static int Get(string key, int defaultValue) =>
            int.TryParse(store.Get(key), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
    }

    public static class SecureStorage
    {
        static readonly Store store = new Store("ralretix.securestorage.json");

        public static Task<string> GetAsync(string key) => Task.FromResult(store.Get(key));

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            store.Set(key, value);
            return Task.CompletedTask;
        }
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        // A phone held upright: 1080 x 2400 px at density 3 (360 x 800 units).
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2400, 3);
    }

    public static class Launcher
    {
        /// <summary>
        /// This stub only checks that the text parses as an absolute URI, whereas
        /// Xamarin.Essentials asks the platform whether an app can open it.
        /// </summary>
        public static Task<bool> CanOpenAsync(string uri) => Task.FromResult(Uri.TryCreate(uri, UriKind.Absolute, out _));

        // The device's browser: the page it opens is printed.
        public static Task OpenAsync(string uri)
        {
            Console.Out.WriteLine("browser: " + uri);
            return Task.CompletedTask;
        }
    }

    public class WebAuthenticatorResult
    {
        public WebAuthenticatorResult(IDictionary<string, string> properties) => Properties = properties;

        public IDictionary<string, string> Properties { get; }

        public string IdToken => Properties.TryGetValue("id_token", out var v) ? v : null;
    }

    public static class AppleSignInAuthenticator
    {
        public class Options
        {
            public bool IncludeFullNameScope { get; set; }
            public bool IncludeEmailScope { get; set; }
        }

        // The device's Apple account comes from APPLE_ACCOUNT = "email;given names;family names";
        // unset, the user cancels the sheet. The id token is JWT-shaped and unsigned.
        public static Task<WebAuthenticatorResult> AuthenticateAsync(Options options = null)
        {
            // The options are ignored in this stub; Xamarin.Essentials uses them to request the
            // name and e-mail scopes.
            var account = SignInAccount.FromSetting("APPLE_ACCOUNT");
            if (account == null)
                throw new TaskCanceledException("The user cancelled Apple sign-in.");
            var sub = "001" + BitConverter.ToString(account.Hash, 0, 16).Replace("-", "").ToLowerInvariant();
            return Task.FromResult(new WebAuthenticatorResult(new Dictionary<string, string> { ["id_token"] = account.IdToken(sub) }));
        }
    }
}
