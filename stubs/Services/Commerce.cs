// Stand-in for the game server's commerce on portal.example, as NativeCommerceClient reads it: GET
// /api/native/commerce (the State: wallet, bottles, catalogue, inventory) and POST /commerce/welcome,
// /commerce/bank-exchange and /commerce/shop-buy (the Result). Each account starts from its bank in account.json;
// starter coins are credited once. A repeated requestId answers the first result and charges nothing again.
// Errors: 401 without a session; 400 malformed; 403 another account; 409 not enough funds, owned item or a
// requestId used for another operation; 429 over 30 writes a minute. 4xx replies carry an `error` text.
// POST https://portal.example/stand-in/commerce/lose-reply drops the reply of the next write, which is
// carried out all the same; a next write that is refused takes the switch off with it.
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Garrito.Services;

static class Commerce
{
    /// <summary>The catalogue the game ships, read from the checkout.</summary>
    static readonly JsonNode catalogue = JsonNode.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(Source()), "..", "..", "Assets", "Resources", "commerce-catalog.json")));
    static string Source([CallerFilePath] string path = "") => path;
    static readonly int rate = (int)catalogue["exchangeRate"], starter = (int)catalogue["starterCoins"];

    sealed class Item { public string sku { get; set; } public int price { get; set; } public long created { get; set; } }
    sealed class Wallet
    {
        public long balance, revision, bottles, earned; public bool claimed;
        public List<Item> inventory = new();
        public Dictionary<string, (string operation, string result)> requests = new();
        public Queue<DateTime> writes = new();
    }
    static readonly Dictionary<int, Wallet> wallets = new();
    static readonly object gate = new();
    static bool loseReply;
    static readonly JsonSerializerOptions plain = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    static Wallet Of(int id)
    {
        if (wallets.TryGetValue(id, out var w)) return w;
        var bank = JsonNode.Parse(Portal.Account)["bank"];
        return wallets[id] = new Wallet { balance = (long)bank["housing"]["balance"], bottles = (long)bank["bottles"]["balance"], earned = (long)bank["bottles"]["earned"] };
    }
    static object Housing(Wallet w) => new { w.balance, w.revision, starterCoins = starter, w.claimed };
    static object Bottles(Wallet w) => new { balance = w.bottles, w.earned };
    static int? Int(JsonNode n) => n is JsonValue v && v.TryGetValue<int>(out var i) ? i : null;
    static string Text(JsonNode n) => n is JsonValue v && v.TryGetValue<string>(out var t) ? t : null;
    static IResult Error(int status, string text) => Results.Json(new { error = text }, plain, statusCode: status);

    public static void Map(WebApplication app)
    {
        var commerce = app.MapGroup("/api/native/commerce").RequireHost("portal.example");
        commerce.MapGet("", (HttpContext c) => {
            if (!Portal.SignedIn(c)) return Error(401, "Войди в аккаунт.");
            lock (gate)
            {
                var w = Of(Portal.UserId);
                return Results.Content(JsonSerializer.Serialize(new { accountId = Portal.UserId, exchangeRate = rate, starterCoins = starter,
                    handle = (string)JsonNode.Parse(Portal.Account)["profile"]["user"]["handle"], housing = Housing(w), bottles = Bottles(w),
                    products = catalogue["products"], stores = catalogue["stores"], inventory = w.inventory }, plain), "application/json");
            }
        });
        commerce.MapPost("/{action}", async (HttpContext c, string action) => {
            if (action is not ("welcome" or "bank-exchange" or "shop-buy")) return Results.NotFound();
            bool lose; lock (gate) { lose = loseReply; loseReply = false; }
            if (!Portal.SignedIn(c)) return Error(401, "Войди в аккаунт.");
            JsonNode body = null; try { body = await JsonNode.ParseAsync(c.Request.Body); } catch (JsonException) { }
            string result;
            lock (gate)
            {
                var outcome = Apply(action, body, Of(Portal.UserId), out result);
                if (outcome != null) return outcome;
                if (lose) { c.Abort(); return Results.Empty; }
            }
            return Results.Content(result, "application/json");
        });
        app.MapPost("/stand-in/commerce/lose-reply", () => { lock (gate) loseReply = true; return Results.NoContent(); }).RequireHost("portal.example");
    }

    /// <summary>Carries out one write; returns the failure, or null with the Result's JSON in result.</summary>
    static IResult Apply(string action, JsonNode body, Wallet w, out string result)
    {
        result = null;
        var now = DateTime.UtcNow;
        while (w.writes.Count > 0 && w.writes.Peek() < now.AddMinutes(-1)) w.writes.Dequeue();
        if (w.writes.Count >= 30) return Error(429, "Слишком много операций. Подожди минуту.");
        w.writes.Enqueue(now);
        if (body is not JsonObject || Int(body["accountId"]) is not int account) return Error(400, "Неверный запрос.");
        if (account != Portal.UserId) return Error(403, "Операция для другого аккаунта запрещена.");
        // Welcome carries no requestId: the claim itself makes it happen once, and a repeat answers the wallet as it is.
        string requestId = null, operation = null;
        if (action != "welcome")
        {
            requestId = Text(body["requestId"]) ?? "";
            if (!Regex.IsMatch(requestId, "^native-[a-f0-9]{32}$")) return Error(400, "Неверный номер операции.");
            operation = action + ":" + body["amount"]?.ToJsonString() + ":" + body["sku"]?.ToJsonString();
            if (w.requests.TryGetValue(requestId, out var seen))
            {
                if (seen.operation != operation) return Error(409, "Этот номер уже использован для другой операции.");
                result = seen.result; return null;
            }
        }
        if (action == "welcome" && !w.claimed) { w.claimed = true; w.balance += starter; w.revision++; }
        if (action == "bank-exchange")
        {
            var amount = Int(body["amount"]) ?? 0;
            if (amount < 1 || amount > 10000) return Error(400, "Можно обменять от 1 до 10 000 бутылочек.");
            if (w.bottles < amount) return Error(409, "Недостаточно бутылочек.");
            w.bottles -= amount; w.balance += (long)amount * rate; w.revision++;
        }
        if (action == "shop-buy")
        {
            var sku = Text(body["sku"]) ?? "";
            var product = catalogue["products"].AsArray().FirstOrDefault(p => (string)p["id"] == sku);
            if (product == null) return Error(400, "Такого товара нет.");
            if (w.inventory.Exists(i => i.sku == sku)) return Error(409, "Товар уже в твоей коллекции.");
            var price = (int)product["price"];
            if (w.balance < price) return Error(409, "Недостаточно Fresh Coins.");
            w.balance -= price; w.revision++;
            w.inventory.Add(new Item { sku = sku, price = price, created = DateTimeOffset.UtcNow.ToUnixTimeSeconds() });
        }
        result = JsonSerializer.Serialize(new { accountId = Portal.UserId, action, housing = Housing(w), bottles = Bottles(w), inventory = w.inventory }, plain);
        if (requestId != null) w.requests[requestId] = (operation, result);
        return null;
    }
}
