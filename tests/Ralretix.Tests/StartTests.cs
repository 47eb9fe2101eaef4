/*
 * Checks the first start: the country picker, moving to the login page after a choice, the reply
 * to a button that does not exist, and that the choice is kept in the data home so the next start
 * skips the picker.
 */
using Xunit;

namespace Ralretix.Tests
{
    [Collection("server")]
    public class StartTests
    {
        readonly ServerFixture server;

        public StartTests(ServerFixture server) => this.server = server;

        [Fact]
        public void ChoosingACountryLeadsToLoginAndIsRememberedAtTheNextStart()
        {
            var home = AppRun.NewDataHome();

            // Tapping "NADA", which names no button, checks the app reports it and keeps running
            // until quit.
            var first = AppRun.App("show\ntap COLOMBIA 🇨🇴\nshow\ntap NADA\nquit\n", home, server.Url);
            Assert.Contains("label Selecciona un país", first);
            Assert.Contains("button HONDURAS 🇭🇳", first);
            var login = first.Substring(first.IndexOf("> tap COLOMBIA"));
            Assert.Contains("button Iniciar sesión con correo", login);
            Assert.Contains("there is no \"NADA\"", login);

            // A second run on the same home starts past the picker with Colombia already chosen.
            var second = AppRun.App("show\n", home, server.Url);
            Assert.Contains("label ralretix Colombia", second);
            Assert.DoesNotContain("Selecciona un país", second);
        }
    }
}
