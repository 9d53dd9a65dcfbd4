/*
 * Links the app to a web account through a pairing code and shows that account in an overlay.
 * Begin asks the server for a code and a secret, Poll sends the secret every five seconds until
 * the server approves and returns a bearer token, and ReadProfile then loads the profile and
 * passes the avatar identity to NativeAvatar. The token, its expiry, the user id and
 * SessionVersion are static, so every instance shares them and they outlive this component, while
 * the pairing fields and UI belong to one instance. busy stops the buttons and Show from starting
 * another request while Begin, ReadProfile or Logout runs.
 */
using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Garrito.Universe
{
    public sealed class NativeAccount : MonoBehaviour
    {
        const string Origin = "https://portal.example";
        static string token = "";
        static double tokenExpires;
        static int userId;
        /// <summary>Increments every time the session changes.</summary>
        public static int SessionVersion { get; private set; }
        /// <summary>
        /// Expiry is measured against real time since startup, so the session lapses without any
        /// call, and UserId then falls back to 0.
        /// </summary>
        public static bool SignedIn => token.Length > 0 && Time.realtimeSinceStartupAsDouble < tokenExpires;
        public static int UserId => SignedIn ? userId : 0;
        public static void Invalidate()
        {
            // Bumping SessionVersion lets code that compares it notice the sign-out.
            token = ""; tokenExpires = 0; userId = 0; SessionVersion++;
            NativeAvatar.Clear();
        }
        public static bool Open { get; private set; }
        public string Status => status ? status.text : "";
        /// <summary>
        /// Matches the /start and /poll responses; /poll fills status and token.
        /// </summary>
        [Serializable] public class Pair { public string secret, code, url, status, token; }
        [Serializable] class PollBody { public string secret; }
        [Serializable] public class Account { public Profile profile; public Bank bank; public bool bankAvailable; }
        [Serializable] public class Profile { public User user; public NativeAvatar.Identity identity; public Experience experience; public World world; public Award[] awards; }
        [Serializable] public class User { public int id; public int number; public string handle; }
        [Serializable] public class Experience { public int level; public string title; }
        [Serializable] public class World { public City city; }
        [Serializable] public class City { public string[] visited; }
        [Serializable] public class Award { public string award; }
        [Serializable] public class Bank { public Housing housing; public Bottles bottles; }
        [Serializable] public class Housing { public long balance; }
        [Serializable] public class Bottles { public long balance; public long earned; }
        GameObject overlay;
        Text status;
        Text primaryText;
        Button primary, refresh, signout;
        /// <summary>
        /// A non-empty secret means a pairing is in progress.
        /// </summary>
        string secret=""; string connectUrl=""; string code="";
        float deadline; bool busy;
        public void Build(Transform root, bool launcher = true)
        {
            // The launcher's horizontal position depends on NativeDevice.Mobile.
            if (launcher)
                NativeUI.Button(NativeUI.Panel(root, new Vector2(NativeDevice.Mobile?374:520,-24f),new Vector2(192,52),new Vector2(0,1)),"Мой аккаунт · P",new Vector2(4,-4),new Vector2(184,44),Show);
            // A 4000x2400 dimmed backdrop sits behind the dialog.
            overlay=NativeUI.Panel(root,Vector2.zero,new Vector2(4000,2400),new Vector2(.5f,.5f),new Color(.012f,.016f,.04f,.94f)).gameObject;
            var box=NativeUI.Panel(overlay.transform,Vector2.zero,new Vector2(660,540));
            NativeUI.Text(box,"МОЙ АККАУНТ",new Vector2(28,-24),new Vector2(570,42),28);
            NativeUI.Text(box,"Один профиль в браузере и приложении",new Vector2(28,-70),new Vector2(604,30),18);
            // Rich text is off so markup-like server text is shown literally.
            status=NativeUI.Text(box,"",new Vector2(28,-116),new Vector2(604,234),21); status.supportRichText=false;
            primary=NativeUI.Button(box,"Войти через Telegram",new Vector2(28,-360),new Vector2(420,48),Connect);
            primaryText=primary.GetComponentInChildren<Text>();
            refresh=NativeUI.Button(box,"Обновить",new Vector2(28,-416),new Vector2(190,46),()=>{if(!busy)StartCoroutine(ReadProfile());});
            signout=NativeUI.Button(box,"Выйти",new Vector2(230,-416),new Vector2(190,46),()=>{if(!busy)StartCoroutine(Logout());});
            NativeUI.Button(box,"Закрыть",new Vector2(462,-360),new Vector2(170,48),Hide);
            NativeUI.Text(box,"Выбирай героя в веб-профиле, затем нажми «Обновить».\nВход сохраняется до закрытия приложения, максимум на 12 часов.",new Vector2(28,-477),new Vector2(604,52),16);
            Hide();
        }
        /// <summary>
        /// With a token, Show reloads the profile. Without one, it shows the guest view only when
        /// no pairing is running, so a code already on screen stays visible.
        /// </summary>
        public void Show(){overlay.SetActive(true);Open=true;if(token.Length>0){if(!busy)StartCoroutine(ReadProfile());}else if(secret.Length==0)Guest();}
        public void Hide(){overlay.SetActive(false);Open=false;}
        void Guest()
        {
            status.text="Подключи свой существующий аккаунт через Telegram.\n\nДоступ подтверждает владелец вселенной. Монеты и прогресс загрузятся с сервера.";
            primaryText.text="Начать вход";
            primary.gameObject.SetActive(true);refresh.gameObject.SetActive(false);signout.gameObject.SetActive(false);
        }
        /// <summary>
        /// Once a code exists, pressing again reopens the browser instead of requesting a new code.
        /// </summary>
        void Connect(){if(busy)return;if(!string.IsNullOrEmpty(connectUrl)){Application.OpenURL(connectUrl);return;}StartCoroutine(Begin());}
        IEnumerator Begin()
        {
            busy=true;primary.interactable=false;status.text="Получаем код подключения…";
            // busy is cleared as soon as the response arrives, before it is checked.
            using(var r=Request("/start","{}")){yield return r.SendWebRequest();busy=false;primary.interactable=true;
            if(!Good(r)){Error(r);yield break;}
            var p=JsonUtility.FromJson<Pair>(r.downloadHandler.text);
            // The code goes into a URL; accept only the exact product shape, never display or open unexpected server data.
            if(p==null||!Regex.IsMatch(p.code??"","^[A-F0-9]{10}$")||p.url!=Origin+"/connect?code="+p.code||string.IsNullOrEmpty(p.secret)){status.text="Не удалось начать вход. Повтори.";yield break;}
            // The code stays valid for 900 s (15 minutes) of real time.
            secret=p.secret;code=p.code;connectUrl=p.url;deadline=Time.realtimeSinceStartup+900;primaryText.text="Открыть вход в браузере";
            status.text="Код подключения: "+code+"\n\nОткрой браузер, войди через Telegram и подтверди этот код. После одобрения вернись в приложение.";
            StartCoroutine(Poll());}
        }
        IEnumerator Poll()
        {
            // The loop ends when ResetPair clears the secret or the deadline passes.
            while(secret.Length>0&&Time.realtimeSinceStartup<deadline)
            {
                yield return new WaitForSecondsRealtime(5);
                // While the app is unfocused no request is sent, but the deadline keeps running.
                if(!Application.isFocused)continue;
                using var r=Request("/poll",JsonUtility.ToJson(new PollBody{secret=secret}));yield return r.SendWebRequest();
                // A 410 or 403 ends the pairing; any other failure is retried on the next pass.
                if(r.responseCode==410||r.responseCode==403){ResetPair();Error(r);yield break;}
                if(!Good(r))continue;var p=JsonUtility.FromJson<Pair>(r.downloadHandler.text);
                // 43200 s is 12 hours; yield return runs ReadProfile to completion inside this
                // coroutine.
                if(p.status=="approved"&&!string.IsNullOrEmpty(p.token)){token=p.token;SessionVersion++;tokenExpires=Time.realtimeSinceStartupAsDouble+43200;NativeAvatar.Clear();ResetPair();yield return ReadProfile();yield break;}
            }
            // Reaching this point with the secret still set means the code timed out.
            if(secret.Length>0){ResetPair();status.text="Код истёк. Нажми «Начать вход», чтобы получить новый.";}
        }
        void ResetPair(){secret="";code="";connectUrl="";primaryText.text="Начать вход";}
        IEnumerator ReadProfile()
        {
            if(token.Length==0){Guest();yield break;}
            // The buttons switch to the signed-in layout before the request goes out.
            busy=true;primary.gameObject.SetActive(false);refresh.gameObject.SetActive(true);signout.gameObject.SetActive(true);
            status.text="Загружаем профиль…";
            using(var r=Request("/me")){yield return r.SendWebRequest();busy=false;
            // Only a 401 or 403 drops the session; other errors keep the token.
            if(!Good(r)){if(r.responseCode==401||r.responseCode==403){Invalidate();Guest();}Error(r);yield break;}
            // Never jumble raw account data onto the screen: check it first and
            // show only known fields, otherwise ask to try again.
            Account account=null;
            // A parse failure leaves account null, which the next check handles.
            try{account=JsonUtility.FromJson<Account>(r.downloadHandler.text);}catch{}
            if(account?.profile?.user==null){status.text="Не удалось прочитать профиль. Нажми «Обновить».";yield break;}
            userId=account.profile.user.id;
            // The avatar receives the same expiry as the session.
            NativeAvatar.Apply(account.profile.identity,tokenExpires);
            status.text=Format(account);primary.gameObject.SetActive(false);refresh.gameObject.SetActive(true);signout.gameObject.SetActive(true);}
        }
        public static string Format(Account a)
        {
            var p=a.profile;
            // A missing level shows as 1 and missing lists count as 0. Balances appear only when
            // bankAvailable is true and both housing and bottles are present. N0 adds group
            // separators for the current culture.
            return $"{p.user.handle} · участник № {p.user.number}\nУровень {p.experience?.level??1} · {p.experience?.title}\n{NativeAvatar.Description(p.identity)}\n{(!a.bankAvailable||a.bank?.housing==null||a.bank?.bottles==null?"Банк временно недоступен. Баланс не загружен.":"Fresh Coins: "+a.bank.housing.balance.ToString("N0")+"\nБутылочки: "+a.bank.bottles.balance.ToString("N0")+" · собрано "+a.bank.bottles.earned.ToString("N0"))}\n\nОткрыто мест в городе: {p.world?.city?.visited?.Length??0}"+$" · наград: {p.awards?.Length??0}";
        }
        /// <summary>
        /// The local session is cleared whether or not the logout request succeeds.
        /// </summary>
        IEnumerator Logout(){busy=true;using(var r=Request("/logout","{}"))yield return r.SendWebRequest();busy=false;Invalidate();ResetPair();Guest();}
        public static UnityWebRequest Request(string path,string json=null)
        {
            var r=new UnityWebRequest(Origin+"/api/native"+path,json==null?"GET":"POST");
            // Requests time out after 12 seconds, and a redirect limit of 0 means no redirect is
            // followed.
            r.downloadHandler=new DownloadHandlerBuffer();r.timeout=12;r.redirectLimit=0;
            r.SetRequestHeader("User-Agent","GarritoUniverse/"+Application.version);
            if(json!=null){r.uploadHandler=new UploadHandlerRaw(Encoding.UTF8.GetBytes(json));r.SetRequestHeader("Content-Type","application/json");}
            // An expired token is not sent.
            if(SignedIn)r.SetRequestHeader("Authorization","Bearer "+token);
            return r;
        }
        /// <summary>
        /// Only Result.Success counts, so an HTTP error status fails here as well.
        /// </summary>
        static bool Good(UnityWebRequest r)=>r.result==UnityWebRequest.Result.Success;
        /// <summary>
        /// Messages cover 429, 401 and everything else.
        /// </summary>
        void Error(UnityWebRequest r){status.text=r.responseCode==429?"Слишком много попыток. Повтори вход через 10 минут.":r.responseCode==401?"Сессия истекла или доступ закрыт. Начни вход заново.":"Не удалось подключиться. Проверь интернет и повтори.";}
        /// <summary>
        /// P toggles the overlay; Escape only closes it.
        /// </summary>
        void Update(){if(Input.GetKeyDown(KeyCode.P)){if(Open)Hide();else Show();}if(Open&&Input.GetKeyDown(KeyCode.Escape))Hide();}
        /// <summary>
        /// Open is static and would otherwise stay true after this instance is gone.
        /// </summary>
        void OnDestroy(){Open=false;}
    }
}
