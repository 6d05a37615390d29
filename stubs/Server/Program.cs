// Stands in for the firm's servers: the SELNERIO API, the Azure IoT hub and (through Azurite) Blob storage, on
// http://localhost:5080 (override with --urls). Registered devices: --state FILE (default $TMPDIR/safechat-server-devices.json). Seed data: seed.json and docs/; RSA private key: rsa-private.xml.
using SafeChat.Server;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://localhost:5080");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();

var root = AppContext.BaseDirectory;
var store = Store.Load(Path.Combine(root, "seed.json"));
store.StatePath = builder.Configuration["state"] ?? Path.Combine(Path.GetTempPath(), "safechat-server-devices.json");
store.LoadState();
var crypto = new ServerCrypto(File.ReadAllText(Path.Combine(root, "rsa-private.xml")));
var blobs = new Blobs();
app.Lifetime.ApplicationStopping.Register(blobs.Dispose);
await blobs.StartAsync(store, Path.Combine(root, "docs"));
var hub = new Hub(store);
var api = new Api(store, crypto, hub, blobs);

app.Use((ctx, next) => Api.Guard(ctx, () => next(ctx)));
api.Map(app);
hub.Map(app);
app.MapGet("/", () => "SafeChat server stand-in: API /{tenant}/api/..., IoT hub /devices/..., handler /{tenant}/handler/...");

Console.WriteLine("SafeChat server stand-in listening on " + string.Join(", ", app.Urls.DefaultIfEmpty(builder.Configuration["urls"] ?? "http://localhost:5080")));
await app.RunAsync();
