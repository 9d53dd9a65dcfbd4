// City commerce (issue 7): the bank and the mall's shops against the game-server stand-in, then the client's rules;
// run under stubs/with-services. The stand-in keeps wallets for the whole run, so balances are compared to their start.
using System.Linq;
using System.Net.Http;
using Garrito.Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Garrito.Universe.Tests.OutsideHostsTests;

namespace Garrito.Universe.Tests {
 /// <summary>
 /// SignIn, Until and Next come statically from OutsideHostsTests; Next sets the status and body of
 /// the server's next reply on a path, as the failure tests use it.
 /// </summary>
 public class CommerceTests {
  /// <summary>
  /// Shared client used only to tell the server to lose its next reply.
  /// </summary>
  static readonly HttpClient Web = new HttpClient();
  /// <summary>
  /// Path of bank exchange requests, used to script their replies.
  /// </summary>
  const string ExchangePath = "/api/native/commerce/bank-exchange";

  /// <summary>Jumps from the square to a place (Esc, its key), walks to a counter and opens it with E.</summary>
  static NativeCityCommerce Counter(out Commands game, string place, string walk, string prompt) {
   // Invalidate first so the counter opens signed out, which the bank test needs for its sign-in
   // prompt.
   NativeAccount.Invalidate();
   Game.OpenCity(out game);
   // Escape opens the places menu and the key jumps there; 60 frames let the jump and its district
   // finish.
   game.Run("key Escape"); game.Run("key " + place); game.Frames(60);
   // walk holds ';'-separated commands, such as walking forward and then right.
   foreach (var step in walk.Split(';')) game.Run(step);
   // The prompt appears only when the visitor stands at the counter, so it is checked before E.
   Assert.Contains(prompt, Game.Texts());
   game.Run("key E");
   var commerce = Game.Find<NativeCity>().Commerce;
   Assert.True(commerce.PanelOpen);
   return commerce;
  }
  /// <summary>Signs in from the panel's «Мой аккаунт · P»; closing the account panel reloads the wallet.</summary>
  static void Open(Commands game, NativeCityCommerce commerce) {
   // Escape closes the account panel, which starts the wallet reload that Until waits on.
   SignIn(game); game.Run("key Escape");
   Until(game, () => commerce.Client.Fresh);
  }
  /// <summary>
  /// Product rows have the title on the first line and price or ownership on the second, so
  /// matching title plus newline skips other buttons.
  /// </summary>
  static Button Product(string title) => UiQuery.Buttons().First(b => UiQuery.Label(b).StartsWith(title + "\n"));

  /// <summary>A bare client in the hub, signed in, with a fresh snapshot.</summary>
  static NativeCommerceClient Client(out Commands game) {
   game = Game.Open("Universe"); SignIn(game); game.Run("key Escape");
   // The client lives on its own GameObject in the hub, apart from any counter.
   var client = new GameObject("Commerce").AddComponent<NativeCommerceClient>();
   Fresh(game, client);
   return client;
  }
  static void Fresh(Commands game, NativeCommerceClient client) { client.Reload(); Until(game, () => client.Fresh); }
  static void Send(Commands game, NativeCommerceClient client, NativeCommerceClient.Pending p) {
   // Submit must set Busy at once; the helper then waits for the reply to be handled.
   client.Submit(p); Assert.True(client.Busy); Until(game, () => !client.Busy);
  }

