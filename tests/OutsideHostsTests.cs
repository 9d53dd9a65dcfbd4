// Outside hosts (issue 4): sign-in and profile, Nova, desktop update, the player's own hero, against the
// stand-in services; the tests run under stubs/with-services and fail when those hosts cannot be reached.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Garrito.Player;
using UnityEngine;
using Xunit;

namespace Garrito.Universe.Tests {
 /// <summary>
 /// Each test drives the Universe scene through the account panel, Nova, the desktop updater or the
 /// avatar walk against the named hosts. Before the click that sends a request, Next scripts that
 /// host path's answer, so error codes and odd payloads can be produced on demand.
 /// </summary>
 public class OutsideHostsTests {
  /// <summary>
  /// One client shared by the class, used both to script answers and to fetch pages as a browser
  /// would.
  /// </summary>
  static readonly HttpClient Web = new HttpClient();
  const string Feed = "https://updates.example/desktop-releases/stable.json";
  /// <summary>
  /// The signed-out status starts with this text; tests wait for it to know a sign-out has
  /// finished.
  /// </summary>
  const string Guest = "Подключи свой существующий аккаунт через Telegram.";
  static string Status => Game.Find<NativeAccount>().Status;
  /// <summary>
  /// Parsed again on every read from stubs/Services/account.json, so a test that changes the
  /// returned object leaves the next read untouched.
  /// </summary>
  static NativeAccount.Account Sample => JsonUtility.FromJson<NativeAccount.Account>(
   File.ReadAllText(Path.Combine(Application.dataPath, "..", "stubs", "Services", "account.json")));

  /// <summary>Steps frames until done (requests run in real time); fails after the given seconds.</summary>
  internal static void Until(Commands game, Func<bool> done, double seconds = 10) {
   // Wall-clock timing, since requests finish in real time whatever the frame count; frames step
   // one at a time so the condition is checked after each.
   var clock = Stopwatch.StartNew();
   while (!done() && clock.Elapsed.TotalSeconds < seconds) game.Frames(1);
   // The condition is checked once more after the loop, so one met on the last frame still passes;
   // otherwise the message names the limit.
   Assert.True(done(), "not reached in " + seconds + " s");
  }
  /// <summary>The stand-in answers the next request to PATH on HOST with STATUS and BODY (status 0 drops it).</summary>
  internal static void Next(string host, string path, int status, string body = "") =>
   Web.PostAsync($"https://{host}/stand-in/next?path={path}&status={status}", new StringContent(body)).Result.EnsureSuccessStatusCode();

  /// <summary>Pairs through the account panel: the code, the connect page opened as a browser would, the poll.</summary>
  internal static void SignIn(Commands game) {
   // Invalidate first, so the panel opens signed out as the click sequence expects.
   NativeAccount.Invalidate();
   game.Run("click Мой аккаунт"); game.Run("click Начать вход");
   Until(game, () => Status.StartsWith("Код подключения: "));
   game.Run("click Открыть вход в браузере");
   // The opened address must end in a code of exactly ten uppercase hex characters; [^10..] below
   // takes that code back out.
   Assert.Matches("^https://portal.example/connect\\?code=[A-F0-9]{10}$", Application.LastUrl);
   // Fetching the connect page plays the browser's part and must confirm that same code.
   Assert.StartsWith("Код " + Application.LastUrl[^10..] + " подтверждён.", Web.GetStringAsync(Application.LastUrl).Result);
   // Moves the realtime clock forward before waiting for the poll to report a signed-in member.
   Time.AdvanceRealtime(5);
   Until(game, () => NativeAccount.SignedIn && Status.Contains("участник"));
  }

