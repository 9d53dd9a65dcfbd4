// Stand-in for the outside hosts (DESIGN.md, "Outside hosts"): one TLS server on 127.0.0.1:443 for
// portal.example, updates.example and the agent's host api.elevenlabs.io. Each host's routes are in a
// file of their own and mapped here. Start: Services --cert CERT.pem --key KEY.pem (stubs/with-services does).
// For tests and tries, POST https://HOST/stand-in/next?path=PATH&status=N [body] makes the next request to
// PATH on HOST answer N with that body (application/json); status 0 drops the connection instead.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Garrito.Services;

var builder = WebApplication.CreateBuilder(args);
var certificate = X509Certificate2.CreateFromPemFile(builder.Configuration["cert"], builder.Configuration["key"]);
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 443, l => l.UseHttps(certificate)));
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
app.UseWebSockets();

var next = new ConcurrentDictionary<string, (int status, byte[] body)>();
app.MapPost("/stand-in/next", async (HttpContext c, string path, int status) => {
    using var body = new MemoryStream(); await c.Request.Body.CopyToAsync(body);
    next[c.Request.Host.Host + path] = (status, body.ToArray()); return Results.NoContent();
});
app.Use(async (c, proceed) => {
    if (!next.TryRemove(c.Request.Host.Host + c.Request.Path, out var answer)) { await proceed(); return; }
    if (answer.status == 0) { c.Abort(); return; }
    c.Response.StatusCode = answer.status;
    if (answer.body.Length > 0) { c.Response.ContentType = "application/json"; await c.Response.Body.WriteAsync(answer.body); }
});

Portal.Map(app);
Nova.Map(app);
Updates.Map(app);
Commerce.Map(app);
await app.StartAsync();
// The first handshake and routes are slow to warm up; stubs/with-services waits for "ready".
using (var warm = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true }))
    foreach (var url in new[] { "https://updates.example/desktop-releases/stable.json", "https://portal.example/api/native/me" }) await warm.GetAsync(url);
Console.WriteLine("ready");
await app.WaitForShutdownAsync();
