// Stand-in for the Nova agent: portal.example's /api/native/nova gives a signed-in user a signed wss address on
// the agent's host (api.elevenlabs.io, the one NativeNovaClient accepts); that socket answers each user_message,
// after a ping the client must answer with its pong, with text computed from the message's verified description.
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Garrito.Services;

/// <summary>
/// Replies with text and never audio, unlike the real agent; each user_message gets a ping, and its
/// answer comes only after the matching pong.
/// </summary>
static class Nova
{
    static readonly byte[] key = RandomNumberGenerator.GetBytes(32);
    static string Sign(long expires) => Convert.ToHexStringLower(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes("nova." + expires)));

    public static void Map(WebApplication app)
    {
        app.MapPost("/api/native/nova", (HttpContext c) => {
            if (!Portal.SignedIn(c)) return Results.StatusCode(401);
            var expires = DateTimeOffset.UtcNow.AddMinutes(15).ToUnixTimeSeconds();
            return Results.Json(new { signedUrl = "wss://api.elevenlabs.io/v1/convai/conversation?agent_id=garrito-nova&expires=" + expires + "&conversation_signature=" + Sign(expires) });
        }).RequireHost("portal.example");
        app.Map("/v1/convai/conversation", async (HttpContext c, long expires, string conversation_signature) => {
            if (!c.WebSockets.IsWebSocketRequest) return Results.StatusCode(400);
            if (conversation_signature != Sign(expires) || expires < DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return Results.StatusCode(403);
            using var socket = await c.WebSockets.AcceptWebSocketAsync();
            await Converse(socket);
            return Results.Empty;
        }).RequireHost("api.elevenlabs.io");
    }

    static async Task Converse(WebSocket socket)
    {
        int ping = 0; string answer = null;
        while (await Receive(socket) is string text)
        {
            var e = JsonNode.Parse(text);
            switch ((string)e["type"])
            {
                case "conversation_initiation_client_data":
                    // Only a conversation id, where the real event also names the audio formats.
                    await Send(socket, new { type = "conversation_initiation_metadata", conversation_initiation_metadata_event = new { conversation_id = Guid.NewGuid().ToString("N") } }); break;
                case "user_message":
                    answer = Answer((string)e["text"] ?? "");
                    await Send(socket, new { type = "ping", ping_event = new { event_id = ++ping, ping_ms = 0 } }); break;
                case "pong":
                    // The answer waits for the pong of the latest ping.
                    if (answer != null && (int?)e["event_id"] == ping) { await Send(socket, new { type = "agent_response", agent_response_event = new { agent_response = answer } }); answer = null; }
                    break;
            }
        }
    }

    /// <summary>The planet, its verified description and the guest's question, as NativeNovaClient words them.</summary>
    static string Answer(string message)
    {
        // Unlike the real agent, which composes its reply, this copies the planet, description and
        // question out of the message by fixed phrases, and a missing description gives a fixed
        // reply.
        var planet = Regex.Match(message, "на планете «(.+?)»").Groups[1].Value;
        var description = Regex.Match(message, "Проверенное описание текущей Unity-версии: (.+?) Отвечай по-русски").Groups[1].Value;
        var question = Regex.Match(message, "Вопрос гостя: (.*)$").Groups[1].Value;
        if (description.Length == 0) return "У меня нет проверенных сведений об этом месте.";
        return "Nova о «" + planet + "»: " + description + " (Вопрос: «" + question + "».)";
    }

    static async Task<string> Receive(WebSocket socket)
    {
        var buffer = new byte[8192]; using var message = new MemoryStream();
        while (true)
        {
            WebSocketReceiveResult r;
            try { r = await socket.ReceiveAsync(buffer, CancellationToken.None); } catch (Exception) { return null; }
            if (r.MessageType == WebSocketMessageType.Close) { await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None); return null; }
            message.Write(buffer, 0, r.Count);
            if (r.EndOfMessage) return Encoding.UTF8.GetString(message.ToArray());
        }
    }

    static Task Send(WebSocket socket, object payload) =>
        socket.SendAsync(JsonSerializer.SerializeToUtf8Bytes(payload), WebSocketMessageType.Text, true, CancellationToken.None);
}