  [Fact] public void SignInShowsTheProfileRefreshesAndSignsOut() {
   var game = Game.Open("Universe"); NativeAccount.Invalidate();
   game.Run("click Мой аккаунт");
   Assert.True(NativeAccount.Open); Assert.StartsWith(Guest, Status);
   SignIn(game);
   // Format of the sample file must match the status exactly, and the next line fixes its first
   // three lines.
   Assert.Equal(NativeAccount.Format(Sample), Status);
   Assert.StartsWith("@kai_voyager · участник № 1042\nУровень 7 · Исследователь орбит\nГерой: Кай", Status);
   game.Run("click Обновить");
   // Checked right after the click with no frame stepped, so the loading text must appear at once.
   Assert.Equal("Загружаем профиль…", Status);
   Until(game, () => Status == NativeAccount.Format(Sample));
   game.Run("click Выйти");
   Until(game, () => Status.StartsWith(Guest));
   Assert.False(NativeAccount.SignedIn); Assert.Contains("Начать вход", Game.Buttons());
   game.Run("key Escape");
   Assert.False(NativeAccount.Open);
  }

  [Fact] public void SignInErrorsSayTooManyTriesClosedSessionAndExpiredCode() {
   var game = Game.Open("Universe"); NativeAccount.Invalidate();
   game.Run("click Мой аккаунт");
   // A scripted 429 on the start call must give the too-many-tries message, and the next click
   // gets a normal code.
   Next("portal.example", "/api/native/start", 429);
   game.Run("click Начать вход");
   Until(game, () => Status == "Слишком много попыток. Повтори вход через 10 минут.");
   game.Run("click Начать вход");
   Until(game, () => Status.StartsWith("Код подключения: "));
   // Advancing 901 seconds of real time is expected to expire the pending code and bring back the
   // start button.
   Time.AdvanceRealtime(901);
   Until(game, () => Status == "Код истёк. Нажми «Начать вход», чтобы получить новый.");
   Assert.Contains("Начать вход", Game.Buttons());
   SignIn(game);
   // A 401 on the profile call must end the session and drop the sign-in.
   Next("portal.example", "/api/native/me", 401);
   game.Run("click Обновить");
   Until(game, () => Status == "Сессия истекла или доступ закрыт. Начни вход заново.");
   Assert.False(NativeAccount.SignedIn); Assert.Contains("Начать вход", Game.Buttons());
  }

  [Fact] public void NovaAnswersFromThePlanetsVerifiedDescription() {
   var game = Game.Open("Universe"); NativeAccount.Invalidate();
   // Opens the cinema planet's card from the directory; before sign-in, Nova points to the account
   // panel.
   game.Run("click Все миры"); game.Run("click Кинотеатр GARRITO");
   game.Run("click Nova · расскажи");
   Assert.Contains(Game.Texts(), t => t.StartsWith("Для разговора с Nova открой «Мой аккаунт»"));
   // Escape closes the account panel so the following clicks reach the planet card.
   SignIn(game); game.Run("key Escape");
   game.Run("click Спросить");
   Assert.Contains("Напиши вопрос о планете или нажми «Nova · расскажи».", Game.Texts());
   // The planet's description is captured, and Nova's answer must quote it word for word, followed
   // by the question asked.
   var description = Game.Texts().First(t => t.StartsWith("Орбитальный кинотеатр"));
   game.Run("click Nova · расскажи");
   Assert.Contains("Nova изучает «Кинотеатр GARRITO»…", Game.Texts());
   Until(game, () => Game.Texts().Any(t => t.StartsWith("Nova о «Кинотеатр GARRITO»: " + description + " (Вопрос: «Расскажи кратко")));
   game.Run("type Когда ближайший сеанс?"); game.Run("click Спросить");
   Until(game, () => Game.Texts().Contains("Nova о «Кинотеатр GARRITO»: " + description + " (Вопрос: «Когда ближайший сеанс?».)"));
  }