  [Fact] public void BankAsksToSignInThenCreditsStarterCoinsOnceAndExchangesBottles() {
   var commerce = Counter(out var game, "Alpha1", "key W 60", "Сотрудник Fresh Bank");
   Assert.Contains("FRESH BANK · ЛИЧНЫЙ СЧЁТ", Game.Texts());
   Assert.Contains("Для обмена и покупок открой «Мой аккаунт» и войди через Telegram.", Game.Texts());
   Assert.Contains("Личный баланс появится после входа в аккаунт.", Game.Texts());
   Assert.Contains("Мой аккаунт · P", Game.Buttons());
   Open(game, commerce);
   var start = commerce.Client.Snapshot;
   // Balances are formatted with N0 thousands separators.
   Assert.Contains($"@kai_voyager · {start.housing.balance:N0} Fresh Coins · {start.bottles.balance:N0} бутылочек", Game.Texts());
   Assert.Contains("1 бутылочка = 100 Fresh Coins", Game.Texts());

   // Each action asks for confirmation first; the welcome credit adds 25,000 once, marks it
   // claimed and removes its button.
   game.Run("click Получить стартовые 25 000 монет");
   Assert.Contains("Получить стартовые Fresh Coins?\nНачисление доступно один раз на аккаунт.\nРанее полученные монеты повторно не начисляются.", Game.Texts());
   game.Run("click Подтвердить");
   Until(game, () => Game.Texts().Contains("Стартовые монеты проверены и начислены один раз."));
   Assert.Equal(start.housing.balance + 25000, commerce.Client.Snapshot.housing.balance);
   Assert.True(commerce.Client.Snapshot.housing.claimed);
   Assert.DoesNotContain("Получить стартовые 25 000 монет", Game.Buttons());

   // Exchanging 5 bottles at 100 coins each adds 500, so coins end at start + 25,500 and bottles
   // at start − 5.
   game.Run("click 5 шт."); game.Run("click Обменять 5 → 500 монет");
   Assert.Contains("Обменять 5 бутылочек?\nТы получишь 500 Fresh Coins.\nБутылочки будут списаны с личного счёта.", Game.Texts());
   game.Run("click Подтвердить");
   Until(game, () => Game.Texts().Contains("Обмен выполнен: 5 бутылочек → 500 Fresh Coins."));
   var after = commerce.Client.Snapshot;
   Assert.Equal((start.housing.balance + 25500, start.bottles.balance - 5), (after.housing.balance, after.bottles.balance));

   // R reloads; waiting for a new snapshot object shows the server kept the balance.
   game.Run("key R");
   Until(game, () => commerce.Client.Fresh && commerce.Client.Snapshot != after);
   Assert.Equal(after.housing.balance, commerce.Client.Snapshot.housing.balance);
   game.Run("key Escape");
   Assert.False(commerce.PanelOpen);
  }

  [Fact] public void ShopListsItsProductsSellsOneOnceAndRefusesWhatTheBalanceCannotPay() {
   var commerce = Counter(out var game, "Alpha2", "key W 40;key D 80", "Atelier Nova · продавец");
   Open(game, commerce);
   Assert.Contains("Atelier Nova · КАССА", Game.Texts());
   var balance = commerce.Client.Snapshot.housing.balance;
   Assert.Equal(new[] { "Куртка Varsity\n4,500 Fresh Coins", "Кроссовки Orbit\n7,800 Fresh Coins", "Пальто Aurora\n48,000 Fresh Coins" },
    Game.Buttons().Where(b => b.Contains('\n')));
   // The coat button is disabled because the balance cannot cover it.
   Assert.False(Product("Пальто Aurora").interactable);

   // Buying the jacket takes 4,500, marks it owned and disables its row.
   game.Run("click Куртка Varsity");
   Assert.Contains("Бомбер цвета мяты с вышитой эмблемой Нова Сити.", Game.Texts());
   Assert.Contains("Куртка Varsity\nСтоимость: 4,500 Fresh Coins.\nТовар появится в твоей коллекции.", Game.Texts());
   game.Run("click Подтвердить");
   Until(game, () => Game.Texts().Contains("Покупка сохранена в твоей коллекции."));
   Assert.Equal(balance - 4500, commerce.Client.Snapshot.housing.balance);
   Assert.Contains("Куртка Varsity\nВ твоей коллекции", Game.Buttons());
   Assert.False(Product("Куртка Varsity").interactable);
   Assert.True(commerce.Client.Owns("atelier-varsity-jacket"));
  }

  [Fact] public void ALostReplyIsRetriedWithTheSameRequestIdAndChargedOnce() {
   var commerce = Counter(out var game, "Alpha1", "key W 60", "Сотрудник Fresh Bank");
   Open(game, commerce);
   var before = commerce.Client.Snapshot;
   // The server is told to apply the next operation but lose its reply.
   Web.PostAsync("https://portal.example/stand-in/commerce/lose-reply", null).Result.EnsureSuccessStatusCode();
   game.Run("click Обменять 1 → 100 монет"); game.Run("click Подтвердить");
   // The unresolved record is captured right after submitting and compared after the failure,
   // proving the same request id is kept.
   var stored = JsonUtility.ToJson(commerce.Client.Unresolved);
   Until(game, () => !commerce.Client.Busy);
   Assert.Equal("Не удалось подтвердить операцию. Повтори с тем же номером — двойного списания не будет.", commerce.Client.Message);
   Assert.Contains("Есть неподтверждённая операция. Нажми «Повторить операцию».", Game.Texts());
   Assert.Equal(stored, JsonUtility.ToJson(commerce.Client.Unresolved));
   // While a record is unresolved, new exchanges are disabled and only a retry is offered.
   Assert.False(UiQuery.Buttons().First(b => UiQuery.Label(b).StartsWith("Обменять")).interactable);

   game.Run("click Повторить операцию");
   Assert.Contains("Повторить неподтверждённую операцию?\nНомер сохранён, повтор не спишет средства второй раз.", Game.Texts());
   // The retry reuses the stored request, so the wallet moves by 100 coins and 1 bottle only once,
   // and the record clears.
   game.Run("click Подтвердить");
   Until(game, () => Game.Texts().Contains("Обмен выполнен: 1 бутылочек → 100 Fresh Coins."));
   Assert.Null(commerce.Client.Unresolved);
   var after = commerce.Client.Snapshot;
   Assert.Equal((before.housing.balance + 100, before.bottles.balance - 1), (after.housing.balance, after.bottles.balance));
  }

