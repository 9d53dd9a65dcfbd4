/*
 * Runs the bank and shop counters: it shows a prompt when the visitor stands near a counter, opens
 * a panel for that counter, and sends confirmed operations to a commerce client. Update finds the
 * nearby counter and handles the keys. Show sets the mode and reloads, and the client's Changed
 * event calls Draw, which rebuilds the choice buttons from the snapshot or, failing that, the
 * catalogue. Every operation goes through Confirm, which parks it in prepared until "Подтвердить"
 * submits it or "Назад" drops it. A change of account session discards the parked operation and
 * redraws.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Garrito.Universe{public sealed class NativeCityCommerce:MonoBehaviour{
 /// <summary>
 /// amount is the bank exchange quantity; Show resets it to 1, and only the preset buttons 1, 5, 10
 /// and 50 change it.
 /// </summary>
 public NativeCity City;public NativeCommerceClient Client{get;private set;}public bool PanelOpen{get{return panel&&panel.activeSelf;}}int amount=1;
 GameObject prompt,panel,body,confirm;Text promptText,title,wallet,message,detail,confirmText;Button open,refresh,login,retry,accept,close;
 /// <summary>
 /// prepared is the operation waiting in the confirm box; lastSession and wasAccountOpen let Update
 /// notice a new sign-in session and the account panel closing.
 /// </summary>
 NativeAccount account;string nearby,mode;NativeCommerceClient.Pending prepared;int lastSession;bool wasAccountOpen;
 /// <summary>
 /// Distances are measured on the XZ plane only, and the bank is checked first; for example (-19.7,
 /// y, 14) is 1 unit from the bank point at z=13, so it returns "bank". Store points need to be
 /// within 2.8 units.
 /// </summary>
 public static string CounterAt(Vector3 p){foreach(float z in new[]{13,16,19})if(Vector2.Distance(new Vector2(p.x,p.z),new Vector2(-19.7f,z))<2.2f)return"bank";
 foreach(var s in new[]{("atelier",3f),("pulse",9f),("volt",15f)})if(Vector2.Distance(new Vector2(p.x,p.z),new Vector2(26.7f,s.Item2))<2.8f)return s.Item1;return null;}
 /// <summary>
 /// Draw is subscribed to Client.Changed, so every change in client state rebuilds the open panel.
 /// </summary>
 void Start(){Client=gameObject.AddComponent<NativeCommerceClient>();Client.Changed+=Draw;lastSession=NativeAccount.SessionVersion;var c=NativeUI.Canvas(transform);c.sortingOrder=50;var content=NativeUI.Content(c);
 var n=NativeUI.Panel(content,new Vector2(18,76),new Vector2(430,112),Vector2.zero,null);prompt=n.gameObject;promptText=NativeUI.Text(n,"",new Vector2(16,-10),new Vector2(395,30),21);open=NativeUI.Button(n,"E · Открыть",new Vector2(12,-51),new Vector2(406,48),()=>Show(nearby));prompt.SetActive(false);
 var p=NativeUI.Panel(content,Vector2.zero,new Vector2(4000,2400),new Vector2(.5f,.5f),new Color(.01f,.02f,.04f,.83f));panel=p.gameObject;var a=NativeUI.Panel(p,Vector2.zero,new Vector2(704,600),new Vector2(.5f,.5f),new Color(.025f,.065f,.09f,.98f));
 title=NativeUI.Text(a,"",new Vector2(24,-18),new Vector2(535,36),25);title.supportRichText=false;close=NativeUI.Button(a,"Закрыть",new Vector2(542,-12),new Vector2(146,44),Close);
 wallet=NativeUI.Text(a,"",new Vector2(24,-64),new Vector2(655,46),19);wallet.supportRichText=false;body=new GameObject("Commerce choices",typeof(RectTransform));body.transform.SetParent(a,false);var rb=(RectTransform)body.transform;rb.pivot=rb.anchorMin=rb.anchorMax=new Vector2(0,1);rb.anchoredPosition=new Vector2(24,-122);rb.sizeDelta=new Vector2(656,280);
 detail=NativeUI.Text(a,"",new Vector2(24,-365),new Vector2(652,50),17);detail.supportRichText=false;message=NativeUI.Text(a,"",new Vector2(24,-425),new Vector2(652,60),17);message.supportRichText=false;
 refresh=NativeUI.Button(a,"Обновить · R",new Vector2(24,-498),new Vector2(180,46),()=>Client.Reload());login=NativeUI.Button(a,"Мой аккаунт · P",new Vector2(212,-498),new Vector2(210,46),()=>account.Show());
 retry=NativeUI.Button(a,"Повторить операцию",new Vector2(430,-498),new Vector2(250,46),PrepareRetry);
 NativeUI.Text(a,"Виртуальные товары за Fresh Coins. Купленное хранится в коллекции.\nНошение вещей и использование техники — отдельный этап.",new Vector2(24,-553),new Vector2(652,39),14);
 var c2=NativeUI.Panel(a,new Vector2(352,-272),new Vector2(660,246),new Vector2(0,1),new Color(.08f,.13f,.17f,1));c2.pivot=new Vector2(.5f,.5f);confirm=c2.gameObject;confirmText=NativeUI.Text(c2,"",new Vector2(22,-20),new Vector2(614,124),21);confirmText.supportRichText=false;
 // The confirm handler clears prepared and hides the box before calling Submit, so the confirm box
 // does not keep a reference to the submitted operation.
 accept=NativeUI.Button(c2,"Подтвердить",new Vector2(22,-168),new Vector2(296,50),()=>{var q=prepared;prepared=null;confirm.SetActive(false);Client.Submit(q);});NativeUI.Button(c2,"Назад",new Vector2(330,-168),new Vector2(306,50),()=>{prepared=null;confirm.SetActive(false);});
 confirm.SetActive(false);panel.SetActive(false);account=gameObject.AddComponent<NativeAccount>();account.Build(content,false);}
 /// <summary>
 /// A null mode, or a call before Start has created the client, is ignored. Draw runs first with
 /// the cached state, and Reload then fetches fresh data.
 /// </summary>
 public void Show(string value){if(value==null||Client==null)return;mode=value;prepared=null;amount=1;confirm.SetActive(false);panel.SetActive(true);Draw();Client.Reload();}
 /// <summary>
 /// Closing is refused while the client is busy, so the panel stays up until an operation finishes.
 /// </summary>
 public void Close(){if(Client!=null&&Client.Busy)return;prepared=null;confirm.SetActive(false);panel.SetActive(false);}
 /// <summary>
 /// The unresolved operation is re-offered as it is, not prepared again; its text says the saved
 /// number keeps a repeat from charging twice.
 /// </summary>
 public void PrepareRetry(){var p=Client.Unresolved;if(p==null||Client.Busy)return;Confirm(p,"Повторить неподтверждённую операцию?\nНомер сохранён, повтор не спишет средства второй раз.");}
 void Confirm(NativeCommerceClient.Pending p,string text){if(p==null||Client.Busy)return;prepared=p;confirmText.text=text;confirm.SetActive(true);}
 /// <summary>
 /// Old children are deactivated as well as destroyed, because Destroy only takes effect at the end
 /// of the frame.
 /// </summary>
 void Draw(){if(!panel||Client==null)return;foreach(Transform child in body.transform){var o=child.gameObject;o.SetActive(false);Destroy(o);}
  // valid gates every operation button: signed in, fresh data, a snapshot for the current user,
  // not busy, and no unresolved operation.
  var state=Client.Snapshot;bool signed=NativeAccount.SignedIn;bool hasRetry=Client.Unresolved!=null;bool valid=signed&&Client.Fresh&&state?.accountId==NativeAccount.UserId&&!Client.Busy&&!hasRetry;
  title.text=mode=="bank"?"FRESH BANK · ЛИЧНЫЙ СЧЁТ":StoreName(mode)+" · КАССА";
  wallet.text=state?.housing==null?"Личный баланс появится после входа в аккаунт.":string.Format("{0} · {1:N0} Fresh Coins · {2:N0} бутылочек",state.handle,state.housing.balance,state.bottles.balance)+(Client.Fresh?"":"\nПоследние данные — требуется обновление");
  // The retry button shows only while an unresolved operation exists.
  message.text=Client.Message;refresh.interactable=signed&&!Client.Busy;login.interactable=!Client.Busy;retry.gameObject.SetActive(hasRetry);retry.interactable=!Client.Busy;close.interactable=!Client.Busy;
  if(mode=="bank"){
   NativeUI.Text(body.transform,"1 бутылочка = "+(state?.exchangeRate??Client.Catalogue.exchangeRate)+" Fresh Coins",new Vector2(0,0),new Vector2(652,38),23);
   // Picking a preset redraws so that the bullet moves to it. The presets are locked while busy or
   // while a retry is pending.
   for(int i=0;i<4;i++){int choice=new[]{1,5,10,50}[i];var b=NativeUI.Button(body.transform,(amount==choice?"• ":"")+choice+" шт.",new Vector2(i*165,-49),new Vector2(157,44),()=>{amount=choice;Draw();});b.interactable=!Client.Busy&&!hasRetry;}
   // Without a snapshot the shown coin total uses the catalogue's rate, as the header above does.
   var exchange=NativeUI.Button(body.transform,string.Format("Обменять {0} → {1:N0} монет",amount,amount*(state?.exchangeRate??Client.Catalogue.exchangeRate)),new Vector2(0,-106),new Vector2(652,50),()=>Confirm(Client.Prepare("bank-exchange",amount,null),string.Format("Обменять {0} бутылочек?\nТы получишь {1:N0} Fresh Coins.\nБутылочки будут списаны с личного счёта.",amount,amount*(state?.exchangeRate??Client.Catalogue.exchangeRate))));
   // Enabled only when valid and the bottle balance covers amount; for example, with a rate of 100
   // and amount 5 the label reads 5 → 500 and the check needs at least 5 bottles.
   exchange.interactable=valid&&state.bottles.balance>=amount;
   // The welcome grant is offered only while the snapshot has housing data that is not yet
   // claimed; it is prepared with amount 0 and no product.
   if(state?.housing!=null&&!state.housing.claimed){var welcome=NativeUI.Button(body.transform,"Получить стартовые 25 000 монет",new Vector2(0,-171),new Vector2(652,48),()=>Confirm(Client.Prepare("welcome",0,null),"Получить стартовые Fresh Coins?\nНачисление доступно один раз на аккаунт.\nРанее полученные монеты повторно не начисляются."));welcome.interactable=valid;}
   detail.text="Здесь используются твои банковские бутылочки.\nДемонстрационный счётчик фестиваля не обменивается.";
  }else{
   var products=state?.products??Client.Catalogue.products;int row=0;
   // Only products whose store equals the current mode are listed, one every 74 units down, so the
   // third match sits at -148. Buying needs valid, not owned, and a coin balance of at least the
   // price.
   foreach(var item in products){if(item.store!=mode)continue;bool owned=Client.Owns(item.id);var b=NativeUI.Button(body.transform,item.title+"\n"+(owned?"В твоей коллекции":string.Format("{0:N0} Fresh Coins",item.price)),new Vector2(0,-(row++)*74),new Vector2(652,66),()=>{detail.text=item.description;Confirm(Client.Prepare("shop-buy",0,item.id),item.title+string.Format("\nСтоимость: {0:N0} Fresh Coins.\nТовар появится в твоей коллекции.",item.price));});b.interactable=valid&&!owned&&state.housing.balance>=item.price;}
   detail.text="Выбери товар и подтверди покупку.\nУже купленные предметы доступны в общей коллекции браузера и приложения.";
  }
  if(!signed)message.text="Для обмена и покупок открой «Мой аккаунт» и войди через Telegram.";
  // This runs after the sign-in message, so a pending retry message wins when both apply.
  if(hasRetry&&!Client.Busy)message.text="Есть неподтверждённая операция. Нажми «Повторить операцию».";
 }
 /// <summary>
 /// Unknown store ids fall back to a generic shop title.
 /// </summary>
 string StoreName(string id){foreach(var s in Client.Catalogue.stores)if(s.id==id)return s.name;return"МАГАЗИН";}
 void Update(){if(!City||!City.Ready||!prompt||Client==null)return;
  // A counter counts only when its district ("bank", or "mall" for every store) is loaded. The
  // prompt also hides while any other panel or the menu is open.
  nearby=CounterAt(City.Visitor.transform.position);if(nearby!=null&&!City.IsDistrictLoaded(nearby=="bank"?"bank":"mall"))nearby=null;prompt.SetActive(nearby!=null&&!PanelOpen&&!NativeAccount.Open&&!City.MenuOpen&&(!City.Crowd||!City.Crowd.PanelOpen)&&(!City.Music||!City.Music.PanelOpen));
  if(prompt.activeSelf){promptText.text=nearby=="bank"?"Сотрудник Fresh Bank":StoreName(nearby)+" · продавец";if(Input.GetKeyDown(KeyCode.E))Show(nearby);}
  // R and Escape act only while this panel is open and the account panel is closed.
  if(PanelOpen&&!NativeAccount.Open){if(Input.GetKeyDown(KeyCode.R))Client.Reload();if(Input.GetKeyDown(KeyCode.Escape))Close();}
  if(lastSession!=NativeAccount.SessionVersion){lastSession=NativeAccount.SessionVersion;prepared=null;confirm.SetActive(false);Draw();}
  // Reloads once, on the frame the account panel closes while this panel is open, so the view
  // picks up a new sign-in.
  if(wasAccountOpen&&!NativeAccount.Open&&PanelOpen)Client.Reload();wasAccountOpen=NativeAccount.Open;}
}}
