/*
 * Builds and drives the single space scene where every catalog planet and the transit routes can
 * be browsed. Start runs as a coroutine: it sets up lighting and the camera, builds the desktop or
 * mobile UI, then loads each planet one after another, using a prefab from Resources or primitive
 * fallback geometry. It then builds the routes and sets ready. Every frame, Update turns keyboard,
 * mouse or touch input into target focus, yaw, pitch and distance values, and the camera eases
 * toward them. Selecting a planet fills the shared card, hides the routes and computes a framing,
 * and Overview reverses that.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Garrito.Universe {
 // Единая вселенная: все планеты и межмировые маршруты видны в открытом космосе.
 // Камера: левая кнопка — орбита, правая/средняя — панорамирование, колесо — масштаб.
 public sealed class UniverseHub : MonoBehaviour {
  /// <summary>
  /// worlds parents every planet root and the routes object, so scene objects created here share
  /// one hierarchy.
  /// </summary>
  NativeCatalog catalog; Camera cameraView; Transform worlds;
  /// <summary>
  /// The overview framing: FocusSelected also measures each planet's offset from this point to pick
  /// the yaw and pitch.
  /// </summary>
  static readonly Vector3 OverviewFocus = new Vector3(-1,3,-4);
  const float OverviewDistance = 112;
  /// <summary>
  /// Each camera value comes in a pair. Input writes only the target* fields, and Update eases the
  /// live fields toward them, so every jump in input shows up as a smooth move.
  /// </summary>
  Vector3 focus=OverviewFocus, targetFocus=OverviewFocus; float yaw=-32, pitch=25, distance=OverviewDistance, targetYaw=-32, targetPitch=25, targetDistance=OverviewDistance;
  /// <summary>
  /// models is filled in catalog order, so models[i] is the root for catalog.planets[i]. pulses
  /// holds only the materials of emerging fallback planets, which Update animates.
  /// </summary>
  readonly List<Transform> models=new List<Transform>(); readonly List<Material> pulses=new List<Material>(); GameObject routesView;
  Text title, detail, progress, entryText, novaAnswer; InputField novaQuestion; GameObject directory, planetCard;
  NativeNovaClient nova;
  /// <summary>
  /// LoadedPlanets counts finished planet roots during Start and doubles as the next planet's
  /// index. Selected indexes catalog.planets.
  /// </summary>
  public int LoadedPlanets{get;private set;} public int Selected{get;private set;}
  /// <summary>
  /// press and pressed track a left-button orbit or click. lastMouse is the previous cursor
  /// position for panning. ready stays false until Start completes.
  /// </summary>
  Vector2 press, lastMouse; bool pressed, ready;
  Material baseMaterial;
  /// <summary>
  /// touchStart is where the tracked world finger went down. pinched marks that two fingers were
  /// used since then, so lifting the last finger does not count as a tap.
  /// </summary>
  Vector2 touchStart; bool pinched; bool panning;
  /// <summary>
  /// Finger ids that began over UI. They are ignored for camera control until they end.
  /// </summary>
  readonly HashSet<int> uiTouches = new HashSet<int>();
  /// <summary>
  /// Id of the single finger that currently orbits, or -1 when none is tracked.
  /// </summary>
  int worldFinger = -1;
  /// <summary>
  /// Runs as a coroutine, so planets appear one per loop iteration while the progress text counts
  /// up. Update early-outs until cameraView exists.
  /// </summary>
  IEnumerator Start(){
    Application.targetFrameRate=NativeDevice.Mobile?30:60;
    // Unity emits synthetic mouse-button events for touches. Keep the mouse and touch
    // paths separate so one finger never becomes a second "first touch", and the later
    // device-branch checks cannot again misclassify mobile input as a mouse drag.
    Input.simulateMouseWithTouches=false;
    // Vertical sync can cap the runtime at the current display refresh rate.
    // Mobile keeps a focused 30 fps target for its CPU/GPU budget.
    QualitySettings.vSyncCount=0;
    // Flat ambient plus one directional light lights the fallback spheres evenly from every side
    // of the overview.
    RenderSettings.fog=false; RenderSettings.ambientLight=new Color(.38f,.40f,.55f);
    RenderSettings.ambientMode=UnityEngine.Rendering.AmbientMode.Flat;
    var starLight=new GameObject("Warm starlight").AddComponent<Light>();
    starLight.type=LightType.Directional; starLight.intensity=2.5f;
    starLight.color=new Color(1,.91f,.80f); starLight.transform.rotation=Quaternion.Euler(32,-40,0);
    // The MainCamera tag makes this camera the one Camera.main returns.
    cameraView=new GameObject("Universe camera").AddComponent<Camera>();
    cameraView.tag="MainCamera";
    // Mobile gets a wider field of view. Pan and FocusSelected read fieldOfView, so their results
    // scale with it.
    cameraView.fieldOfView=NativeDevice.Mobile?64:43; cameraView.farClipPlane=600;
    cameraView.backgroundColor=new Color(.014f,.02f,.045f);
    cameraView.clearFlags=CameraClearFlags.SolidColor; cameraView.gameObject.AddComponent<AudioListener>();
    // Shared template material. Glow copies it for each fallback part, and the transit network
    // also uses it.
    baseMaterial=Resources.Load<Material>("PilotSurface");
    catalog=NativeCatalog.Read(); worlds=new GameObject("Planets").transform;
    BuildUI();
    gameObject.AddComponent<UniverseAtmosphere>();
    UniverseAtmosphere.Grade(cameraView,true);
    // Each root takes its catalog index as its PlanetTarget.Index, and a click or tap maps back
    // through that index.
    foreach(var p in catalog.planets) {
     int index=LoadedPlanets;
     var root=new GameObject(p.id).transform; root.SetParent(worlds); root.position=p.position;
     // A displayScale of zero or below means no override, so the root keeps unit scale.
     root.localScale=Vector3.one*(p.displayScale>0?p.displayScale:1);
     var target=root.gameObject.AddComponent<PlanetTarget>(); target.Index=index;
     // The collider is larger than the planet radius by 1.1 so clicks near the edge still land.
     // Fallback primitives drop their own colliders, so this sphere is what raycasts hit.
     var hit=root.gameObject.AddComponent<SphereCollider>(); hit.radius=p.radius+1.1f;
     // Comparison with an empty resource string raises the collider by 0.8 only for planets that
     // name a prefab.
     hit.center=new Vector3(0,p.resource==""?0:.8f,0);
     bool hasAuthoredModel=false;
     if(!string.IsNullOrEmpty(p.resource)) {
      // Waits for this planet's asset before moving on, so prefabs load one at a time.
      var load=Resources.LoadAsync<GameObject>(p.resource); yield return load;
      // If the resource is missing, load.asset is null and the planet falls back to primitive
      // geometry.
      if(load.asset) { Instantiate((GameObject)load.asset,root,false); hasAuthoredModel=true; }
      else Fallback(root,p);
     } else Fallback(root,p);
     // HasAuthoredModel tells the effects component whether a prefab or fallback geometry was
     // built.
     var effect=root.gameObject.AddComponent<NativePlanetEffects>();
     effect.PlanetId=p.id;
     effect.Emerging=p.emerging;
     effect.HasAuthoredModel=hasAuthoredModel;
     effect.Radius=p.radius;
     if(p.id=="cinema") root.gameObject.AddComponent<NativeCinemaLoop>();
     // With 9 planets, progress reads "1 / 9 …" after the first and "9 / 9 …" once loading is
     // done.
     models.Add(root); LoadedPlanets++; progress.text=LoadedPlanets+" / "+catalog.planets.Length+" миров · Garrito Universe";
    }
    routesView=new GameObject("Transit routes"); routesView.transform.SetParent(worlds,false);
    // Routes are built only after every planet root exists.
    NativeTransitNetwork.Build(routesView.transform,catalog,baseMaterial,NativeDevice.Mobile);
    // Selected starts at the "city" index, or -1 if there is none, unless a card was opened while
    // loading. ready is also set here, so keyboard selection and Nova requests wait until loading
    // is finished.
    ready=true; if(!planetCard.activeSelf) Selected=System.Array.FindIndex(catalog.planets,p=>p.id=="city");
  }
  /// <summary>
  /// Each branch assigns the progress, directory and planet card fields. Start writes to progress
  /// during loading, so BuildUI must run before the planet loop.
  /// </summary>
  void BuildUI() {
   // Keep action and information layers separate: mobile uses a letterboxed scroll container,
   // while desktop retains the existing fixed-size panels.
   if(NativeDevice.Mobile){BuildMobileUI();return;}
   // Desktop layout uses fixed pixel panels anchored to screen corners.
   var canvas=NativeUI.Canvas(transform);
   var top=NativeUI.Panel(canvas.transform,new Vector2(24,-24),new Vector2(470,85),new Vector2(0,1));
   NativeUI.Text(top,"GARRITO UNIVERSE",new Vector2(20,-10),new Vector2(440,34),26);
   progress=NativeUI.Text(top,"Поднимаем миры…",new Vector2(20,-49),new Vector2(440,25),15);
   var controls=NativeUI.Panel(canvas.transform,new Vector2(-24,-24),new Vector2(390,58),new Vector2(1,1));
   NativeUI.Button(controls,"Все миры · Tab",new Vector2(8,-7),new Vector2(185,44),()=>directory.SetActive(!directory.activeSelf));
   NativeUI.Button(controls,"Весь экран · F11",new Vector2(199,-7),new Vector2(183,44),ToggleScreen);
   gameObject.AddComponent<NativeDesktopUpdater>().Build(canvas.transform);
   BuildPlanetCard(canvas.transform,false);
   var help=NativeUI.Panel(canvas.transform,new Vector2(24,24),new Vector2(1160,42),new Vector2(0,0));
   NativeUI.Text(help,"Левая кнопка — вращать  ·  Правая/средняя — двигать миры  ·  Колесо — масштаб  ·  Щелчок — выбрать планету  ·  R — общий вид",new Vector2(14,-9),new Vector2(1132,26),15);
   // Scroll content height is 36 px per planet plus 20 padding. For 9 planets that is 344,
   // matching the button spacing below.
   var scroll=NativeUI.ScrollPanel(canvas.transform,new Vector2(24,-122),new Vector2(310,700),catalog.planets.Length*36+20,new Vector2(0,1));
   directory=scroll.parent.gameObject;
   // n copies i, so each lambda selects its own planet rather than the loop's final value.
   for(int i=0;i<catalog.planets.Length;i++){int n=i;NativeUI.Button(scroll,catalog.planets[i].title,new Vector2(10,-10-i*36),new Vector2(290,32),()=>{Select(n);directory.SetActive(false);});}
   directory.SetActive(false);
   gameObject.AddComponent<NativeAccount>().Build(canvas.transform,true);
  }
  /// <summary>
  /// Mobile puts everything inside one letterboxed content container, with larger 48-pixel buttons
  /// on a 52-pixel pitch.
  /// </summary>
  void BuildMobileUI() {
    var content=NativeUI.Content(NativeUI.Canvas(transform));
    var top=NativeUI.Panel(content,new Vector2(14,-12),new Vector2(340,72),new Vector2(0,1));
    NativeUI.Text(top,"GARRITO UNIVERSE",new Vector2(14,-8),new Vector2(310,30),23);
    progress=NativeUI.Text(top,"Поднимаем миры…",new Vector2(14,-42),new Vector2(310,24),16);
    var controls=NativeUI.Panel(content,new Vector2(-14,-12),new Vector2(320,60),new Vector2(1,1));
    NativeUI.Button(controls,"Все миры",new Vector2(6,-6),new Vector2(152,48),()=>directory.SetActive(!directory.activeSelf));
    NativeUI.Button(controls,"Общий вид",new Vector2(164,-6),new Vector2(150,48),Overview);
    BuildPlanetCard(content,true);
    // 52 px per planet plus 12 padding, matching the button rows below.
    var scroll=NativeUI.ScrollPanel(content,new Vector2(14,-96),new Vector2(340,520),catalog.planets.Length*52+12,new Vector2(0,1));
    directory=scroll.parent.gameObject;
    for(int i=0;i<catalog.planets.Length;i++){int n=i;NativeUI.Button(scroll,catalog.planets[i].title,new Vector2(8,-6-i*52),new Vector2(324,48),()=>{Select(n);directory.SetActive(false);});}
    directory.SetActive(false);
    gameObject.AddComponent<NativeAccount>().Build(content,true);
    NativeUI.Text(content,"Один палец — вращать · Два пальца — двигать и приближать\nНажми на планету, чтобы открыть карточку",new Vector2(24,-642),new Vector2(650,54),16);
  }
  /// <summary>
  /// Builds one card shared by all planets. Select rewrites its texts, and it stays hidden until a
  /// planet is selected.
  /// </summary>
  void BuildPlanetCard(Transform parent,bool mobile) {
    float width=mobile?370:430, height=mobile?552:570, margin=mobile?16:24;
    var card=NativeUI.Panel(parent,new Vector2(mobile?-14:-24,mobile?-82:-98),new Vector2(width,height),new Vector2(1,1),new Color(.035f,.025f,.085f,.96f));
    planetCard=card.gameObject;
    NativeUI.Text(card,"GARRITO UNIVERSE · ПЛАНЕТА",new Vector2(margin,-18),new Vector2(width-90,22),13).color=new Color(.76f,.65f,1);
    title=NativeUI.Text(card,"",new Vector2(margin,-46),new Vector2(width-92,44),mobile?23:27);
    // The close button calls Overview, so closing the card also returns the camera to the wide
    // view.
    NativeUI.Button(card,"×",new Vector2(width-59,-15),new Vector2(42,40),Overview).GetComponentInChildren<Text>().alignment=TextAnchor.MiddleCenter;
    detail=NativeUI.Text(card,"",new Vector2(margin,-101),new Vector2(width-2*margin,133),mobile?15:17);
    detail.verticalOverflow=VerticalWrapMode.Truncate;
    detail.resizeTextForBestFit=true; detail.resizeTextMinSize=14; detail.resizeTextMaxSize=mobile?15:17;
    entryText=NativeUI.Button(card,"Открыть",new Vector2(margin,-243),new Vector2(width-2*margin,45),OpenSelected).GetComponentInChildren<Text>();
    NativeUI.Text(card,"NOVA · ПОМОЩНИК ПО МИРАМ",new Vector2(margin,-303),new Vector2(width-2*margin,24),14).color=new Color(.76f,.65f,1);
    // Fixed 620-pixel scroll content holds long Nova answers. The answer text is 604 high inside
    // it.
    var answerScroll=NativeUI.ScrollPanel(card,new Vector2(margin,-330),new Vector2(width-2*margin,103),620,new Vector2(0,1));
    novaAnswer=NativeUI.Text(answerScroll,"Нажми «Расскажи», чтобы Nova объяснила, что здесь есть.",new Vector2(9,-8),new Vector2(width-2*margin-18,604),mobile?15:16);
    NativeUI.Button(card,"Nova · расскажи",new Vector2(margin,-441),new Vector2(185,42),()=>AskNova(true));
    novaQuestion=CreateQuestion(card,new Vector2(margin,-493),new Vector2(width-2*margin-88,42));
    NativeUI.Button(card,"Спросить",new Vector2(width-margin-82,-493),new Vector2(82,42),()=>AskNova(false)).GetComponentInChildren<Text>().fontSize=14;
    // One Nova client for the whole hub, parented here. Select, Overview and AskNova each reuse
    // it.
    nova=new GameObject("Native Nova text client").AddComponent<NativeNovaClient>();
    nova.transform.SetParent(transform,false);
    // Answers that arrive after the card was closed are dropped instead of written into a hidden
    // card.
    nova.OnAnswer=answer=>{if(novaAnswer&&planetCard.activeSelf) novaAnswer.text=answer;};
    planetCard.SetActive(false);
  }
  /// <summary>
  /// Builds an InputField by hand: the panel carries the field, with a text and a placeholder child
  /// inset 11 px.
  /// </summary>
  static InputField CreateQuestion(Transform parent,Vector2 pos,Vector2 size) {
    var rect=NativeUI.Panel(parent,pos,size,new Vector2(0,1),new Color(.11f,.1f,.2f,.97f));
    var field=rect.gameObject.AddComponent<InputField>();
    var text=NativeUI.Text(rect,"",new Vector2(11,-8),new Vector2(size.x-22,size.y-10),16);
    text.raycastTarget=true;
    text.alignment=TextAnchor.MiddleLeft;
    field.textComponent=text;
    var placeholder=NativeUI.Text(rect,"Свой вопрос о планете…",new Vector2(11,-8),new Vector2(size.x-22,size.y-10),15);
    placeholder.color=new Color(.6f,.58f,.68f); placeholder.alignment=TextAnchor.MiddleLeft;
    // Single line with a 300-character cap. AskNova trims the text before sending it.
    field.placeholder=placeholder; field.lineType=InputField.LineType.SingleLine; field.characterLimit=300;
    return field;
  }
  // Stable overview = every world plus every route on-screen together.
  public void Overview(){targetFocus=OverviewFocus;targetDistance=OverviewDistance;targetYaw=-32;targetPitch=25;planetCard.SetActive(false);if(routesView)routesView.SetActive(true);nova?.Stop();}
  /// <summary>
  /// Converts a pixel drag into world motion at the target distance, so content under the cursor
  /// roughly follows it.
  /// </summary>
  void Pan(Vector2 pixels) {
    // Screen-plane pan uses the current camera world axes.
    float scale=2f*targetDistance*Mathf.Tan(cameraView.fieldOfView*.5f*Mathf.Deg2Rad)/Screen.height;
    // World units per pixel equal the visible frustum height divided by screen height. At distance
    // 112, FOV 43 and 1080 px, that is 2·112·tan(21.5°)/1080, about 0.082 units per pixel.
    targetFocus-=(cameraView.transform.right*pixels.x+cameraView.transform.up*pixels.y)*scale;
    // The focus is kept inside a box of ±95 on x and z and ±65 on y, so panning cannot leave the
    // universe.
    targetFocus.x=Mathf.Clamp(targetFocus.x,-95,95);
    targetFocus.y=Mathf.Clamp(targetFocus.y,-65,65);
    targetFocus.z=Mathf.Clamp(targetFocus.z,-95,95);
  }
  /// <summary>
  /// Called from Update only on mobile. Zoom, pan and orbit all write target values.
  /// </summary>
  void TouchInput() {
    // Mobile gestures: one world finger rotates, two fingers pinch/pan,
    // direct planet tap opens; UI raycasts consume only their own fingers.
    foreach(var t in Input.touches) if(t.phase==TouchPhase.Began && EventSystem.current && EventSystem.current.IsPointerOverGameObject(t.fingerId)) uiTouches.Add(t.fingerId);
    var world=new List<Touch>();
    // Ended and canceled touches are left out, so a finger lifting this frame no longer counts
    // toward the two-finger gesture.
    foreach(var t in Input.touches) if(!uiTouches.Contains(t.fingerId)&&t.phase!=TouchPhase.Ended&&t.phase!=TouchPhase.Canceled) world.Add(t);
    if(world.Count>=2) {
     var a=world[0]; var b=world[1];
     // Finger spread now and one frame earlier, found by subtracting each finger's deltaPosition.
     float distance=Vector2.Distance(a.position,b.position), previous=Vector2.Distance(a.position-a.deltaPosition,b.position-b.deltaPosition);
     // Spreading from 200 to 250 px scales 112 to 112·200/250 = 89.6. The >10 px guard avoids
     // dividing by a near-zero spread. The result is clamped to 13..145.
     if(distance>10&&previous>10)targetDistance=Mathf.Clamp(targetDistance*previous/distance,13,145);
     // Pans by the fingers' average motion and drops any single-finger orbit, so a pinch never
     // ends as a tap.
     Pan((a.deltaPosition+b.deltaPosition)*.5f); pinched=true; worldFinger=-1;
    } else foreach(var t in Input.touches) if(!uiTouches.Contains(t.fingerId)){
     // A newly touching world finger takes over orbiting and clears the pinch flag.
     if(t.phase==TouchPhase.Began){worldFinger=t.fingerId;touchStart=t.position;pinched=false;}
     if(t.fingerId==worldFinger){
      // A drag the height of the screen turns the view by 120°. Pitch stays within 5..78° so the
      // camera never flips over the top.
      if(t.phase==TouchPhase.Moved){targetYaw+=t.deltaPosition.x*120/Screen.height;targetPitch=Mathf.Clamp(targetPitch-t.deltaPosition.y*120/Screen.height,5,78);}
      // A tap counts only if the finger moved less than 2.5% of screen height (27 px at 1080) and
      // no pinch happened. The ray reaches at most 250 units.
      if(t.phase==TouchPhase.Ended){if(!pinched&&Vector2.Distance(t.position,touchStart)<Screen.height*.025f&&Physics.Raycast(cameraView.ScreenPointToRay(t.position),out RaycastHit hit,250)){var target=hit.collider.GetComponentInParent<PlanetTarget>();if(target)Select(target.Index);}worldFinger=-1;}
      if(t.phase==TouchPhase.Canceled) worldFinger=-1;
     }
    }
    // UI fingers are released only after this frame's processing, so their Ended event cannot
    // start a world tap.
    foreach(var t in Input.touches) if(t.phase==TouchPhase.Ended||t.phase==TouchPhase.Canceled) uiTouches.Remove(t.fingerId);
  }
  /// <summary>
  /// Out-of-range indices are ignored, so -1 from a missing "city" never opens the card.
  /// </summary>
  public void Select(int index) {
   if(index<0||index>=catalog.planets.Length)return; Selected=index; var planet=catalog.planets[index];
   title.text=planet.title; detail.text=PlanetDescription(planet);
   // Known ids get a label for their destination scene, and any other id gets a zoom label.
   // Desktop adds the Enter hint.
   entryText.text=(planet.id=="city"?"Войти в Нова Сити":planet.id=="cinema"?"Войти в кинотеатр":planet.id=="business"?"Войти в медиацентр":planet.id=="family"?"Войти в демо-планету":planet.id=="fame"?"Войти на Fame":"Приблизить планету")+(NativeDevice.Mobile?"":" · Enter");
   nova?.Stop();
   novaAnswer.text="Nova готова рассказать о «"+planet.title+"». Нажми «Расскажи» или задай свой вопрос.";
   // Routes are hidden while a card is open, and Overview shows them again.
   novaQuestion.text=""; planetCard.SetActive(true);if(routesView)routesView.SetActive(false);
   FocusSelected();
  }
  /// <summary>
  /// Shared by the card and by Nova's context. Ids with no custom text fall back to the catalog
  /// description plus a fixed suffix.
  /// </summary>
  static string PlanetDescription(NativePlanet planet) {
   switch(planet.id) {
    case "city": return "Нова Сити — прогулка по городским локациям: банк, торговый центр, салон, фудкорт, Palm Reserve и отель Aurelia. В Unity доступны отдельные входы и активности.";
    case "cinema": return "Орбитальный кинотеатр GARRITO: четыре истории, выбор фильма и просмотр в зале со звуком. Это действующая часть нативного прототипа.";
    case "business": return "Продюсерский медиацентр с павильоном Upgrade, утренним шоу, режиссёрской и эфирной. Сейчас здесь демонстрационная съёмка и NPC-сотрудники.";
    case "family": return "Семейная демо-планета: четыре прогулочные зоны и две мини-игры. Детских аккаунтов, чата и общего присутствия здесь пока нет.";
    case "fame": return "Fame — мир цифровых авторов: глобус 16 рынков, 48 персонажей, студия автора и лаборатория GARRITO. Публикации и охваты пока показаны как концепция.";
    case "music": return "Музыкальный мир Barry the Whale и атмосфера совместного творчества. Планету можно рассматривать в 3D; её игровые функции переносятся в Unity поэтапно.";
    case "sport": return "Мир движения и спортивных историй: бег, футбол и баскетбол. Сейчас это обзорная планета; игровые активности ещё в разработке.";
    case "knowledge": return "Планета знаний и университетских городов. В общем обзоре видна 3D-планета; учебные пространства ещё переносятся в приложение.";
    case "travel": return "Острова, горы и города будущих путешествий. Пока доступен обзор планеты, а маршруты и активности находятся в разработке.";
    default: return planet.description+". Сейчас в Unity доступен обзор планеты; её внутренние активности добавляются поэтапно.";
   }
  }
  /// <summary>
  /// introduction sends a fixed overview prompt. Otherwise the typed question is used.
  /// </summary>
  void AskNova(bool introduction) {
   if(!ready||!planetCard.activeSelf)return; var planet=catalog.planets[Selected];
   string question=introduction?"Расскажи кратко, что это за планета, что здесь уже доступно в Unity и что только планируется.":novaQuestion.text.Trim();
   // Checks run in order: empty question, then sign-in, and only then a request, so the typed text
   // is kept when either check stops.
   if(question.Length==0){novaAnswer.text="Напиши вопрос о планете или нажми «Nova · расскажи».";return;}
   if(!NativeAccount.SignedIn){novaAnswer.text="Для разговора с Nova открой «Мой аккаунт» и войди через Telegram. Доступ подтверждает владелец вселенной.";return;}
   novaAnswer.text="Nova изучает «"+planet.title+"»…"; novaQuestion.text="";
   nova.Ask(planet.title,PlanetDescription(planet),question);
  }
  /// <summary>
  /// Ignored before loading ends, while a navigation is already in progress, or with no card open.
  /// </summary>
  public void OpenSelected() {
   if(!ready||NativeNavigation.Busy||!planetCard.activeSelf)return;
   if(catalog.planets[Selected].id=="city"){NativeNavigation.CityEntry="square";NativeNavigation.Go("NativeCity");return;}
   if(catalog.planets[Selected].id=="cinema"){NativeNavigation.Go("NativeCinema");return;}
   if(catalog.planets[Selected].id=="business"){NativeNavigation.Go("NativeBusiness");return;}
   if(catalog.planets[Selected].id=="family"){NativeNavigation.Go("NativeFamily");return;}
   if(catalog.planets[Selected].id=="fame"){NativeNavigation.Go("NativeFame");return;}
   // Planets without their own scene are just zoomed to the minimum distance of 13.
   targetDistance=13;
  }
  /// <summary>
  /// Only sets targets. Update then eases the camera toward the planet over the next frames.
  /// </summary>
  void FocusSelected() {
   var p=catalog.planets[Selected].position; var offset=p-OverviewFocus;
   // A compact turn keeps the selected world clearly inside the right-hand card.
   targetYaw=-32+Mathf.Clamp(offset.x*1.9f,-62,62);
   // "sport" gets a fixed low 8° pitch. The rest use 22° adjusted by up to ±7° for height.
   targetPitch=catalog.planets[Selected].id=="sport"?8:22+Mathf.Clamp(offset.y*.35f,-7,7);
   // Fit every visible mesh, including large local planet models, rather than only the coarse game radius.
   var bounds=new Bounds(p,Vector3.one*catalog.planets[Selected].radius*2);
   // Disabled renderers are skipped so hidden parts of a model do not inflate the fit. The box
   // starts from the catalog radius, so a model with no renderers, or not loaded yet, still gets a sensible size.
   if(Selected<models.Count) foreach(var r in models[Selected].GetComponentsInChildren<Renderer>()) if(r.enabled)bounds.Encapsulate(r.bounds);
   // The bounds' radius is divided by sin(half FOV) to fit it. With radius 5, extents magnitude is
   // 8.66. At FOV 43, 8.66/0.3665·0.92 ≈ 21.7, then clamped to 19..90.
   targetDistance=Mathf.Clamp(bounds.extents.magnitude/Mathf.Sin(cameraView.fieldOfView*.5f*Mathf.Deg2Rad)*.92f,19,90);
   // Moves the focus slightly to the camera's left, at most 3.3 units (2.6 at distance 21.7), so
   // the planet sits left of the card.
   targetFocus=bounds.center+Quaternion.Euler(-targetPitch,targetYaw,0)*Vector3.left*Mathf.Min(3.3f,targetDistance*.12f);
  }
  void Update() {
   // While NativeAccount.Open is true, input and camera motion both stop.
   if(!cameraView||NativeAccount.Open) return;
   if(Input.GetKeyDown(KeyCode.F11))ToggleScreen();
   // While an InputField holds focus, the letter and arrow shortcuts below are skipped so typing
   // is not hijacked. F11 above stays active.
   bool typing=EventSystem.current&&EventSystem.current.currentSelectedGameObject&&EventSystem.current.currentSelectedGameObject.GetComponent<InputField>();
   if(!typing&&Input.GetKeyDown(KeyCode.Tab))directory.SetActive(!directory.activeSelf);
   if(!typing&&Input.GetKeyDown(KeyCode.R))Overview();
   if(!typing&&Input.GetKeyDown(KeyCode.Escape)&&planetCard.activeSelf)Overview();
   // Wraps around: from the last index, right arrow goes to 0.
   if(!typing&&ready&&Input.GetKeyDown(KeyCode.RightArrow))Select((Selected+1)%catalog.planets.Length);
   // Adding the count before the modulo keeps the result non-negative: from 0 it gives the last
   // index.
   if(!typing&&ready&&Input.GetKeyDown(KeyCode.LeftArrow))Select((Selected+catalog.planets.Length-1)%catalog.planets.Length);
   if(!typing&&ready&&Input.GetKeyDown(KeyCode.Return))OpenSelected();
   if(NativeDevice.Mobile){TouchInput();}else{
    bool over=EventSystem.current&&EventSystem.current.IsPointerOverGameObject();
    // Right or middle button, or Shift with the left button, starts a pan, but only when the press
    // is not over UI.
    if(Input.GetMouseButtonDown(1)||Input.GetMouseButtonDown(2)||(Input.GetMouseButtonDown(0)&&Input.GetKey(KeyCode.LeftShift))){if(!over){panning=true;lastMouse=Input.mousePosition;}}
    // A left press that is not a pan may become an orbit drag or a click.
    if(Input.GetMouseButtonDown(0)&&!over&&!panning){press=Input.mousePosition;pressed=true;}
    if(panning&&(Input.GetMouseButton(1)||Input.GetMouseButton(2)||(Input.GetMouseButton(0)&&Input.GetKey(KeyCode.LeftShift)))){Vector2 current=Input.mousePosition;Pan(current-lastMouse);lastMouse=current;}
    if(pressed&&Input.GetMouseButton(0)){targetYaw+=Input.GetAxisRaw("Mouse X")*2;targetPitch=Mathf.Clamp(targetPitch-Input.GetAxisRaw("Mouse Y")*2,5,78);}
    // A click needs under 8 px of travel between press and release, and the release must not be
    // over UI.
    if(Input.GetMouseButtonUp(0)){if(pressed&&Vector2.Distance(press,Input.mousePosition)<8&&!over&&Physics.Raycast(cameraView.ScreenPointToRay(Input.mousePosition),out RaycastHit hit,250)){var target=hit.collider.GetComponentInParent<PlanetTarget>();if(target)Select(target.Index);}pressed=false;}
    // Panning ends only when all three buttons are up.
    if(!Input.GetMouseButton(0)&&!Input.GetMouseButton(1)&&!Input.GetMouseButton(2))panning=false;
    // Each wheel notch moves 2 units, within 13..145. Scrolling over UI is left to the UI.
    if(!over)targetDistance=Mathf.Clamp(targetDistance-Input.mouseScrollDelta.y*2,13,145);
   }
   // This ease does not depend on frame rate: at 60 fps about 8.8% of the remaining gap is closed
   // each frame, and at 30 fps about 16.8%. Unscaled time keeps it moving when timeScale is 0.
   float speed=1-Mathf.Exp(-Time.unscaledDeltaTime*5.5f);
   focus=Vector3.Lerp(focus,targetFocus,speed); yaw=Mathf.LerpAngle(yaw,targetYaw,speed);
   pitch=Mathf.Lerp(pitch,targetPitch,speed); distance=Mathf.Lerp(distance,targetDistance,speed);
   // The camera sits distance units from the focus along the direction given by pitch and yaw.
   // LerpAngle above takes the short way round for yaw.
   cameraView.transform.position=focus+Quaternion.Euler(-pitch,yaw,0)*new Vector3(0,0,distance);
   cameraView.transform.LookAt(focus);
   // Each emerging planet's glow swings between 0.35 and 0.57 of its base red. The sin^6 gives
   // short peaks, and the +i phase keeps planets out of step.
   for(int i=0;i<pulses.Count;i++)pulses[i].SetColor("_EmissionColor",new Color(.7f,.018f,.035f)*(.35f+.22f*Mathf.Pow(Mathf.Sin(Time.time*.8f+i),6)));
  }
  /// <summary>
  /// Toggles between windowed mode and borderless full-screen window.
  /// </summary>
  void ToggleScreen(){Screen.fullScreenMode=Screen.fullScreen?FullScreenMode.Windowed:FullScreenMode.FullScreenWindow;}
  /// <summary>
  /// Each call makes a new copy of baseMaterial, with both base and emission colors taken from the
  /// hex string and emission scaled by strength.
  /// </summary>
  Material Glow(string hex,float strength=1){ColorUtility.TryParseHtmlString(hex,out var color);var material=new Material(baseMaterial){color=color};material.EnableKeyword("_EMISSION");material.SetColor("_EmissionColor",color*strength);return material;}
  /// <summary>
  /// The primitive's own collider is destroyed so clicks hit only the planet root's SphereCollider.
  /// </summary>
  GameObject Primitive(PrimitiveType kind,Transform parent,Vector3 pos,Vector3 size,Material mat){var obj=GameObject.CreatePrimitive(kind);obj.transform.SetParent(parent,false);obj.transform.localPosition=pos;obj.transform.localScale=size;obj.GetComponent<Renderer>().sharedMaterial=mat;Destroy(obj.GetComponent<Collider>());return obj;}
  void Fallback(Transform parent,NativePlanet p) {
   // A compact authored stand-in keeps the world useful if an optional model is absent.
   var m=Glow(p.emerging?"#291929":p.color,p.emerging?.2f:.25f);
   Primitive(PrimitiveType.Sphere,parent,Vector3.zero,Vector3.one*p.radius*2,m);
   // Emerging planets stop at the sphere, and its material joins pulses for the Update animation.
   // The others get a brighter shared material for their details.
   if(p.emerging){pulses.Add(m);return;} var metal=Glow(p.color,1.4f);
   // Family: five flattened spheres spaced 72° apart on a 1.8-unit ring above the planet, plus a
   // central sphere. Portal: 40 cubes on a vertical 2.8-radius ring. Cinema: a screen and two rows
   // of five seats. Business: three shelves with side walls and a roof. Any other id: five columns
   // with heights stepped by i%3.
   if(p.id=="family"){string[] c={"#ffd16b","#ffa4ac","#8ad8d1","#c8a8e7","#eff1a3"};for(int i=0;i<c.Length;i++){float a=i*Mathf.PI*2/c.Length;Primitive(PrimitiveType.Sphere,parent,new Vector3(Mathf.Sin(a)*1.8f,2.6f,Mathf.Cos(a)*1.8f),new Vector3(1.3f,.48f,1.3f),Glow(c[i],.45f));}Primitive(PrimitiveType.Sphere,parent,new Vector3(0,2.8f,0),Vector3.one*.9f,Glow("#ffe29f",1));}
   else if(p.id=="portal"){for(int i=0;i<40;i++){float a=i*Mathf.PI*2/40;Primitive(PrimitiveType.Cube,parent,new Vector3(Mathf.Cos(a)*2.8f,3+Mathf.Sin(a)*2.8f,0),new Vector3(.35f,.35f,.45f),metal);}}
   else if(p.id=="cinema"){Primitive(PrimitiveType.Cube,parent,new Vector3(0,3,0),new Vector3(5,2.8f,.25f),metal);for(int r=0;r<2;r++)for(int i=0;i<5;i++)Primitive(PrimitiveType.Cube,parent,new Vector3((i-2)*.8f,1.2f,1+r*.7f),new Vector3(.55f,.55f,.5f),metal);}
   else if(p.id=="business"){for(int l=0;l<3;l++){Primitive(PrimitiveType.Cube,parent,new Vector3(0,1.7f+l*.68f,0),new Vector3(4.5f,.13f,3),metal);for(int s=-1;s<=1;s+=2)Primitive(PrimitiveType.Cube,parent,new Vector3(s*1.9f,2+l*.68f,0),new Vector3(.09f,.65f,2.8f),metal);}Primitive(PrimitiveType.Cube,parent,new Vector3(0,3.9f,0),new Vector3(5,.22f,3.4f),metal);}
   else for(int i=0;i<5;i++) Primitive(PrimitiveType.Cube,parent,new Vector3((i-2)*.7f,2.5f+i%3*.4f,0),new Vector3(.55f,2,.6f),metal);
  }
 }
}