  [Fact] public void TheDesktopUpdateDownloadsAndChecksThePackage() {
   // The offer label is built from the mac version in the feed as served, so the test follows
   // whatever version the feed holds.
   var feed = JsonNode.Parse(Web.GetStringAsync(Feed).Result); var offer = "Обновить до " + feed["mac"]["version"];
   var game = Game.Open("Universe");
   Until(game, () => Game.Buttons().Contains(offer));
   game.Run("click " + offer);
   Assert.Contains(Game.Buttons(), b => b.StartsWith("Обновление · ") || b == "Проверяем файл…");
   Until(game, () => Game.Buttons().Contains("Не удалось найти установленное приложение."));

   // Second round: a hash the downloaded file cannot match, served as the next feed answer, must
   // end in the failed-check message.
   feed["mac"]["sha256"] = new string('0', 64);
   Next("updates.example", "/desktop-releases/stable.json", 200, feed.ToJsonString());
   game = Game.Open("Universe");
   Until(game, () => Game.Buttons().Contains(offer));
   game.Run("click " + offer);
   Until(game, () => Game.Buttons().Contains("Файл обновления не прошёл проверку."));
   // Removes the garrito-update-* work folders the downloads left in temporaryCachePath.
   foreach (var work in Directory.GetDirectories(Application.temporaryCachePath, "garrito-update-*")) Directory.Delete(work, true);
  }

  [Fact] public void TheSignedInHeroWalksTheNextSceneAndSigningOutBringsMarkBack() {
   var game = Game.Open("Universe"); SignIn(game); game.Run("key Escape");
   // Null until a VisitorMotor exists, which is what Walk waits on.
   Transform Body() => Game.Find<VisitorMotor>()?.Body;
   // Goes through the directory to the family planet's demo and waits for the visitor's body, plus
   // three frames.
   void Walk() { game.Run("click Все миры"); game.Run("click Семейная планета"); game.Run("click Войти в демо-планету"); Until(game, () => Body()); game.Frames(3); }
   Walk();
   // Signed in, the body is the kai model, with personal parts attached under the Head and
   // head_end bones.
   Assert.Equal("Player avatar · kai", Body().name); Assert.Equal("kai", Body().GetComponent<NativeAvatarBody>().ModelId);
   var parts = Body().GetComponentsInChildren<Transform>().Where(t => t.name.StartsWith("Personal ")).ToDictionary(t => t.name, t => t.parent.name);
   Assert.Equal("Head", parts["Personal headphones"]); Assert.Equal("head_end", parts["Personal hair bun"]);
   game.Run("click В космос"); Until(game, () => Game.Find<NativeAccount>());
   game.Run("click Мой аккаунт"); Until(game, () => Status == NativeAccount.Format(Sample));
   game.Run("click Выйти"); Until(game, () => Status.StartsWith(Guest)); game.Run("key Escape");
   Walk();
   // After sign-out the default mark model comes back with no personal parts.
   Assert.Equal("Player avatar · mark", Body().name);
   Assert.DoesNotContain(Body().GetComponentsInChildren<Transform>(), t => t.name.StartsWith("Personal "));
  }

  [Fact] public void APairingAnswerOfAnyOtherShapeIsRefused() {
   var game = Game.Open("Universe"); NativeAccount.Invalidate(); Application.LastUrl = null;
   game.Run("click Мой аккаунт");
   // Four answers, each wrong in one way: a lowercase code, a nine-character code, a URL on a
   // longer host name, and an empty secret. Every one must end in the start-failed message with
   // the start button offered again.
   foreach (var (secret, code, url) in new[] {
    ("s1", "abcdef0123", "https://portal.example/connect?code=abcdef0123"), ("s1", "ABCDEF012", "https://portal.example/connect?code=ABCDEF012"),
    ("s1", "ABCDEF0123", "https://portal.example.evil/connect?code=ABCDEF0123"), ("", "ABCDEF0123", "https://portal.example/connect?code=ABCDEF0123") }) {
    Next("portal.example", "/api/native/start", 200, $"{{\"secret\":\"{secret}\",\"code\":\"{code}\",\"url\":\"{url}\",\"status\":\"pending\"}}");
    game.Run("click Начать вход");
    Until(game, () => Status == "Не удалось начать вход. Повтори.");
    Assert.Contains("Начать вход", Game.Buttons());
   }
   // Nothing was kept: each next click asked for a new code instead of opening the refused address.
   Assert.Null(Application.LastUrl);
  }

