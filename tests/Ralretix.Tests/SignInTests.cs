/*
 * Drives the app through text scripts of commands such as tap, type, pick, wait, show and back,
 * then searches the returned output for routes, alerts, buttons and check boxes across mail
 * sign-in, fingerprint sign-in, registration and logout. Each test joins the shared script
 * fragments, runs them with a data home directory and an API URL, and inspects the text. Echoed
 * commands carry a "> " prefix, which After and the slicing use so that only output following a
 * given command is checked. Tests that reuse one data home across runs check what persists between
 * starts.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Ralretix.Tests
{
    /// <summary>
    /// Being in the "server" collection makes xUnit share one ServerFixture with the other classes
    /// there and keeps their tests from running in parallel.
    /// </summary>
    [Collection("server")]
    public class SignInTests
    {
        const string Mail = "tap Iniciar sesión con correo\n";
        const string Ana = "type Username = ana@example.com\ntype Password = Ana12345\n";
        const string SignIn = "tap INICIAR SESIÓN\nwait 2\nshow\n";
        const string Form = "go Register\ntype Nombre(s) = Luisa\ntype Apellido(s) = Rojas\npick Estado = Cesar\n";

        readonly ServerFixture server;

        public SignInTests(ServerFixture server) => this.server = server;

        /// <summary>
        /// Settings are name and value pairs passed through unchanged, such as ("FINGERPRINT",
        /// "accept") to give the app a sensor that accepts.
        /// </summary>
        string Run(string script, string home, params (string, string)[] settings) =>
            AppRun.App(script, home, server.Url, settings);

        /// <summary>
        /// LastIndexOf keeps only the text after the final echo of the command, so a command used
        /// several times is judged by its last use; a command that never appears makes Substring
        /// throw on the -1 start.
        /// </summary>
        static string After(string output, string command) => output.Substring(output.LastIndexOf("> " + command));

        [Fact]
        public void AWrongPasswordStaysOnTheMailPageAndTheRightOneReachesHome()
        {
            var output = Run("tap COLOMBIA 🇨🇴\n" + Mail + "type Username = ana@example.com\ntype Password = Ana1234\n" + SignIn
                + "tap Olvidé mi contraseña\ntap REGRESAR\nshow\n" + Mail + Ana + SignIn, AppRun.NewDataHome());

            // Everything before the first "> tap Olvidé" belongs to the attempt with the wrong
            // password.
            var wrong = output.Substring(0, output.IndexOf("> tap Olvidé"));
            Assert.Contains("alert Aviso: Correo o contraseña incorrectos", wrong);
            Assert.Contains("button INICIAR SESIÓN", wrong);
            Assert.Contains("alert Aviso: Para recuperar tu contraseña", output);
            Assert.Contains("button Continuar con Google", After(output, "tap REGRESAR"));
            var home = After(output, "tap INICIAR SESIÓN");
            Assert.Contains("route //Home", home);
            Assert.Contains("item Noche de Salsa en el Parque", home);
        }

        [Fact]
        public void AnAddressThatIsMissingOrMalformedIsRefused()
        {
            var output = Run("tap COLOMBIA 🇨🇴\n" + Mail + "tap INICIAR SESIÓN\ntype Username = ana@example\ntype Password = Ana12345\n" + SignIn, AppRun.NewDataHome());

            // Split yields one more piece than there are matches, so the expected 2 is one alert
            // for the tap with empty fields and one for the address without a domain.
            Assert.Equal(2, output.Split("alert Email Inavalido: Correo ingresado no es uno valido").Length - 1);
            Assert.Contains("route //Countries/Login/Mail", After(output, "show"));
        }

        [Fact]
        public void TheFingerAloneSignsInOnceEnrolledAndIsTurnedOffWhenTheServerRefuses()
        {
            var home = AppRun.NewDataHome();
            var finger = ("FINGERPRINT", "accept");

            // The first show captures the box unchecked before "check" ticks it, so enrolment
            // happens during the sign-in that follows.
            var enrol = Run("tap COLOMBIA 🇨🇴\n" + Mail + "show\n" + Ana + "check\n" + SignIn, home, finger);
            Assert.Contains("check [ ]", enrol);
            Assert.Contains("fingerprint: autentificate para activar Biometricos -> accepted", enrol);
            Assert.Contains("route //Home", After(enrol, "show"));

            // The same data home is reused, so opening the mail page alone prompts for the finger
            // and reaches Home with no typing.
            var again = Run(Mail + "wait 2\nshow\n", home, finger);
            Assert.Contains("fingerprint: autentificate para ingresar -> accepted", again);
            Assert.Contains("route //Home", again);

            // The stored password goes stale, as when it was changed on the web site.
            var stored = Path.Combine(home, "ralretix.securestorage.json");
            // The stored file is edited directly so that the saved password no longer matches the
            // server's account.
            File.WriteAllText(stored, File.ReadAllText(stored).Replace("Ana12345", "Ana54321"));
            // The first mail visit tries the stale password and is refused; back and a second
            // visit show the page after biometrics have been turned off.
            var refused = Run(Mail + "wait 2\nback\n" + Mail + "wait 1\nshow\n", home, finger);
            Assert.Contains("alert Biometrico desactivado", refused);
            var next = After(refused, "show");
            Assert.DoesNotContain("fingerprint:", next);
            Assert.Contains("check [ ]", next);
        }

        [Fact]
        public void WithoutASensorNoBoxShowsAndARejectedFingerStoresNothing()
        {
            var none = Run("tap COLOMBIA 🇨🇴\n" + Mail + "show\n", AppRun.NewDataHome());
            Assert.Contains("button INICIAR SESIÓN", none);
            Assert.DoesNotContain("check [", none);

            var home = AppRun.NewDataHome();
            // The rejected finger still lets the password sign-in reach Home; logging out and
            // returning to the mail page checks that nothing was enrolled.
            var rejected = Run("tap COLOMBIA 🇨🇴\n" + Mail + Ana + "check\n" + SignIn + "tap Logout\n" + Mail + "wait 1\nshow\n", home, ("FINGERPRINT", "reject"));
            Assert.Contains("fingerprint: autentificate para activar Biometricos -> rejected", rejected);
            Assert.Contains("route //Home", rejected);
            Assert.DoesNotContain("para ingresar", rejected);
            Assert.Contains("check [ ]", After(rejected, "show"));
            // Nothing at all is written to secure storage when the finger is rejected.
            Assert.False(File.Exists(Path.Combine(home, "ralretix.securestorage.json")));
        }

        [Fact]
        public void RegisteringANewAddressReachesHomeAndAKnownOneIsRefused()
        {
            // Both address fields are filled with a known address first, which is refused, then
            // both are changed to a new one, which succeeds.
            var output = Run("tap COLOMBIA 🇨🇴\n" + Form + "show\ntype correo electronico = ana@example.com\ntype Correo electronico = ana@example.com\n"
                + "type Contraseña = Luisa2024\ntype Confirmar contraseña = Luisa2024\ntap Crear Cuenta\n"
                + "type correo electronico = luisa.rojas@example.com\ntype Correo electronico = luisa.rojas@example.com\ntap Crear Cuenta\nwait 2\nshow\n", AppRun.NewDataHome());

            Assert.Contains("picker Estado: Cesar (Antioquia, Atlántico, Bogotá D.C., Cesar, Valle del Cauca)", output);
            Assert.Contains("alert Error: Error al registrar usuario, por favor crea tu usuario en la pagina web", output);
            Assert.Contains("alert Registro Exitoso: Usuario registrado con exito", output);
            Assert.Contains("route //Home", After(output, "show"));
            // The fixture's request log confirms the server accepted the new user.
            Assert.Contains("POST /api/users user=luisa.rojas@example.com -> 200", server.Output);
        }

        [Fact]
        public void TheRegistrationFormOpensWithNoStatesWhenColombiaIsNotListedOrTheServerIsDown()
        {
            // This listener answers with a country list that lacks Colombia; every other path gets
            // an empty object.
            var url = AppRun.FreeUrl();
            using var others = new HttpListener();
            others.Prefixes.Add(url + "/");
            others.Start();
            // Lists another country only; ends when the listener is closed.
            Task.Run(() =>
            {
                while (true)
                {
                    var context = others.GetContext();
                    var body = context.Request.Url.AbsolutePath == "/api/countries" ? "[{\"name\":\"Honduras\",\"states\":[{\"stateID\":1,\"name\":\"Cortés\"}]}]" : "{}";
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(body));
                    context.Response.Close();
                }
            });

            // The second URL comes from a fresh FreeUrl call with no listener started here,
            // covering the case of no server answering at all.
            foreach (var api in new[] { url, AppRun.FreeUrl() })
            {
                var output = AppRun.App("tap COLOMBIA 🇨🇴\ngo Register\nshow\n", AppRun.NewDataHome(), api);
                Assert.Contains("route //Countries/Login/Register", output);
                Assert.Contains("picker Estado: ()", output);
                // Neither an unlisted country nor an unreachable server may surface an error line.
                Assert.DoesNotContain("error:", output);
            }
        }

        [Fact]
        public void RegisteringWithTheServerGoneSaysToCheckTheConnection()
        {
            // A private fixture is used so that closing it mid-run leaves the shared server
            // running for other tests.
            using var own = new ServerFixture();
            var output = AppRun.App("tap COLOMBIA 🇨🇴\n" + Form + "type correo electronico = luisa@example.com\ntype Correo electronico = luisa@example.com\n"
                + "type Contraseña = Luisa2024\ntype Confirmar contraseña = Luisa2024\n", () =>
            {
                // Waiting for the countries request makes sure the form has loaded its states
                // before the server goes away; the pause gives the response time to arrive.
                AppRun.Until(() => own.Output.Contains("GET /api/countries"));
                Thread.Sleep(500);
                own.Dispose();
                return "tap Crear Cuenta\nshow\n";
            }, AppRun.NewDataHome(), own.Url);

            Assert.Contains("alert Error: Error al registrar usuario, revisa tu conexion a internet", output);
            Assert.Contains("route //Countries/Login/Register", After(output, "show"));
            Assert.DoesNotContain("error:", output);
        }

        [Fact]
        public void RegistrationChecksEachFieldInTurn()
        {
            // Each tap of Crear Cuenta corrects only the previous problem, so each run reveals the
            // next check in order.
            var output = Run("tap COLOMBIA 🇨🇴\n" + Form + "tap Crear Cuenta\ntype correo electronico = luisa@\ntype Correo electronico = luisa@\n"
                + "type Contraseña = Luisa20\ntype Confirmar contraseña = Luisa20\ntap Crear Cuenta\ntype correo electronico = luisa@example.com\ntap Crear Cuenta\n"
                + "type Correo electronico = luisa@example.com\ntap Crear Cuenta\ntype Contraseña = Luisa200\ntap Crear Cuenta\nshow\n", AppRun.NewDataHome());

            var alerts = new[] { "Campos Vacios: Por favor llene todos los campos", "Email Inavalido: Correo ingresado no es uno valido",
                "Email Invalido: Los correos no coinciden", "Contraseña Invalida: La contraseña debe tener al menos 8 caracteres",
                "Contraseña Invalida: Las contraseñas no coinciden" };
            // Each search starts where the last match was found, so the alerts must appear in this
            // order; for example if the empty-field alert is at 120, the invalid address alert
            // must be found at 120 or later.
            var at = 0;
            foreach (var alert in alerts)
                Assert.True((at = output.IndexOf("alert " + alert, at)) > 0, alert);
            Assert.Contains("route //Countries/Login/Register", After(output, "show"));
        }

        [Fact]
        public void LoggingOutReturnsToLoginAndBackLeavesTheApp()
        {
            var output = Run("tap COLOMBIA 🇨🇴\n" + Mail + Ana + SignIn + "tap Profile\nwait 1\ntap Logout\nwait 1\nshow\nback\nshow\n", AppRun.NewDataHome());

            var login = After(output, "tap Logout");
            // The trailing newline makes sure the route is exactly //Login and not a longer one
            // beginning with it.
            Assert.Contains("route //Login\n", login);
            // Back on the login page closes the app instead of returning to the profile.
            Assert.Contains("app closed", login);
            Assert.DoesNotContain("Mis compras", login);
        }

        [Fact]
        public void WithTheServerGoneASignedInStartListsTheStoredPurchases()
        {
            var home = AppRun.NewDataHome();
            // Not wrapped in using because it is disposed by hand between the two runs.
            var own = new ServerFixture();
            var online = AppRun.App("tap COLOMBIA 🇨🇴\n" + Mail + Ana + SignIn, home, own.Url);
            own.Dispose();
            Assert.Contains("route //Home", online);

            // The second run uses the same home and the now closed server's URL, so the purchases
            // can only come from what the first run stored.
            var offline = AppRun.App("wait 2\nshow\n", home, own.Url);
            Assert.Contains("route //Home", offline);
            Assert.Contains("item Noche de Salsa en el Parque", offline);
            Assert.Contains("item La Casa de Bernarda Alba", offline);
        }
    }
}
