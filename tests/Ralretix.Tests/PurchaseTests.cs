/*
 * Runs purchase scenarios as the user ana through the app process: the order of the home list and
 * how it survives a stopped server, the purchase page's ticket area, and the ticket's changing QR
 * code and screen brightness. It also covers transfer checks and cancellation, transfer failures
 * with no server, a received ticket and the profile page. Most tests use the shared server; the
 * two that stop a server start their own, so the shared one keeps running. Decode reads the QR
 * code back from the image file that the app's canvas line names.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using SkiaSharp;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace Ralretix.Tests
{
    [Collection("server")]
    public class PurchaseTests
    {
        /// <summary>
        /// Password sign-in for ana. Each Run uses a new data folder, so the script has to pick
        /// Colombia first.
        /// </summary>
        const string SignIn = "tap COLOMBIA 🇨🇴\ntap Iniciar sesión con correo\ntype Username = ana@example.com\ntype Password = Ana12345\ntap INICIAR SESIÓN\n";
        /// <summary>
        /// Continues from sign-in to the barcode screen of the Noche de Salsa en el Parque
        /// purchase.
        /// </summary>
        const string Ticket = SignIn + "tap Noche de Salsa en el Parque\ntap MOSTRAR CÓDIGO DE BARRAS\n";
        readonly ServerFixture server;

        public PurchaseTests(ServerFixture server) => this.server = server;

        static string Run(string script, string url, Func<string> rest = null) =>
            AppRun.App(script, rest ?? (() => ""), AppRun.NewDataHome(), url);

        // The screen's output after each of the given commands, up to the next one.
        static string[] After(string output, string command) =>
            output.Split("> " + command + "\n").Skip(1).Select(s => s.Split("\n> ")[0]).ToArray();

        /// <summary>
        /// Turns each pixel into one gray byte and lets ZXing's QR reader find the code in the
        /// thresholded image.
        /// </summary>
        static string Decode(string png)
        {
            using var image = SKBitmap.Decode(png);
            // The code is drawn on a transparent ground: a see-through pixel is light.
            var light = image.Pixels.Select(p => (byte)(p.Alpha < 128 ? 255 : (p.Red + p.Green + p.Blue) / 3)).ToArray();
            // Gray8 expects one byte per pixel, row after row, which is the order in which
            // SKBitmap.Pixels gives them.
            var source = new RGBLuminanceSource(light, image.Width, image.Height, RGBLuminanceSource.BitmapFormat.Gray8);
            return new QRCodeReader().decode(new BinaryBitmap(new HybridBinarizer(source))).Text;
        }

        [Fact]
        public void HomeListsUpcomingPurchasesSoonestFirstAndKeepsThemWhenTheServerStops()
        {
            // This test uses its own server because it stops it partway through, and the shared
            // server must outlive the collection.
            using var own = new ServerFixture();
            var output = Run(SignIn + "show\nrefresh\nshow\n", own.Url, () =>
            {
                // Waits until the server has logged two profile requests for ana, then stops it,
                // so the refreshes typed afterwards run with no server.
                AppRun.Until(() => Regex.Matches(own.Output, "GET /api/profile user=ana").Count == 2);
                own.Dispose();
                return "refresh\nshow\nrefresh\nshow\ntap Noche de Salsa en el Parque\nshow\n";
            });

            var shows = After(output, "show");
            foreach (var list in shows.Take(4))
            {
                // For each of the first four shows, the test finds where each name's item begins.
                // The first must be present and the positions must ascend: 10, 40, 70, 100 pass,
                // but a missing later item gives -1 and breaks the order.
                var order = new[] { "Feria de Cali", "Noche de Salsa", "Festival Vallenato", "La Casa de Bernarda" }.Select(n => list.IndexOf("item " + n)).ToArray();
                Assert.True(order[0] >= 0 && order.SequenceEqual(order.Order()), list);
                Assert.DoesNotContain("Clásico Costeño", list);
            }
            // The fifth show is the purchase page opened after the server stopped, so its details
            // must come from data stored earlier.
            Assert.Contains("label Folio de Venta: 125", shows[4]);
        }

        [Fact]
        public void PurchasePageShowsTheTicketAreaOnlyWhenPaidAndDownloadable()
        {
            var output = Run(SignIn + "tap Noche de Salsa en el Parque\nshow\nback\ntap Festival Vallenato de Leyenda\nshow\nback\ntap La Casa de Bernarda Alba\nshow\n", server.Url);

            // The three shows are, in script order, the Noche de Salsa, Festival Vallenato and La
            // Casa de Bernarda Alba purchase pages.
            var (paid, unpaid, early) = (After(output, "show")[0], After(output, "show")[1], After(output, "show")[2]);
            Assert.Contains("label Forma de Pago: Tarjeta de crédito", paid);
            Assert.Contains("label MOSTRAR CÓDIGO DE BARRAS", paid);
            Assert.Contains("label 3 🎫", paid);
            Assert.Contains("label Para ver tus boletos, favor de terminar de pagarlos.", unpaid);
            Assert.Contains("label Tus boletos estaran disponibles para descargar 48 Horas antes del Evento.", early);
            Assert.DoesNotContain("MOSTRAR", unpaid + early);
        }

        [Fact]
        public void TicketShowsItsSeatAndAQrCodeThatChangesEvery30SecondsAtFullBrightness()
        {
            // Ticket 3 is picked and shown, then shown again after 31 seconds, so the two codes
            // lie on either side of at least one 30-second change. The final back leaves the
            // barcode screen.
            var output = Run(Ticket + "show\ntap 3\nshow\nwait 31\nshow\nback\n", server.Url);

            var shows = After(output, "show");
            // The first show lists the purchase's three tickets, with ticket 1 selected.
            Assert.Contains("item 1 (selected)\nitem 2\nitem 3\n", shows[0]);
            Assert.Contains("label Platea / B\nlabel ASIENTO\nlabel 14 / F\nlabel ACCESO\nlabel Puerta 3", shows[1]);
            // Shows 1 and 2 each print a canvas line naming the rendered image, and both images
            // are decoded.
            var codes = shows.Skip(1).Select(s => Decode(Regex.Match(s, "canvas (.*)").Groups[1].Value)).ToArray();
            foreach (var code in codes)
            {
                // Each code must be the fixed prefix, a Unix time in seconds and eight digits. The
                // time must lie between 100 seconds before now and 5 seconds after.
                var seconds = long.Parse(Regex.Match(code, @"^1\.7701250010036-(\d+)-\d{8}$").Groups[1].Value);
                Assert.InRange(seconds, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 100, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 5);
            }
            Assert.NotEqual(codes[0], codes[1]);
            // Brightness is printed as 1 when the barcode screen opens and as -1 once the test
            // leaves it.
            Assert.Contains("brightness: 1", After(output, "tap MOSTRAR CÓDIGO DE BARRAS")[0]);
            Assert.Contains("brightness: -1", After(output, "back")[0]);
        }

        [Fact]
        public void TransferNeedsTheFormAndTheMailedCodeAndCanBeCancelled()
        {
            // Mails already logged for ticket 1002 are counted first, since earlier tests on the
            // shared server may have sent some.
            var mails = Regex.Matches(server.Output, "boleto 1002 es").Count;
            var output = Run(Ticket + "tap 2\ntap Transferir\nshow\ntap GENERAR CODIGO\n"
                + "type Nombre completo del destinatario... = Carlos\ntap TRANSFERIR\n"
                + "type Nombre completo del destinatario... = Carlos Gómez\ntap TRANSFERIR\n"
                + "type correo electrónico del destinatario... = carlos@example.com\ntap TRANSFERIR\n"
                + "type confirma el correo electrónico... = carlos@example.co\ntap TRANSFERIR\n"
                + "type confirma el correo electrónico... = carlos@example.com\ntype código = 1\ntap TRANSFERIR\n", server.Url, () =>
            {
                // Waits for a new code mail for ticket 1002 and types the last code logged, since
                // the console may hold older ones.
                AppRun.Until(() => Regex.Matches(server.Output, "boleto 1002 es").Count > mails);
                var code = Regex.Matches(server.Output, @"boleto 1002 es (\d+)").Last().Groups[1].Value;
                return $"type código = {code}\ntap TRANSFERIR\nshow\ntap Cancelar\nanswer No\nshow\ntap Cancelar\nanswer Si\nshow\n";
            });

            Assert.Contains("entry [correo electrónico del destinatario...]", After(output, "show")[0]);
            Assert.Contains("alert Enviado:", After(output, "tap GENERAR CODIGO")[0]);
            var alerts = After(output, "tap TRANSFERIR");
            Assert.Contains("Por favor, ingresa tu nombre completo.", alerts[0]);
            Assert.Contains("Por favor ingresa el correo electrónico del receptor.", alerts[1]);
            Assert.Contains("Por favor, confirma el correo electrónico del receptor.", alerts[2]);
            Assert.Contains("Los correos electrónicos no coinciden.", alerts[3]);
            Assert.Contains("Verifica el código ingresado.", alerts[4]);
            Assert.Contains("alert Transferido:", alerts[5]);
            // Shows 1 and 2 are the pending transfer, before and after the cancellation is
            // declined with No.
            foreach (var pending in After(output, "show").Skip(1).Take(2))
            {
                Assert.Contains("button Cancelar", pending);
                Assert.Contains("label Solicitaste Transferir este boleto a Carlos Gómez", pending);
                Assert.DoesNotContain("canvas", pending);
            }
            Assert.Contains("alert Cancelar: ¿Deseas cancelar la transferencia? [Si, No]", After(output, "tap Cancelar")[0]);
            Assert.Contains("alert Cancelado:", After(output, "answer Si")[0]);
            // Show 3 follows the cancellation accepted with Si: the transfer button and the code
            // are back.
            var back = After(output, "show")[3];
            Assert.Contains("button Transferir", back);
            Assert.Contains("canvas", back);
        }

        [Fact]
        public void WithTheServerGoneTheTransferRequestsSayToCheckTheConnection()
        {
            // Both runs share one data folder, so the second run starts from the state the first
            // left, including the pending transfer, and needs no sign-in.
            var home = AppRun.NewDataHome();
            using var own = new ServerFixture();
            AppRun.App(Ticket + "tap 2\ntap Transferir\ntap GENERAR CODIGO\ntype Nombre completo del destinatario... = Carlos Gómez\n"
                + "type correo electrónico del destinatario... = carlos@example.com\ntype confirma el correo electrónico... = carlos@example.com\n", () =>
            {
                AppRun.Until(() => own.Output.Contains("boleto 1002 es"));
                return "type código = " + Regex.Match(own.Output, @"boleto 1002 es (\d+)").Groups[1].Value + "\ntap TRANSFERIR\n";
            }, home, own.Url);
            // The server is stopped before the second run, so its cancel, code and transfer
            // requests all go to a port where nothing answers.
            own.Dispose();

            var output = AppRun.App("wait 2\ntap Noche de Salsa en el Parque\ntap MOSTRAR CÓDIGO DE BARRAS\ntap 2\ntap Cancelar\nanswer Si\n"
                + "tap 1\ntap Transferir\ntap GENERAR CODIGO\ntype Nombre completo del destinatario... = Carlos Gómez\n"
                + "type correo electrónico del destinatario... = carlos@example.com\ntype confirma el correo electrónico... = carlos@example.com\ntap TRANSFERIR\n", home, own.Url);

            Assert.Contains("alert Aviso: No se pudo cancelar la transferencia, revisa tu conexión a internet", After(output, "answer Si")[0]);
            Assert.Contains("alert Aviso: No se pudo enviar el código de verificación. Revisa tu conexión a internet", After(output, "tap GENERAR CODIGO")[0]);
            Assert.Contains("alert Aviso: No se pudo transferir el boleto. Revisa tu conexión a internet", After(output, "tap TRANSFERIR")[0]);
            // Each failure must appear as an alert, with no error line printed on the screen.
            Assert.DoesNotContain("error:", output);
        }

        [Fact]
        public void ReceivedTicketNamesItsSenderAndHasNoTransferButton()
        {
            var output = Run(SignIn + "tap Feria de Cali: Salsódromo\ntap MOSTRAR CÓDIGO DE BARRAS\nshow\n", server.Url);

            var ticket = After(output, "show")[0];
            // A received ticket must name its sender's full name and show the label beginning "150
            // - 1502 -".
            Assert.Contains("label Carlos Andrés Gómez Pérez te envio este boleto", ticket);
            Assert.Contains("label 150 - 1502 -", ticket);
            Assert.DoesNotContain("button Transferir", ticket);
        }

        [Fact]
        public void ProfileShowsTheUserAndItsLinks()
        {
            // Each link prints the page the browser opens, while deleting the account only shows
            // an alert.
            var output = Run(SignIn + "tap Profile\nshow\ntap Términos y condiciones\ntap Aviso de privacidad\ntap Eliminar cuenta\n", server.Url);

            Assert.Contains("label Ana María\nlabel Apellido(s)\nlabel López Ruiz\nlabel Correo Electronico\nlabel ana@example.com", output);
            Assert.Contains("browser: https://www.boletos.example/terminosycondiciones/", output);
            Assert.Contains("browser: https://www.boletos.example/avisodeprivacidad/", output);
            Assert.Contains("alert Aviso: Si gustas elimitar tu cuenta por favor ve a nuestra pagina web", output);
        }
    }
}
