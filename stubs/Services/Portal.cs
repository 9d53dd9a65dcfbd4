// Stand-in for portal.example's sign-in: /api/native/start, /poll, /me, /logout (as NativeAccount reads them)
// and the connect page, which stands in for signing in with Telegram and the owner's approval: opening
// https://portal.example/connect?code=CODE approves that code for the sample account of account.json.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace Garrito.Services;

static class Portal
{
    /// <summary>The sample account: the /me answer as NativeAccount parses it.</summary>
    public static readonly string Account = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "account.json"));
    public static readonly int UserId = (int)JsonNode.Parse(Account)["profile"]["user"]["id"];
    sealed class Pairing { public string Code, Token; public DateTime Expires; }
    static readonly ConcurrentDictionary<string, Pairing> pairings = new();
    static readonly ConcurrentDictionary<string, DateTime> tokens = new();

    /// <summary>The bearer token names a live session (the caller is the sample account).</summary>
    public static bool SignedIn(HttpContext c)
    {
        var header = c.Request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ") && tokens.TryGetValue(header[7..], out var expires) && expires > DateTime.UtcNow;
    }

    public static void Map(WebApplication app)
    {
        var portal = app.MapGroup("").RequireHost("portal.example");
        // A code lives 20 minutes, longer than the 15 the client polls for, so the client's own expiry shows.
        portal.MapPost("/api/native/start", () => {
            var code = RandomNumberGenerator.GetHexString(10);
            var secret = RandomNumberGenerator.GetHexString(48, true);
            pairings[secret] = new Pairing { Code = code, Expires = DateTime.UtcNow.AddMinutes(20) };
            return Results.Json(new { secret, code, url = "https://portal.example/connect?code=" + code, status = "pending" });
        });
        portal.MapGet("/connect", (string code) => {
            var pairing = pairings.Values.FirstOrDefault(p => p.Code == code && p.Token == null && p.Expires > DateTime.UtcNow);
            if (pairing == null) return Results.Content("Код не найден или истёк.\n", "text/plain; charset=utf-8", null, 404);
            pairing.Token = RandomNumberGenerator.GetHexString(64, true);
            return Results.Content("Код " + code + " подтверждён. Вернись в приложение.\n", "text/plain; charset=utf-8");
        });
        portal.MapPost("/api/native/poll", (PollBody body) => {
            if (body?.secret == null || !pairings.TryGetValue(body.secret, out var pairing) || pairing.Expires <= DateTime.UtcNow) return Results.StatusCode(410);
            if (pairing.Token == null) return Results.Json(new { status = "pending" });
            // The token is handed out once; the pairing ends with it.
            pairings.TryRemove(body.secret, out _);
            tokens[pairing.Token] = DateTime.UtcNow.AddHours(12);
            return Results.Json(new { status = "approved", token = pairing.Token });
        });
        portal.MapGet("/api/native/me", (HttpContext c) => SignedIn(c) ? Results.Content(Account, "application/json") : Results.StatusCode(401));
        portal.MapPost("/api/native/logout", (HttpContext c) => {
            tokens.TryRemove(c.Request.Headers.Authorization.ToString().Replace("Bearer ", ""), out _);
            return Results.Json(new { });
        });
    }

    sealed class PollBody { public string secret { get; set; } }
}