  [Fact] public void OnlyARefusedTokenIsDroppedANetworkErrorKeepsIt() {
   var game = Game.Open("Universe"); SignIn(game);
   // Status 0 drops the request, which shows as a network error and keeps the sign-in; a 403
   // afterwards must drop it.
   Next("portal.example", "/api/native/me", 0);
   game.Run("click Обновить");
   Until(game, () => Status == "Не удалось подключиться. Проверь интернет и повтори.");
   Assert.True(NativeAccount.SignedIn);
   Next("portal.example", "/api/native/me", 403);
   game.Run("click Обновить");
   Until(game, () => !NativeAccount.SignedIn);
   Assert.Contains("Начать вход", Game.Buttons());
  }

  [Fact] public void FormatShowsLevelOneAndNoBalancesWhenTheyAreMissing() {
   // Missing experience must show level 1 with an empty rank, and bankAvailable false must show
   // the bank-unavailable line.
   var account = Sample; account.profile.experience = null; account.bankAvailable = false;
   var text = NativeAccount.Format(account);
   Assert.Contains("\nУровень 1 · \n", text);
   Assert.Contains("\nБанк временно недоступен. Баланс не загружен.\n", text);
   // A null bottles balance alone also counts as an unavailable bank.
   account = Sample; account.bank.bottles = null;
   Assert.Contains("Банк временно недоступен.", NativeAccount.Format(account));
   Assert.Contains("Fresh Coins: 12", NativeAccount.Format(Sample));
  }

  [Fact] public void SanitizeTurnsUnknownTokensIntoTheDefaults() {
   // Every field holds a value outside the known tokens, and each must fall back to its default,
   // with the styling flags cleared.
   var a = NativeAvatarStyle.Sanitize(new NativeAvatar.Avatar { model = "../boss", styling = "salon-v2", styledHair = true, styledOutfit = true,
    hair = "<b>mohawk</b>", hairColor = "#ff0000", outfit = "armor", color = "red", accessory = "sword" });
   Assert.Equal(("mark", (string)null, false, false), (a.model, a.styling, a.styledHair, a.styledOutfit));
   Assert.Equal(("wave", "ink", "explorer", "lilac", "none"), (a.hair, a.hairColor, a.outfit, a.color, a.accessory));
  }

  [Fact] public void AFeedFromAnotherHostTooSmallBadlyHashedOrNotNewerShowsNoButton() {
   var valid = Web.GetStringAsync(Feed).Result;
   // Six single changes to the mac entry, each of which must hide the offer: URL on another host,
   // 999999 bytes, non-hex hash, 63-character hash, version equal to the running app, and version
   // 1.3.9.
   foreach (var change in new Action<JsonNode>[] {
    m => m["url"] = m["url"].ToString().Replace("updates.example", "updates.example.net"), m => m["bytes"] = 999_999,
    m => m["sha256"] = new string('g', 64), m => m["sha256"] = m["sha256"].ToString()[1..], m => m["version"] = Application.version,
    m => m["version"] = "1.3.9" }) {
    var feed = JsonNode.Parse(valid); change(feed["mac"]);
    Next("updates.example", "/desktop-releases/stable.json", 200, feed.ToJsonString());
    var game = Game.Open("Universe");
    // Waits for the updater's coroutine list to empty, so the feed check has finished before the
    // missing button is asserted.
    Until(game, () => Game.Find<NativeDesktopUpdater>().coroutines.Count == 0);
    Assert.DoesNotContain(Game.Buttons(), b => b.StartsWith("Обновить до"));
   }
  }
 }
}