  [Fact] public void ValidWantsTheRequestIdShapeAmountsOneToTenThousandAndASku() {
   // Builds a pending record for account 5 by default with a well-formed id: the native- prefix
   // and 32 lowercase hex digits.
   NativeCommerceClient.Pending P(string action, int amount = 0, string sku = null, string id = "native-0123456789abcdef0123456789abcdef", int account = 5) =>
    new NativeCommerceClient.Pending { accountId = account, action = action, amount = amount, sku = sku, requestId = id };
   // Accepted: welcome, exchange amounts at the bounds 1 and 10,000, and a purchase with a sku.
   foreach (var p in new[] { P("welcome"), P("bank-exchange", 1), P("bank-exchange", 10000), P("shop-buy", sku: "volt-band-watch") })
    Assert.True(NativeCommerceClient.Valid(p, 5));
   // Rejected in order: wrong account, uppercase hex, 31 digits, no prefix, no id, amounts 0 and
   // 10,001, a purchase with no or empty sku, an unknown action, and null.
   foreach (var p in new[] { P("welcome", account: 6), P("welcome", id: "native-0123456789ABCDEF0123456789ABCDEF"),
     P("welcome", id: "native-0123456789abcdef0123456789abcde"), P("welcome", id: "0123456789abcdef0123456789abcdef"), P("welcome", id: null),
     P("bank-exchange", 0), P("bank-exchange", 10001), P("shop-buy"), P("shop-buy", sku: ""), P("refund", 1, "x"), null })
    Assert.False(NativeCommerceClient.Valid(p, 5));
   // A stored record that does not parse or is not Valid reads as none, and ids of zero or below have none.
   foreach (var (id, raw) in new[] { (5, "{not json"), (5, JsonUtility.ToJson(P("bank-exchange", 0))), (0, JsonUtility.ToJson(P("welcome", account: 0))) }) {
    PlayerPrefs.SetString(NativeCommerceClient.PendingKey(id), raw);
    Assert.Null(NativeCommerceClient.LoadPending(id));
    // Each stored record is removed so it cannot block later Prepare calls.
    PlayerPrefs.DeleteKey(NativeCommerceClient.PendingKey(id));
   }
  }

  [Fact] public void PrepareRefusesWithoutAFreshSnapshotOfTheAccountWithAnUnresolvedRecordOrAnOwnedOrUnaffordableSku() {
   var game = Game.Open("Universe"); NativeAccount.Invalidate();
   var client = new GameObject("Commerce").AddComponent<NativeCommerceClient>();
   // Prepare returns null while signed out, and again once signed in but before a fresh snapshot.
   Assert.Null(client.Prepare("welcome"));
   SignIn(game); game.Run("key Escape");
   Assert.Null(client.Prepare("welcome"));
   Fresh(game, client);
   var ok = client.Prepare("bank-exchange", 1);
   Assert.True(NativeCommerceClient.Valid(ok, NativeAccount.UserId));
   // Refused: amount 0, one bottle more than the balance, the unaffordable coat, an unknown sku
   // and an unknown action.
   Assert.Null(client.Prepare("bank-exchange", 0));
   Assert.Null(client.Prepare("bank-exchange", (int)client.Snapshot.bottles.balance + 1));
   Assert.Null(client.Prepare("shop-buy", 0, "atelier-aurora-coat"));
   Assert.Null(client.Prepare("shop-buy", 0, "no-such-thing"));
   Assert.Null(client.Prepare("refund"));
   // Editing the inventory locally makes the watch owned, so buying it is refused while another
   // item is still allowed.
   client.Snapshot.inventory = new[] { new NativeCommerceClient.Item { sku = "volt-band-watch" } };
   Assert.Null(client.Prepare("shop-buy", 0, "volt-band-watch"));
   Assert.NotNull(client.Prepare("shop-buy", 0, "pulse-wave-speaker"));
   // A stored unresolved record blocks any new operation, as does a snapshot for account 7 instead
   // of the signed-in one.
   PlayerPrefs.SetString(NativeCommerceClient.PendingKey(NativeAccount.UserId), JsonUtility.ToJson(ok));
   Assert.Null(client.Prepare("welcome"));
   PlayerPrefs.DeleteKey(NativeCommerceClient.PendingKey(NativeAccount.UserId));
   client.Snapshot.accountId = 7;
   Assert.Null(client.Prepare("welcome"));
   // A failed re-read keeps the old snapshot but not as fresh.
   Fresh(game, client);
   // A 503 on the next read keeps the old snapshot but marks it stale, so Prepare refuses again.
   Next("portal.example", "/api/native/commerce", 503);
   client.Reload(); Until(game, () => !client.Busy);
   Assert.NotNull(client.Snapshot); Assert.False(client.Fresh);
   Assert.Equal("Нет связи с банком. Последние данные могут быть устаревшими.", client.Message);
   Assert.Null(client.Prepare("welcome"));
  }

