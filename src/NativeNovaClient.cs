/*
 * Asks a remote agent questions in text over a WebSocket and hands its replies back on the main
 * thread. Ask reuses an open socket for the same planet. Otherwise it stops the old conversation,
 * Begin fetches a signed URL from the account service, ConnectAndAsk connects and sends an
 * initiation and the question, and Receive loops over incoming events. Background code only
 * enqueues strings, which Update dequeues and passes to OnAnswer. A generation counter, raised by
 * Stop, lets every coroutine and task notice it is stale and drop out, while a 35-second timer and
 * a session-version check end stalled or outdated conversations.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Garrito.Universe
{
    /// Native text-mode client for the deployed ElevenLabs agent. The client
    /// receives a short-lived signed URL from the account service and sends
    /// the verified planet context with each question.
    public sealed class NativeNovaClient : MonoBehaviour
    {
        public Action<string> OnAnswer;
        readonly ConcurrentQueue<string> answers = new();
        readonly SemaphoreSlim sendGate = new SemaphoreSlim(1, 1);
        ClientWebSocket socket;
        CancellationTokenSource cancellation;
        /// <summary>
        /// Each coroutine and task captures generation as its id and stops acting once Stop has
        /// moved it on; accountVersion is the session version taken when the connection started.
        /// </summary>
        int generation, accountVersion;
        string planetId = "";
        /// <summary>
        /// A value of 0 means no answer is awaited.
        /// </summary>
        float waitingSince;

        public void Ask(string planet, string verifiedDescription, string question)
        {
            if (!NativeAccount.SignedIn) { OnAnswer?.Invoke("Войди в аккаунт, чтобы поговорить с Nova."); return; }
            // The planet, its verified description and the instructions travel with every
            // question, so each turn carries the full context.
            var message = "Ты помогаешь гостю Garrito Universe на планете «" + planet + "». "
                + "Проверенное описание текущей Unity-версии: " + verifiedDescription
                + " Отвечай по-русски кратко. Отличай доступное сейчас от планов. "
                + "Если сведений не хватает, так и скажи. Вопрос гостя: " + question;
            waitingSince = Time.unscaledTime;
            // A new connection is opened only when no socket is open or the planet changed; asking
            // about the same planet reuses the conversation.
            if (socket != null && socket.State == WebSocketState.Open && planetId == planet)
            {
                Send(socket, new Outgoing { type = "user_message", text = message }, generation);
                return;
            }
            // Stop raises generation first, so the coroutine started next is the only current one.
            Stop();
            planetId = planet; accountVersion = NativeAccount.SessionVersion; waitingSince = Time.unscaledTime;
            StartCoroutine(Begin(message, generation));
        }

        IEnumerator Begin(string message, int id)
        {
            using (var request = NativeAccount.Request("/nova", "{\"mode\":\"text\"}"))
            {
                yield return request.SendWebRequest();
                if (id != generation) yield break;
                if (request.result != UnityWebRequest.Result.Success)
                {
                    // 401 and 403 map to a sign-in message, 429 to a daily-limit message, and
                    // every other failure to a general unavailable message.
                    answers.Enqueue(request.responseCode == 401 || request.responseCode == 403 ? "Доступ к Nova закрыт. Войди в одобренный аккаунт заново."
                        : request.responseCode == 429 ? "Сегодняшний лимит Nova исчерпан. Попробуй позже."
                        : "Nova сейчас недоступна. Описание планеты остаётся в карточке выше.");
                    yield break;
                }
                Session s = null;
                try { s = JsonUtility.FromJson<Session>(request.downloadHandler.text); } catch { }
                // Only an absolute wss URL on the one expected host is accepted; malformed JSON
                // leaves s null and ends up here too.
                if (s == null || !Uri.TryCreate(s.signedUrl, UriKind.Absolute, out var url) || url.Scheme != "wss" || url.Host != "api.elevenlabs.io")
                { answers.Enqueue("Не удалось подключить Nova. Попробуй ещё раз позже."); yield break; }
                _ = ConnectAndAsk(url, message, id);
            }
        }

        async Task ConnectAndAsk(Uri url, string message, int id)
        {
            try
            {
                // The socket and its cancellation source enter the shared fields only after the
                // generation check, so Stop can cancel and dispose them later.
                var localCancellation = new CancellationTokenSource();
                var ws = new ClientWebSocket();
                if (id != generation) { ws.Dispose(); localCancellation.Dispose(); return; }
                cancellation = localCancellation;
                socket = ws;
                await ws.ConnectAsync(url, localCancellation.Token);
                if (id != generation) return;
                // Request a text-only conversation without a spoken greeting;
                // no credentials are sent over this connection.
                await Send(ws, new Initiation { type = "conversation_initiation_client_data", conversation_config_override = new ConversationOverride { conversation = new ConversationOptions { text_only = true }, agent = new AgentOptions { first_message = "" } } }, id);
                await Send(ws, new Outgoing { type = "user_message", text = message }, id);
                await Receive(ws, id, localCancellation.Token);
            }
            catch (OperationCanceledException) { }
            catch (Exception) { if (id == generation) answers.Enqueue("Соединение с Nova прервалось. Повтори вопрос позже."); }
        }

        async Task Receive(ClientWebSocket ws, int id, CancellationToken token)
        {
            var bytes = new byte[8192];
            while (id == generation && ws.State == WebSocketState.Open && !token.IsCancellationRequested)
            {
                // A Nova reply may be split across several frames. Reassemble
                // each complete WebSocket message before deserializing it, so
                // long valid answers are neither truncated nor falsely rejected.
                using (var message = new MemoryStream())
                {
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await ws.ReceiveAsync(new ArraySegment<byte>(bytes), token);
                        if (result.MessageType == WebSocketMessageType.Close) return;
                        message.Write(bytes, 0, result.Count);
                        // Frames accumulate until EndOfMessage. A message longer than 262144 bytes
                        // (256 KiB) throws, and ConnectAndAsk turns that into a dropped-connection
                        // message.
                        if (message.Length > 262144) throw new InvalidDataException("Nova response too large");
                    } while (!result.EndOfMessage);
                    if (result.MessageType != WebSocketMessageType.Text) continue;
                    Event e = null;
                    try { e = JsonUtility.FromJson<Event>(Encoding.UTF8.GetString(message.ToArray())); } catch { }
                    if (e == null) continue;
                    // Ping events are answered with a pong that echoes their event_id; empty agent
                    // replies and other event types are ignored.
                    if (e.type == "ping" && e.ping_event != null) await Send(ws, new Pong { type = "pong", event_id = e.ping_event.event_id }, id);
                    else if (e.type == "agent_response" && !string.IsNullOrWhiteSpace(e.agent_response_event?.agent_response)) answers.Enqueue(e.agent_response_event.agent_response.Trim());
                    else if (e.type == "client_error") answers.Enqueue("Nova не смогла ответить. Попробуй другой вопрос.");
                }
            }
        }

        async Task Send<T>(ClientWebSocket ws, T payload, int id)
        {
            try
            {
                // Uses the current cancellation token, or none before a connection exists. Every
                // failure is caught here, so awaiting callers never see an exception.
                var token = cancellation?.Token ?? CancellationToken.None;
                await sendGate.WaitAsync(token);
                try
                {
                    // Checking liveness while holding the same semaphore used by
                    // Receive's control ping avoids ClientWebSocket's documented
                    // one-send/one-receive concurrency race.
                    if (id != generation || ws.State != WebSocketState.Open) return;
                    var bytes = Encoding.UTF8.GetBytes(JsonUtility.ToJson(payload));
                    await ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, token);
                }
                finally { sendGate.Release(); }
            }
            catch (Exception) { if (id == generation) answers.Enqueue("Nova не получила сообщение. Повтори вопрос."); }
        }

        void Update()
        {
            // A changed session with a live socket ends the conversation. Stop empties the queue
            // first, so only the notice that follows is shown.
            if (accountVersion != NativeAccount.SessionVersion && socket != null) { Stop(); OnAnswer?.Invoke("Сессия изменилась. Войди снова, чтобы продолжить разговор."); }
            // Any queued string, error notices included, ends the wait and so cancels the timeout.
            while (answers.TryDequeue(out var answer)) { waitingSince = 0; OnAnswer?.Invoke(answer); }
            // A signed session may be valid while the upstream request still
            // times out or stalls. Free the generation after 35 seconds so a
            // lost connection cannot permanently block further questions.
            if (waitingSince > 0 && Time.unscaledTime - waitingSince > 35)
            {
                waitingSince = 0;
                OnAnswer?.Invoke("Nova долго не отвечает. Попробуй ещё раз позже.");
                Stop();
            }
        }

        public void Stop()
        {
            // Raising generation makes every pending coroutine, task and send treat itself as
            // stale; the token is cancelled before the socket and its source are disposed.
            generation++;
            waitingSince = 0;
            planetId = "";
            cancellation?.Cancel();
            socket?.Dispose();
            cancellation?.Dispose();
            cancellation = null;
            socket = null;
            // Draining the queue drops answers from the old conversation that Update has not yet
            // delivered.
            while (answers.TryDequeue(out _)) { }
        }

        void OnDestroy() => Stop();

        /// <summary>
        /// JsonUtility matches public field names to JSON keys, which is why these classes use the
        /// wire format's snake_case names.
        /// </summary>
        [Serializable] sealed class Session { public string signedUrl; }
        [Serializable] sealed class Outgoing { public string type, text; }
        [Serializable] sealed class ConversationOptions { public bool text_only; }
        [Serializable] sealed class AgentOptions { public string first_message; }
        [Serializable] sealed class ConversationOverride { public ConversationOptions conversation; public AgentOptions agent; }
        [Serializable] sealed class Initiation { public string type; public ConversationOverride conversation_config_override; }
        [Serializable] sealed class Pong { public string type; public int event_id; }
        [Serializable] sealed class AgentResponse { public string agent_response; }
        [Serializable] sealed class Ping { public int event_id; }
        [Serializable] sealed class Event { public string type; public AgentResponse agent_response_event; public Ping ping_event; }
    }
}
