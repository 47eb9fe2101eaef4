// Stand-in for the ticket seller's API: in-memory state loaded from data.json, bearer tokens,
// transfer codes sent through a console mail service. Run: dotnet run --urls http://127.0.0.1:PORT
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o =>
{
    o.SerializerOptions.PropertyNamingPolicy = null;
    o.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
});
var app = builder.Build();

var db = JsonSerializer.Deserialize<Data>(
    File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")), JsonSerializerOptions.Web);
var users = db.Users.ToDictionary(u => u.Email, StringComparer.OrdinalIgnoreCase);
var tokens = new Dictionary<string, (User User, DateTime Until)>();
// Data dates are hours from the server's start, taken on the hour.
var start = DateTime.UtcNow;
start = start.AddTicks(-(start.Ticks % TimeSpan.TicksPerHour));
var gate = new SemaphoreSlim(1);

// One request at a time, so the state needs no locks; each is logged with the user it acted for.
app.Use(async (c, next) =>
{
    await gate.WaitAsync();
    try { await next(c); }
    finally
    {
        gate.Release();
        Console.WriteLine($"{c.Request.Method} {c.Request.Path} user={(c.Items["u"] as User)?.Email ?? "-"} -> {c.Response.StatusCode}");
    }
});

app.MapPost("/api/token", (HttpContext c, Login b) =>
    users.TryGetValue(b.Email ?? "", out var u) && u.Password == b.Password ? SignIn(c, u) : No("Correo o contraseña incorrectos."));

// Sign-in service tokens cannot be verified here: a present one is taken; Apple's carries the e-mail.
app.MapPost("/api/token/external", (HttpContext c, External b) =>
{
    if (string.IsNullOrEmpty(b.IdToken) || b.Provider is not ("google" or "facebook" or "apple"))
        return No("Falta el token de inicio de sesión o el proveedor no es válido.");
    var email = b.Provider == "apple" ? AppleEmail(b.IdToken) : b.Email;
    return users.TryGetValue(email ?? "", out var u) ? SignIn(c, u) : No("No hay una cuenta con ese correo.");
});

app.MapPost("/api/users", (HttpContext c, NewUser b) =>
{
    if (new[] { b.Names, b.LastNames, b.Email, b.Password }.Any(string.IsNullOrWhiteSpace))
        return No("Faltan datos para el registro.");
    if (!db.Countries.Any(k => k.States.Any(s => s.StateID == b.StateId)))
        return No("El departamento no es válido.");
    var email = b.Email.Trim();
    if (users.ContainsKey(email))
        return No("Ya existe una cuenta con ese correo.");
    return SignIn(c, users[email] = new User(email, b.Password, b.Names.Trim(), b.LastNames.Trim(), b.StateId));
});

app.MapGet("/api/timestamp", () => new { NetworkTime = DateTime.UtcNow });
app.MapGet("/api/countries", () => db.Countries);

var api = app.MapGroup("/api").AddEndpointFilter(async (f, next) =>
{
    var h = f.HttpContext.Request.Headers.Authorization.ToString();
    if (!h.StartsWith("Bearer ") || !tokens.TryGetValue(h[7..], out var t) || t.Until < DateTime.UtcNow)
        return Results.Unauthorized();
    f.HttpContext.Items["u"] = t.User;
    return await next(f);
});

api.MapGet("/profile", (HttpContext c) =>
{
    var u = Me(c);
    return new { u.Names, u.Surnames, u.Email };
});

api.MapGet("/sales", (HttpContext c) =>
{
    var u = Me(c);
    var list = db.Sales.Where(s => Sees(s, u)).Select(s => SaleView(s, u)).ToList();
    return list.Count == 0 ? Results.NoContent() : Results.Ok(list);
});

// The sale id arrives as the hex of its decimal text: "125" is 313235.
api.MapGet("/sales/{hex}/tickets", (HttpContext c, string hex) =>
{
    var u = Me(c);
    var id = 0;
    try { id = int.Parse(Encoding.UTF8.GetString(Convert.FromHexString(hex))); } catch { }
    var s = db.Sales.FirstOrDefault(s => s.SaleId == id);
    return s != null && Sees(s, u)
        ? Results.Ok(db.Tickets.Where(t => t.SaleId == id && Shows(t, u)).Select(t => TicketView(t, u)))
        : Results.NotFound();
});

api.MapPost("/transfers/{id:int}/code", (HttpContext c, int id) =>
{
    var u = Me(c);
    var t = db.Tickets.FirstOrDefault(t => t.SaleDescriptionId == id);
    if (Refuse(t, u) is string m)
        return No(m);
    t.Code = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
    t.CodeAt = DateTime.UtcNow;
    Mail.Send(u.Email, $"Tu código para transferir el boleto {id} es {t.Code}");
    return Results.Ok(new { message = "Código enviado." });
});

api.MapPost("/transfers", (HttpContext c, Transfer b) =>
{
    var u = Me(c);
    var t = db.Tickets.FirstOrDefault(t => t.SaleDescriptionId == b.SalralreTixId);
    if (Refuse(t, u) is string m)
        return No(m);
    if (t.Code == null || b.VerificationCode?.Trim() != t.Code || t.CodeAt < DateTime.UtcNow.AddMinutes(-15))
        return Results.Conflict(new { message = "Código incorrecto o vencido." });
    if (string.IsNullOrWhiteSpace(b.AddresseeName) || string.IsNullOrWhiteSpace(b.AddresseeEmail))
        return No("Faltan los datos del destinatario.");
    t.Code = null;
    t.Pending = b.AddresseeName.Trim();
    Mail.Send(b.AddresseeEmail.Trim(), $"{u.Name} quiere transferirte un boleto para {SaleOf(t).EventName}");
    return Results.Ok(new { message = "Transferencia solicitada." });
});

api.MapDelete("/transfers/{id:int}", (HttpContext c, int id) =>
{
    var t = db.Tickets.FirstOrDefault(t => t.SaleDescriptionId == id);
    if (t?.Holder != Me(c).Email || t.Pending == null)
        return No("Este boleto no tiene una transferencia pendiente.");
    t.Pending = null;
    return Results.Ok(new { message = "Transferencia cancelada." });
});

app.Run();

IResult No(string message) => Results.BadRequest(new { message });

User Me(HttpContext c) => (User)c.Items["u"];

IResult SignIn(HttpContext c, User u)
{
    var token = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));
    tokens[token] = (u, DateTime.UtcNow.AddDays(1));
    c.Items["u"] = u;
    return Results.Ok(new { access_token = token, token_type = "bearer", expires_in = 86400 });
}

