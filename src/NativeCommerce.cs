/*
 * Talks to a server-side wallet and shop for the signed-in account, and separately places idle
 * staff figures in the bank or shop. The client reads a bundled catalogue at Awake and fetches the
 * account snapshot through Read. A write goes through three steps: Prepare checks the fresh
 * snapshot and builds a Pending with a random request id, Submit stores it in PlayerPrefs before
 * sending, and Write posts it, then removes the stored record on success or on a definite
 * rejection. Both coroutines share Busy, Fresh and Message, raise Changed after updating them, and
 * discard their results if NativeAccount.SessionVersion moved while waiting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;

namespace Garrito.Universe
{
    public sealed class NativeCommerceClient : MonoBehaviour
    {
        [Serializable] public class Product { public string id, store, title, kind, description, color; public int price; }
        [Serializable] public class Store { public string id, name, category, seller, model; }
        [Serializable] public class Item { public string sku; public int price; public long created; }
        [Serializable] public class Wallet { public long balance, revision; public int starterCoins; public bool claimed; }
        [Serializable] public class State
        {
            public int accountId, exchangeRate, starterCoins; public string handle;
            public Wallet housing; public NativeAccount.Bottles bottles;
            public Product[] products; public Store[] stores; public Item[] inventory;
        }
        /// <summary>
        /// This record stays stored per account until the server confirms it, so a retry after a
        /// crash or network loss reuses the same requestId.
        /// </summary>
        [Serializable] public class Pending { public int accountId, amount; public string action, sku, requestId; }
        public State Snapshot { get; private set; }
        public State Catalogue { get; private set; }
        public bool Busy { get; private set; }
        public bool Fresh { get; private set; }
        public string Message { get; private set; } = "";
        public event Action Changed;
        int seenVersion = -1;

        void Awake()
        {
            var asset = Resources.Load<TextAsset>("commerce-catalog");
            // Catalogue supplies exchangeRate for the result messages; the account data itself
            // comes from Snapshot.
            Catalogue = JsonUtility.FromJson<State>(asset.text);
            seenVersion = NativeAccount.SessionVersion;
        }

        public static string PendingKey(int id) => "garrito.commerce.pending." + id;
        /// <summary>
        /// Ids of 0 or below return null without reading prefs. A stored record that fails to parse
        /// or validate also yields null, so it is ignored while it stays stored.
        /// </summary>
        public static Pending LoadPending(int id) => id <= 0 ? null : TryParse(PlayerPrefs.GetString(PendingKey(id), ""), id);
        static Pending TryParse(string raw, int id)
        {
            try { var p = JsonUtility.FromJson<Pending>(raw); return Valid(p, id) ? p : null; } catch { return null; }
        }
        /// <summary>
        /// The requestId must be "native-" followed by 32 lowercase hex digits, which is the form
        /// Prepare produces with Guid "N". An exchange needs 1 to 10000 bottles and a purchase a
        /// non-empty sku; welcome needs only the account.
        /// </summary>
        public static bool Valid(Pending p, int id) => p != null && p.accountId == id &&
            Regex.IsMatch(p.requestId ?? "", "^native-[a-f0-9]{32}$") &&
            (p.action == "welcome" || (p.action == "bank-exchange" && p.amount > 0 && p.amount <= 10000) ||
             (p.action == "shop-buy" && !string.IsNullOrEmpty(p.sku)));
        public Pending Unresolved => LoadPending(NativeAccount.UserId);
        public bool Owns(string sku) => Snapshot?.inventory != null && Array.Exists(Snapshot.inventory, i => i.sku == sku);

        public void Reload() { if (!Busy) StartCoroutine(Read()); }
        public Pending Prepare(string action, int amount = 0, string sku = null)
        {
            // Only one operation per account can be open: any unresolved stored record, a stale or
            // foreign snapshot, or a running request blocks a new one.
            if (!NativeAccount.SignedIn || NativeAccount.UserId <= 0 || !Fresh || Snapshot?.accountId != NativeAccount.UserId || Busy || Unresolved != null) return null;
            // For example, a bottle balance of 50 rejects an exchange of 60.
            if (action == "bank-exchange" && (amount < 1 || amount > 10000 || Snapshot.bottles == null || Snapshot.bottles.balance < amount)) return null;
            // A purchase needs the sku unowned and present in the snapshot's products at a price
            // no higher than the housing balance.
            if (action == "shop-buy" && (Owns(sku) || !Array.Exists(Snapshot.products, p => p.id == sku && p.price <= Snapshot.housing.balance))) return null;
            if (action != "welcome" && action != "bank-exchange" && action != "shop-buy") return null;
            return new Pending { accountId = NativeAccount.UserId, action = action, amount = amount,
                sku = sku, requestId = "native-" + Guid.NewGuid().ToString("N") };
        }
        public void Submit(Pending p)
        {
            if (Busy || !Valid(p, NativeAccount.UserId) || !NativeAccount.SignedIn) return;
            var old = Unresolved;
            // A new request is accepted only when nothing is stored, or when it serialises exactly
            // like the stored one. That way a retry resends the same requestId and a different
            // operation cannot replace it.
            if (old != null && JsonUtility.ToJson(old) != JsonUtility.ToJson(p)) return;
            // The record is saved before sending, so if the app stops mid-request, Unresolved
            // still finds it on the next run.
            PlayerPrefs.SetString(PendingKey(p.accountId), JsonUtility.ToJson(p));
            PlayerPrefs.Save();
            StartCoroutine(Write(p));
        }

        IEnumerator Read()
        {
            if (!NativeAccount.SignedIn) { Fresh = false; Snapshot = null; Message = "Войди в свой аккаунт, чтобы загрузить монеты и коллекцию."; Changed?.Invoke(); yield break; }
            int version = NativeAccount.SessionVersion, id = NativeAccount.UserId; seenVersion = version;
            Busy = true; Fresh = false; Message = "Загружаем кошелёк и коллекцию…"; Changed?.Invoke();
            using (var r = NativeAccount.Request("/commerce", null))
            {
                current = r;
                // Busy is cleared before the session check, so a request from an old session
                // cannot leave the client stuck busy.
                yield return r.SendWebRequest(); current = null; Busy = false;
                if (version != NativeAccount.SessionVersion) yield break;
                if (r.result != UnityWebRequest.Result.Success) { Failed(r, false); Changed?.Invoke(); yield break; }
                State s = null; try { s = JsonUtility.FromJson<State>(r.downloadHandler.text); } catch { }
                // A response for another account or with any missing part is rejected and Fresh
                // stays false, which keeps Prepare refusing.
                if (s == null || s.accountId != id || s.housing == null || s.bottles == null || s.products == null || s.inventory == null)
                { Message = "Не удалось проверить баланс. Нажми «Обновить»."; Changed?.Invoke(); yield break; }
                Snapshot = s; Fresh = true; Message = Unresolved == null
                    ? "Баланс и коллекция загружены из твоего аккаунта."
                    : "Есть неподтверждённая операция. Повтори её с тем же номером.";
                Changed?.Invoke();
            }
        }
        IEnumerator Write(Pending p)
        {
            int version = NativeAccount.SessionVersion; Busy = true; Fresh = false; Message = "Сохраняем операцию…"; Changed?.Invoke();
            // The welcome payload carries only the account id; the other two actions also send the
            // requestId.
            var payload = p.action == "welcome" ? JsonUtility.ToJson(new Welcome { accountId = p.accountId })
                : p.action == "bank-exchange" ? JsonUtility.ToJson(new Exchange { accountId = p.accountId, amount = p.amount, requestId = p.requestId })
                : JsonUtility.ToJson(new Buy { accountId = p.accountId, sku = p.sku, requestId = p.requestId });
            using (var r = NativeAccount.Request("/commerce/" + p.action, payload))
            {
                current = r;
                yield return r.SendWebRequest(); current = null; Busy = false;
                if (version != NativeAccount.SessionVersion) yield break;
                if (r.result != UnityWebRequest.Result.Success)
                {
                    // Only these definite rejections delete the stored record. Network errors and
                    // other codes keep it so the same operation can be retried.
                    if (r.responseCode is 400 or 403 or 409 or 429) { PlayerPrefs.DeleteKey(PendingKey(p.accountId)); PlayerPrefs.Save(); }
                    Failed(r, true); Changed?.Invoke(); yield break;
                }
                Result result = null; try { result = JsonUtility.FromJson<Result>(r.downloadHandler.text); } catch { }
                // A reply that does not echo the same account and action keeps the record stored
                // for a retry.
                if (result == null || result.accountId != p.accountId || result.action != p.action || result.housing == null)
                { Message = "Ответ не подтверждён. Повтори ту же операцию."; Changed?.Invoke(); yield break; }
                PlayerPrefs.DeleteKey(PendingKey(p.accountId)); PlayerPrefs.Save();
                // Read runs nested to refresh the snapshot; its own session check and Fresh flag
                // decide the extra hint added below.
                yield return Read();
                if (version != NativeAccount.SessionVersion) yield break;
                // The exchange text multiplies by the catalogue rate; for example, 10 bottles at
                // rate 5 reads as 50 coins.
                Message = p.action == "bank-exchange" ? $"Обмен выполнен: {p.amount} бутылочек → {p.amount*Catalogue.exchangeRate} Fresh Coins."
                    : p.action == "welcome" ? "Стартовые монеты проверены и начислены один раз."
                    : $"Покупка сохранена в твоей коллекции.";
                if (!Fresh) Message += " Баланс пока не обновился — нажми «Обновить».";
                Changed?.Invoke();
            }
        }
        void Failed(UnityWebRequest r, bool write)
        {
            // A 401 invalidates the session and drops the snapshot. The version change this causes
            // is then picked up by Update.
            if (r.responseCode == 401) { NativeAccount.Invalidate(); Snapshot = null; Message = "Сессия истекла или доступ закрыт. Войди заново."; return; }
            string error = null; try { error = JsonUtility.FromJson<Failure>(r.downloadHandler.text)?.error; } catch { }
            // Server error text is shown only for 4xx replies that include it; otherwise the
            // message depends on whether a write or a read failed.
            Message = r.responseCode is >= 400 and < 500 && !string.IsNullOrEmpty(error) ? error
                : write ? "Не удалось подтвердить операцию. Повтори с тем же номером — двойного списания не будет."
                : "Нет связи с банком. Последние данные могут быть устаревшими.";
        }
        [Serializable] class Exchange { public int accountId, amount; public string requestId; }
        [Serializable] class Buy { public int accountId; public string sku, requestId; }
        [Serializable] class Welcome { public int accountId; }
        [Serializable] class Failure { public string error; }
        [Serializable] class Result { public int accountId; public string action; public Wallet housing; public NativeAccount.Bottles bottles; public Item[] inventory; }
        void Update()
        {
            // Any account switch or sign-out clears the snapshot once, even if nothing is being
            // loaded at the time.
            if (seenVersion == NativeAccount.SessionVersion) return;
            seenVersion = NativeAccount.SessionVersion; Snapshot = null; Fresh = false; Message = "Аккаунт изменился. Обнови данные."; Changed?.Invoke();
        }
        /// <summary>
        /// An in-flight request is aborted and disposed, and all subscribers are dropped so none is
        /// called after destruction.
        /// </summary>
        void OnDestroy() { if (current != null) { current.Abort(); current.Dispose(); current = null; } Changed = null; }
        UnityWebRequest current;
    }

    public sealed class NativeCommerceStaff : MonoBehaviour
    {
        public string Place;
        readonly List<Transform> people = new List<Transform>();
        readonly List<float> yaws = new List<float>();
        IEnumerator Start()
        {
            // The bank gets two figures and any other Place gets three, loaded one after another.
            var ids = Place == "bank" ? new[]{"sonya","mira"} : new[]{"mira","mark","viktor"};
            for (int i = 0; i < ids.Length; i++)
            {
                var request = Resources.LoadAsync<GameObject>("World/" + ids[i]);
                yield return request;
                if (request.asset)
                {
                    var pivot = new GameObject(Place + " employee " + i).transform;
                    pivot.SetParent(transform,false);
                    var person = PilotWorld.CreateHuman((GameObject)request.asset,pivot,"Employee",ids[i]);
                    person.GetComponent<WalkAnimation>().Speed = 0f;
                    // Colliders are disabled first because Destroy only takes effect at the end of
                    // the frame; this keeps the staff from blocking anything in the meantime.
                    foreach (var c in person.GetComponentsInChildren<Collider>()) { c.enabled = false; Destroy(c); }
                    // Figures are spaced 6 units apart along z by their slot number, so a model
                    // that fails to load leaves a gap.
                    pivot.localPosition = Place=="bank" ? new Vector3(-23.6f,0.2f,13+i*6) : new Vector3(28.7f,0.2f,3+i*6);
                    float yaw = Place=="bank" ? 90 : 270; pivot.localRotation = Quaternion.Euler(0,yaw,0);
                    people.Add(pivot); yaws.Add(yaw);
                }
            }
        }
        void Update()
        {
            // Each figure sways ±3° around its base yaw over about 11.4 s, with its slot number
            // offsetting the phase.
            for (int i=0;i<people.Count;i++) people[i].localRotation = Quaternion.Euler(0,yaws[i]+Mathf.Sin(Time.time*.55f+i)*3,0);
        }
    }
}
