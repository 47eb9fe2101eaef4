/*
 * Drives Google, Facebook and Apple sign-in through the app run as a separate process against the
 * collection's shared server. Each attempt uses a new data folder, so it starts by choosing a
 * country. SignIn cuts the server's console at the length it had before the run, so each log
 * assertion sees only that attempt's lines. A cancelled case leaves the account setting out, which
 * AppRun removes from the environment unless it is passed. The iOS cases set RUNTIME_PLATFORM to
 * iOS.
 */
using Xunit;

namespace Ralretix.Tests
{
    /// <summary>
    /// Google, Facebook and Apple sign-in from a fresh install: the stand-in services answer with
    /// the account in their setting, and the server signs in the user with that e-mail.
    /// </summary>
    [Collection("server")]
    public class ExternalSignInTests
    {
        /// <summary>
        /// Account settings are "email;given names;family names", as the stub services read them.
        /// </summary>
        const string Ana = "ana@example.com;Ana María;López Ruiz";
        const string Carlos = "carlos@example.com;Carlos Andrés;Gómez Pérez";
        /// <summary>
        /// The alert text expected when the server knows no user with the signed-in e-mail.
        /// </summary>
        const string NoAccount = "No se pudo iniciar sesión, Si no tienes cuenta, favor de registrarla en la Pagina Web";

        readonly ServerFixture server;

        public ExternalSignInTests(ServerFixture server) => this.server = server;

        // Taps the button on the login page and shows the result; also returns what the server
        // logged meanwhile (the tests of the collection run one at a time).
        (string Screen, string Server) SignIn(string button, string more, params (string, string)[] settings)
        {
            // The server's console only grows, so its length before the run marks where this
            // attempt's lines begin.
            var before = server.Output.Length;
            // The script picks Colombia, taps the sign-in button, waits a second for the sign-in
            // to finish, prints the screen, then types any extra commands.
            var screen = AppRun.App("tap COLOMBIA 🇨🇴\ntap " + button + "\nwait 1\nshow\n" + more, AppRun.NewDataHome(), server.Url, settings);
            return (screen, server.Output.Substring(before));
        }

        [Fact]
        public void GoogleOnAndroidReachesHomeAndLogoutSignsOutOfGoogle()
        {
            var (screen, log) = SignIn("Continuar con Google", "tap Logout\nshow\n", ("GOOGLE_ACCOUNT", Ana));
            Assert.Contains("route //Home", screen);
            Assert.Contains("item Noche de Salsa en el Parque", screen);
            // Only the output from the logout tap on is searched, so the Google sign-out and the
            // return to login must come after it.
            var logout = screen.Substring(screen.IndexOf("> tap Logout"));
            Assert.Contains("google: signed out", logout);
            Assert.Contains("route //Login", logout);
            Assert.Contains("POST /api/token/external user=ana@example.com -> 200", log);
        }

        [Fact]
        public void GoogleOnAndroidWithAnUnknownAccountAlertsAndCancelledStaysOnLogin()
        {
            var (unknown, log) = SignIn("Continuar con Google", "", ("GOOGLE_ACCOUNT", "nadie@example.com;Nadie;Nuevo"));
            Assert.Contains("alert Aviso: " + NoAccount, unknown);
            Assert.Contains("route //Countries/Login", unknown);
            // The unknown e-mail does reach the server, which logs no user and answers 400.
            Assert.Contains("POST /api/token/external user=- -> 400", log);

            // With no GOOGLE_ACCOUNT the sign-in is cancelled: no alert is shown, the app stays on
            // login and no external-token request reaches the server.
            var (cancelled, none) = SignIn("Continuar con Google", "");
            Assert.DoesNotContain("alert", cancelled);
            Assert.Contains("route //Countries/Login", cancelled);
            Assert.DoesNotContain("/api/token/external", none);
        }

        [Fact]
        public void FacebookReachesHomeAndCancelledShowsSinAutorizacion()
        {
            var (screen, log) = SignIn("Continuar con Facebook", "", ("FACEBOOK_ACCOUNT", Carlos));
            Assert.Contains("route //Home", screen);
            Assert.Contains("item Feria de Cali: Salsódromo", screen);
            Assert.Contains("POST /api/token/external user=carlos@example.com -> 200", log);

            var (cancelled, _) = SignIn("Continuar con Facebook", "");
            Assert.Contains("alert Sin Autorizacion: Proceso cancelado, no se dio autorizacion", cancelled);
            Assert.Contains("route //Countries/Login", cancelled);
        }

        [Fact]
        public void AppleOnIosReachesHomeAndCancelledShowsTheError()
        {
            var (screen, log) = SignIn("Continuar con Apple", "", ("APPLE_ACCOUNT", Carlos), ("RUNTIME_PLATFORM", "iOS"));
            Assert.Contains("route //Home", screen);
            Assert.Contains("POST /api/token/external user=carlos@example.com -> 200", log);

            var (cancelled, _) = SignIn("Continuar con Apple", "", ("RUNTIME_PLATFORM", "iOS"));
            Assert.Contains("alert Aviso: Hubo un error al intentar hacer el Sign in, intentalo de nuevo", cancelled);
            Assert.Contains("route //Countries/Login", cancelled);
        }

        [Fact]
        public void GoogleOnIosRunsTheBrowserFlowToHomeAndAlertsWhenTheServerIsDown()
        {
            var (screen, log) = SignIn("Continuar con Google", "", ("GOOGLE_ACCOUNT", Ana), ("RUNTIME_PLATFORM", "iOS"));
            Assert.Contains("browser: https://accounts.google.com/o/oauth2/auth?", screen);
            Assert.Contains("route //Home", screen);
            Assert.Contains("item Noche de Salsa en el Parque", screen);
            Assert.Contains("POST /api/token/external user=ana@example.com -> 200", log);

            // This points the app at a free loopback port where nothing listens, so the server
            // call fails. The app must alert and stay on login without printing an error line.
            var down = AppRun.App("tap COLOMBIA 🇨🇴\ntap Continuar con Google\nwait 1\nshow\n", AppRun.NewDataHome(), AppRun.FreeUrl(),
                ("GOOGLE_ACCOUNT", Ana), ("RUNTIME_PLATFORM", "iOS"));
            Assert.Contains("alert Aviso: Hubo un error al intentar hacer el Sign in, intentalo de nuevo", down);
            Assert.Contains("route //Countries/Login", down);
            Assert.DoesNotContain("error:", down);
        }
    }
}