// The e-mail claim of a JWT-shaped token (header.payload.signature, base64url JSON payload).
string AppleEmail(string jwt)
{
    try { return JsonDocument.Parse(Base64Url.DecodeFromChars(jwt.Split('.')[1])).RootElement.GetProperty("email").GetString(); }
    catch { return null; }
}

DateTime At(double hours) => start.AddHours(hours);

Sale SaleOf(Ticket t) => db.Sales.First(s => s.SaleId == t.SaleId);

// A user sees the tickets they hold and the ones they passed on; a sale they bought or hold a ticket of.
bool Shows(Ticket t, User u) => t.Holder == u.Email || t.From == u.Email;

bool Sees(Sale s, User u) => s.Owner == u.Email || db.Tickets.Any(t => t.SaleId == s.SaleId && Shows(t, u));

string Refuse(Ticket t, User u)
{
    if (t?.Holder != u.Email)
        return "Este boleto no es tuyo.";
    var s = SaleOf(t);
    if (!s.EventAllowsTicketTransfers || !s.IsPaymentCompleted || At(s.EventInHours) < DateTime.UtcNow
        || t.From != null && !t.IsTicketRetransferAllowed)
        return "Este boleto no se puede transferir.";
    return t.Pending != null ? "Este boleto ya tiene una transferencia pendiente." : null;
}

object SaleView(Sale s, User u)
{
    var mine = s.Owner == u.Email;
    var date = At(s.EventInHours);
    return new
    {
        s.SaleId, s.EventName, EventDate = date, s.VenueName, s.City, s.PerformerUri,
        PurchaseDate = At(s.PurchaseInHours),
        PaymentMethodDescription = mine ? s.PaymentMethodDescription : "Transferencia",
        TotalAmount = mine ? s.TotalAmount : 0, s.ProductName,
        UsablralreTixsQuantity = db.Tickets.Count(t => t.SaleId == s.SaleId && t.Holder == u.Email),
        s.IsPaymentCompleted,
        IsDownloadAvailable = s.IsPaymentCompleted && DateTime.UtcNow >= date.AddHours(-s.HoursBeforralreTixCanBeDownloaded),
        s.HoursBeforralreTixCanBeDownloaded
    };
}

// TransferStatus: 0 a pending outgoing transfer, 1 received (or passed on), -2 transferable.
object TicketView(Ticket t, User u)
{
    var s = SaleOf(t);
    var own = t.Holder == u.Email;
    return new
    {
        t.SaleDescriptionId, t.SaleId, EventImage = s.PerformerUri, s.EventName, Venue = s.VenueName, s.City,
        s.VenueAddress, EventDateTime = At(s.EventInHours), t.SectionLabel, t.BlockLabel, t.SeatLabel,
        t.RowLabel, t.AccessLabel, t.Barcode, s.EventAllowsTicketTransfers,
        TransferStatus = own && t.Pending != null ? 0 : t.From != null ? 1 : -2,
        IsOwner = own, t.IsTicketRetransferAllowed,
        ClientName = users[t.From ?? t.Holder].Name,
        RecipientName = own ? t.Pending : users[t.Holder].Name
    };
}

record Data(List<User> Users, List<Sale> Sales, List<Ticket> Tickets, List<Country> Countries);
record User(string Email, string Password, string Names, string Surnames, int StateId)
{
    public string Name => Names + " " + Surnames;
}
record Sale(int SaleId, string Owner, string EventName, double EventInHours, string VenueName, string VenueAddress,
    string City, string PerformerUri, double PurchaseInHours, string PaymentMethodDescription, decimal TotalAmount,
    string ProductName, bool IsPaymentCompleted, int HoursBeforralreTixCanBeDownloaded, bool EventAllowsTicketTransfers);
// Holder holds the ticket now; From passed it to them. Pending names the addressee of a requested transfer.
record Ticket(int SaleDescriptionId, int SaleId, string Holder, string From, string SectionLabel, string BlockLabel,
    string RowLabel, string SeatLabel, string AccessLabel, string Barcode, bool IsTicketRetransferAllowed = true)
{
    public string Pending, Code;
    public DateTime CodeAt;
}
record State(int StateID, string Name);
record Country(string Name, List<State> States);
record Login(string Email, string Password);
record External(string Email, string Name, string FamilyName, string IdToken, string UserId, string Provider);
record NewUser(string Names, string LastNames, string Email, string Password, int StateId);
record Transfer(int SalralreTixId, string AddresseeName, string AddresseeEmail, string VerificationCode);

// Stand-in mail service: each mail goes to the console.
static class Mail
{
    public static void Send(string to, string text) => Console.WriteLine($"mail to {to}: {text}");
}