  [Fact] public void Only400_403_409And429DropTheStoredRecordOtherFailuresKeepItFor401SignedOut() {
   var client = Client(out var game); int id = NativeAccount.UserId;
   // 401 comes last because it signs the session out and would break later passes; each pass needs
   // a fresh snapshot and deletes the key at its end, since a kept record blocks Prepare.
   foreach (var (status, kept) in new[] { (400, false), (403, false), (409, false), (429, false), (500, true), (0, true), (401, true) }) {
    Fresh(game, client);
    var p = client.Prepare("bank-exchange", 1);
    // Only 4xx replies carry an error body; for 400, 403, 409 and 429 its text becomes the message
    // and the record is dropped, so the missing key reads as empty.
    Next("portal.example", ExchangePath, status, status / 100 == 4 ? "{\"error\":\"Отказ " + status + "\"}" : "");
    Send(game, client, p);
    Assert.Equal(kept ? JsonUtility.ToJson(p) : "", PlayerPrefs.GetString(NativeCommerceClient.PendingKey(id)));
    Assert.Equal(status is 400 or 403 or 409 or 429 ? "Отказ " + status
     : status == 401 ? "Сессия истекла или доступ закрыт. Войди заново."
     : "Не удалось подтвердить операцию. Повтори с тем же номером — двойного списания не будет.", client.Message);
    PlayerPrefs.DeleteKey(NativeCommerceClient.PendingKey(id));
   }
   // The final 401 leaves the account signed out with no snapshot.
   Assert.False(NativeAccount.SignedIn); Assert.Null(client.Snapshot);
  }

  [Fact] public void AReplyForAnotherAccountOrActionIsNotApplied() {
   var client = Client(out var game); int id = NativeAccount.UserId;
   var state = client.Snapshot;
   // Rewrites the current snapshot's JSON so it belongs to account 7.
   var other = JsonUtility.ToJson(state).Replace("\"accountId\":" + id, "\"accountId\":7");
   Next("portal.example", "/api/native/commerce", 200, other);
   client.Reload(); Until(game, () => !client.Busy);
   // The mismatched read is rejected: the same snapshot object stays, marked stale.
   Assert.False(client.Fresh); Assert.Same(state, client.Snapshot);
   Assert.Equal("Не удалось проверить баланс. Нажми «Обновить».", client.Message);
   // An exchange reply is refused when it names another account or the shop-buy action; the
   // request stays unresolved and the snapshot is unchanged and stale.
   foreach (var (account, action) in new[] { (7, "bank-exchange"), (id, "shop-buy") }) {
    Fresh(game, client); state = client.Snapshot;
    var p = client.Prepare("bank-exchange", 1);
    Next("portal.example", ExchangePath, 200, $"{{\"accountId\":{account},\"action\":\"{action}\",\"housing\":{{\"balance\":1}},\"bottles\":{{\"balance\":1}},\"inventory\":[]}}");
    Send(game, client, p);
    Assert.Equal("Ответ не подтверждён. Повтори ту же операцию.", client.Message);
    Assert.Equal(JsonUtility.ToJson(p), JsonUtility.ToJson(client.Unresolved));
    Assert.Same(state, client.Snapshot); Assert.False(client.Fresh);
    // Deleting the record lets the next pass prepare again.
    PlayerPrefs.DeleteKey(NativeCommerceClient.PendingKey(id));
   }
  }

  [Fact] public void ASessionChangeClearsTheSnapshotAndDropsAReadInFlight() {
   var client = Client(out var game);
   // Invalidating the account clears the snapshot by the next frame.
   NativeAccount.Invalidate(); game.Frames(1);
   Assert.Null(client.Snapshot); Assert.False(client.Fresh);
   Assert.Equal("Аккаунт изменился. Обнови данные.", client.Message);
   SignIn(game);
   // A read started before another Invalidate ends without filling the snapshot.
   client.Reload(); Assert.True(client.Busy);
   NativeAccount.Invalidate(); Until(game, () => !client.Busy); game.Frames(1);
   Assert.Null(client.Snapshot); Assert.False(client.Fresh);
  }
 }
}
