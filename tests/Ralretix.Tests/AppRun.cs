using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Ralretix.Tests
{
    /// <summary>
    /// Runs the built programs as a person would: the app through its launcher, with a typed script
    /// on standard input, and the server stand-in on a free loopback port.
    /// </summary>
    public static class AppRun
    {
        static readonly string testBin = AppContext.BaseDirectory;
        static readonly string configuration = new DirectoryInfo(Path.TrimEndingDirectorySeparator(testBin)).Parent.Name;

        public static string Root
        {
            get
            {
                var dir = new DirectoryInfo(testBin);
                while (!File.Exists(Path.Combine(dir.FullName, "Ralretix.slnx")))
                    dir = dir.Parent;
                return dir.FullName;
            }
        }

        public static string Program(string name) =>
            Path.Combine(Root, "stubs", name, "bin", configuration, "net10.0", name + ".dll");

        public static string NewDataHome() => Directory.CreateTempSubdirectory("ralretix-home").FullName;

        /// <summary>
        /// Waits up to a minute for done, e.g. for a line on the server's console.
        /// </summary>
        public static void Until(Func<bool> done)
        {
            for (var i = 0; !done(); i++)
            {
                Assert.True(i < 600, "waited in vain");
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// A loopback address on a free port: nothing answers there until a server is started on it.
        /// </summary>
        public static string FreeUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return url;
        }

        /// <summary>
        /// Starts the app with the given settings, types the script and returns what the screen
        /// printed. A data folder that already chose its country starts at the login page.
        /// </summary>
        public static string App(string script, string dataHome, string apiUrl, params (string, string)[] settings) =>
            App(script, () => "", dataHome, apiUrl, settings);

        /// <summary>
        /// As above; once the script is typed, rest (which may wait, e.g. for a mail on the server)
        /// gives the commands typed after it.
        /// </summary>
        public static string App(string script, Func<string> rest, string dataHome, string apiUrl, params (string, string)[] settings)
        {
            var start = new ProcessStartInfo("dotnet", "\"" + Program("Launcher") + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardInputEncoding = new UTF8Encoding(false),
                StandardOutputEncoding = Encoding.UTF8,
            };
            start.Environment["XDG_DATA_HOME"] = dataHome;
            start.Environment["RALRETIX_API_URL"] = apiUrl;
            foreach (var name in new[] { "GOOGLE_ACCOUNT", "FACEBOOK_ACCOUNT", "APPLE_ACCOUNT", "FINGERPRINT", "RUNTIME_PLATFORM" })
                start.Environment.Remove(name);
            foreach (var (name, value) in settings)
                start.Environment[name] = value;
            using var app = System.Diagnostics.Process.Start(start);
            var error = app.StandardError.ReadToEndAsync();
            var output = app.StandardOutput.ReadToEndAsync();
            app.StandardInput.Write(script.Replace("\r", ""));
            app.StandardInput.Flush();
            app.StandardInput.Write(rest().Replace("\r", ""));
            app.StandardInput.Close();
            Assert.True(app.WaitForExit(120000), "the app did not end");
            return output.Result + error.Result;
        }
    }

    /// <summary>
    /// One server stand-in for the tests of a collection; Output is its console (requests, mails).
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        readonly System.Diagnostics.Process server;
        readonly StringBuilder output = new StringBuilder();

        public string Url { get; }

        public ServerFixture()
        {
            Url = AppRun.FreeUrl();
            var start = new ProcessStartInfo("dotnet", "\"" + AppRun.Program("Server") + "\" --urls " + Url)
            {
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            server = System.Diagnostics.Process.Start(start);
            server.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            server.BeginOutputReadLine();
            using var client = new HttpClient();
            for (var i = 0; ; i++)
            {
                try
                {
                    client.GetAsync(Url + "/api/timestamp").Result.EnsureSuccessStatusCode();
                    break;
                }
                catch (Exception) when (i < 100 && !server.HasExited)
                {
                    Thread.Sleep(200);
                }
                catch (Exception e)
                {
                    throw new Exception("the server did not start: " + Output, e);
                }
            }
        }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        public void Dispose()
        {
            server.Kill(true);
            server.WaitForExit();
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
