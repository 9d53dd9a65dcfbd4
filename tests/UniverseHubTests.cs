/*
 * Exercises the Universe hub scene: one planet per catalog entry, the cinema planet's video,
 * selection by directory, arrows and clicks, closing a card back to the overview, entering each
 * world's scene and returning, camera orbit, pan, zoom and pinch by mouse and touch, route and
 * pulse effects, and the mobile safe area. ScreenOf projects a world point to pixels so clicks can
 * land on a planet, while Angle, Distance and LooksAt measure the camera against OverviewFocus.
 * Most checks step 240 frames first, so the camera has finished moving. Each test reopens the
 * scene through Game.Open, which resets input and preferences.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using Garrito.Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Garrito.Universe.Tests {
 public class UniverseHubTests {
  /// <summary>
  /// The point the overview camera looks at; the tests expect it at a distance of about 112.
  /// </summary>
  static readonly Vector3 OverviewFocus = new Vector3(-1, 3, -4);
  static NativePlanet[] Planets => NativeCatalog.Read().planets;
  static int IndexOf(string id) => Array.FindIndex(Planets, p => p.id == id);
  static Transform CameraView => Camera.main.transform;
  /// <summary>
  /// Counts route lines: 12 in the overview and 0 while a planet card is open.
  /// </summary>
  static int Routes => UnityEngine.Object.FindAll<LineRenderer>().Count;
  /// <summary>
  /// A card counts as open while its header text is on screen.
  /// </summary>
  static bool CardOpen => Game.Texts().Contains("GARRITO UNIVERSE · ПЛАНЕТА");

  /// <summary>Where a world point shows on screen: the inverse of Camera.ScreenPointToRay.</summary>
  static Vector2 ScreenOf(Vector3 world) {
   // v is the world point in camera space, with z running along the view direction.
   var camera = Camera.main; var v = Quaternion.Inverse(CameraView.rotation) * (world - CameraView.position);
   float tan = Mathf.Tan(camera.fieldOfView * .5f * Mathf.Deg2Rad);
   // Perspective divide: x/(z·tan(fov/2)·aspect) lies in -1..1 across the view and is then mapped
   // to pixels, so a point straight ahead lands at half width and half height.
   return new Vector2((v.x / (v.z * tan * camera.aspect) + 1) * .5f * Screen.width, (v.y / (v.z * tan) + 1) * .5f * Screen.height);
  }
  /// <summary>
  /// Move, press, move, release, with no frame stepped in between.
  /// </summary>
  static void Drag(Commands game, int button, Vector2 from, Vector2 to) {
   game.Run($"mouse {(int)from.x} {(int)from.y}"); game.Run("mouse down " + button);
   game.Run($"mouse {(int)to.x} {(int)to.y}"); game.Run("mouse up " + button);
  }
  /// <summary>
  /// Clamping keeps rounding just past ±1 from making Acos return NaN.
  /// </summary>
  static float Angle(Vector3 a, Vector3 b) => (float)Math.Acos(Mathf.Clamp(Vector3.Dot(a.normalized, b.normalized), -1, 1)) * Mathf.Rad2Deg;
  static float Distance(Vector3 focus) => (CameraView.position - focus).magnitude;
  /// <summary>
  /// The cross product of the unit forward with the offset gives the point's distance from the line
  /// of sight, in world units.
  /// </summary>
  static bool LooksAt(Vector3 point, float within) => Vector3.Cross(CameraView.forward, point - CameraView.position).magnitude < within;

  [Fact] public void HubBuildsEveryPlanetOfTheCatalog() {
   Game.Open("Universe");
   var hub = Game.Find<UniverseHub>(); var count = NativeCatalog.Read().planets.Length;
   // LoadedPlanets, the PlanetTarget count and the status text must all equal the catalog size.
   Assert.Equal(count, hub.LoadedPlanets);
   Assert.Equal(count, UnityEngine.Object.FindAll<PlanetTarget>().Count);
   Assert.Contains(count + " / " + count + " миров · Garrito Universe", Game.Texts());
   Assert.True(hub.Selected >= 0);
  }

  [Fact] public void CinemaPlanetPlaysItsLoopOnTheFallbackScreen() {
   Game.Open("Universe");
   var cinema = UnityEngine.Object.FindAll<PlanetTarget>().First(t => t.name == "cinema");
   var video = cinema.GetComponent<UnityEngine.Video.VideoPlayer>();
   Assert.EndsWith("matrix-planet-loop.mp4", video.url);
   Assert.True(video.isPrepared && video.isPlaying);
   // The first child named Cube must show the video texture, and every later one must have no base
   // map.
   var cubes = cinema.GetComponentsInChildren<MeshRenderer>().Where(r => r.name == "Cube").ToList();
   Assert.Same(video.targetTexture, cubes[0].sharedMaterial.GetTexture("_BaseMap"));
   Assert.All(cubes.Skip(1), seat => Assert.Null(seat.sharedMaterial.GetTexture("_BaseMap")));
  }

  [Fact] public void DirectoryArrowsAndAClickInTheViewSelectAPlanet() {
   var game = Game.Open("Universe"); var hub = Game.Find<UniverseHub>();
   // Tab opens the directory, which lists every planet title as a button.
   game.Run("key Tab");
   Assert.True(Planets.All(p => Game.Buttons().Contains(p.title)));
   game.Run("click Медиацентр");
   Assert.Equal(IndexOf("business"), hub.Selected);
   Assert.DoesNotContain("Fame", Game.Buttons());
   Assert.Contains("Медиацентр", Game.Texts());
   Assert.Contains(Game.Texts(), t => t.StartsWith("Продюсерский медиацентр"));
   Assert.Contains("Войти в медиацентр · Enter", Game.Buttons());
   // Routes are hidden while a card is open.
   Assert.Equal(0, Routes);
   game.Run("key RightArrow");
   Assert.Contains("Семейная планета", Game.Texts());
   Assert.Contains("Войти в демо-планету · Enter", Game.Buttons());
   // After the fly-in, the family planet lies within 4 units of the line of sight.
   game.Frames(240);
   Assert.True(LooksAt(Planets[IndexOf("family")].position, 4));

   game = Game.Open("Universe"); hub = Game.Find<UniverseHub>();
   var cinema = ScreenOf(Planets[IndexOf("cinema")].position);
   // A 3-by-2-pixel move between press and release still counts as a click on the planet.
   Drag(game, 0, cinema, cinema + new Vector2(3, 2));
   Assert.Equal(IndexOf("cinema"), hub.Selected);
   Assert.Contains("Кинотеатр GARRITO", Game.Texts());
   Assert.Contains("Войти в кинотеатр · Enter", Game.Buttons());
  }

  [Fact] public void REscapeAndCrossReturnToTheOverview() {
   var game = Game.Open("Universe");
   // Three ways to close a card, each checked from a freshly opened one.
   foreach (var close in new[] { "key R", "key Escape", "click ×" }) {
    game.Run("key RightArrow"); game.Frames(240);
    Assert.True(CardOpen); Assert.Equal(0, Routes);
    Assert.False(LooksAt(OverviewFocus, 5));
    game.Run(close); game.Frames(240);
    Assert.False(CardOpen); Assert.Equal(12, Routes);
    // The overview must come back with its routes, its focus and its distance of 112.
    Assert.True(LooksAt(OverviewFocus, .1f)); Assert.Equal(112, Distance(OverviewFocus), tolerance: 1f);
   }
  }

  [Fact] public void EachWorldOpensItsSceneAndLeadsBack() {
   foreach (var (id, scene, back) in new[] { ("city", "NativeCity", "Во вселенную"), ("cinema", "NativeCinema", "В космос"),
     ("business", "NativeBusiness", "В космос"), ("family", "NativeFamily", "В космос") }) {
    // CityEntry is set to bank so the later assert shows that entering from the hub resets it to
    // square.
    var game = Game.Open("Universe"); NativeNavigation.CityEntry = "bank";
    game.Run("key Tab"); game.Run("click " + Planets[IndexOf(id)].title);
    // The city is entered with its Войти button, every other world with Return.
    game.Run(id == "city" ? "click Войти" : "key Return"); game.Frames(30);
    Assert.Equal(scene, SceneManager.GetActiveScene().name);
    if (id == "city") Assert.Equal("square", NativeNavigation.CityEntry);
    game.Run("click " + back); game.Frames(30);
    Assert.Equal("Universe", SceneManager.GetActiveScene().name);
    Assert.NotNull(Game.Find<UniverseHub>());
   }
   var other = Game.Open("Universe");
   // Music's zoom button stays in the hub and stops about 13 units from the planet.
   other.Run("key Tab"); other.Run("click Музыка"); other.Run("click Приблизить планету"); other.Frames(240);
   Assert.Equal("Universe", SceneManager.GetActiveScene().name);
   Assert.Equal(13, Distance(Planets[IndexOf("music")].position), tolerance: 1f);
  }

  [Fact] public void DragsOrbitAndPanTheWheelZoomsAndF11GoesFullScreen() {
   var game = Game.Open("Universe"); var start = CameraView.position;
   // A 100-pixel left drag orbits: the focus and distance stay the same, while the position moves
   // by more than 20.
   Drag(game, 0, new Vector2(600, 450), new Vector2(700, 450)); game.Frames(240);
   Assert.True(LooksAt(OverviewFocus, .1f)); Assert.Equal(112, Distance(OverviewFocus), tolerance: 1f);
   Assert.True((CameraView.position - start).magnitude > 20);
   // A drag far past the top of the screen must stop at a limit: the angle from up minus 90 leaves
   // the view direction 78 degrees below the horizontal.
   Drag(game, 0, new Vector2(600, 450), new Vector2(600, -2000)); game.Frames(240);
   Assert.Equal(78, Angle(Vector3.up, OverviewFocus - CameraView.position) - 90, tolerance: 1f);
   // Right button, middle button and shift with left button each pan: the direction changes by
   // less than half a degree and the position moves by more than 5.
   foreach (var pan in new[] { "1", "2", "0 shift" }) {
    var forward = CameraView.forward; var before = CameraView.position;
    if (pan.EndsWith("shift")) game.Run("key LeftShift down");
    Drag(game, int.Parse(pan[..1]), new Vector2(600, 450), new Vector2(500, 450));
    game.Run("key LeftShift up"); game.Frames(240);
    Assert.True(Angle(forward, CameraView.forward) < .5f);
    Assert.True((CameraView.position - before).magnitude > 5);
   }
   // After R resets to 112, scroll 10 brings the camera to 92, scroll 100 stops at 13 and scroll
   // -100 stops at 145.
   game.Run("key R"); game.Frames(240);
   game.Run("scroll 10"); game.Frames(240);
   Assert.Equal(92, Distance(OverviewFocus), tolerance: 1f);
   game.Run("scroll 100"); game.Frames(240);
   Assert.Equal(13, Distance(OverviewFocus), tolerance: 1f);
   game.Run("scroll -100"); game.Frames(240);
   Assert.Equal(145, Distance(OverviewFocus), tolerance: 1f);
   // F11 turns full screen on, and the button turns it back off.
   game.Run("key F11"); Assert.True(Screen.fullScreen);
   game.Run("click Весь экран · F11"); Assert.False(Screen.fullScreen);
  }

  [Fact] public void RoutesPulsesAndPlanetEffectsAreBuilt() {
   var game = Game.Open("Universe"); var catalog = NativeCatalog.Read();
   var names = UnityEngine.Object.FindAll<LineRenderer>().Select(l => l.name).ToList();
   // Exactly one line per catalog route, named "Route · id".
   Assert.Equal(catalog.routes.Select(r => "Route · " + r.id).OrderBy(n => n), names.OrderBy(n => n));
   var models = UnityEngine.Object.FindAll<PlanetTarget>().ToDictionary(t => Planets[t.Index].id, t => t.transform);
   string[] Children(string id) => models[id].GetComponentsInChildren<Transform>().Select(t => t.name).ToArray();
   Assert.Contains("Living challenge core", Children("challenge")); Assert.Contains("Atmospheric limb", Children("challenge"));
   Assert.Contains("Atmospheric limb", Children("travel")); Assert.Contains("Live portal", Children("portal"));
   Assert.DoesNotContain("Atmospheric limb", Children("city"));
   var crater = models["emerging-north"].GetComponentInChildren<MeshRenderer>().sharedMaterial;
   Assert.Equal(2.3f, crater.GetFloat("_Strength"));
   // The private pulses list is read by reflection and must hold one material per emerging planet.
   var pulses = (List<Material>)typeof(UniverseHub).GetField("pulses", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game.Find<UniverseHub>());
   Assert.Equal(Planets.Count(p => p.emerging), pulses.Count);
   var glow = pulses.Select(m => m.GetColor("_EmissionColor").r).ToArray(); var height = models["emerging-north"].position.y;
   game.Frames(50);
   // After 50 frames, each pulse's red emission has changed and emerging-north has moved
   // vertically.
   Assert.All(pulses.Zip(glow), p => Assert.NotEqual(p.Second, p.First.GetColor("_EmissionColor").r));
   Assert.NotEqual(height, models["emerging-north"].position.y);
  }

  [Fact] public void MobilePreviewUsesTouchesInsideTheSafeArea() {
   // The safe area starts at (60, 30) and is 1320 by 840, so buttons must stay within x 60..1380
   // and y 30..870.
   NativeDevice.ForceMobile = true; Screen.safeArea = new Rect(60, 30, 1320, 840);
   try {
    var game = Game.Open("Universe"); var hub = Game.Find<UniverseHub>();
    Assert.Contains("Все миры", Game.Buttons()); Assert.Contains("Общий вид", Game.Buttons());
    Assert.DoesNotContain("Все миры · Tab", Game.Buttons());
    Assert.All(UiQuery.Buttons(), b => { var r = ((RectTransform)b.transform).ScreenRect; Assert.True(r.xMin >= 60 && r.yMin >= 30 && r.xMax <= 1380 && r.yMax <= 870, UiQuery.Label(b)); });
    var start = CameraView.position;
    // A one-finger drag of 200 pixels orbits like the mouse, without opening a card.
    game.Run("touch begin 1 600 450"); game.Run("touch move 1 800 450"); game.Run("touch end 1"); game.Frames(240);
    Assert.Equal(112, Distance(OverviewFocus), tolerance: 1f); Assert.True((CameraView.position - start).magnitude > 20);
    Assert.False(CardOpen);
    game.Run("touch begin 1 600 450"); game.Run("touch begin 2 800 450");
    game.Run("touch move 1 550 450"); game.Run("touch move 2 850 450"); game.Frames(240);
    // Spreading the fingers from 200 to 300 pixels apart scales the distance by 200/300: 112
    // becomes about 74.7.
    Assert.Equal(112 * 200 / 300f, Distance(OverviewFocus), tolerance: 1f);
    var forward = CameraView.forward; var before = CameraView.position;
    // Moving both fingers 100 pixels together pans instead of turning.
    game.Run("touch move 1 550 350"); game.Run("touch move 2 850 350"); game.Run("touch end 1"); game.Run("touch end 2"); game.Frames(240);
    Assert.True(Angle(forward, CameraView.forward) < .5f); Assert.True((CameraView.position - before).magnitude > 5);
    game.Run("click Общий вид"); game.Frames(240);
    var city = ScreenOf(Planets[IndexOf("city")].position);
    // A tap on the city's screen spot selects it and opens its card.
    game.Run($"touch begin 3 {(int)city.x} {(int)city.y}"); game.Run("touch end 3");
    Assert.True(CardOpen); Assert.Equal(IndexOf("city"), hub.Selected);
    Assert.Contains("Войти в Нова Сити", Game.Buttons());
   } finally { NativeDevice.ForceMobile = false; Screen.ResetSafeArea(); }
  }

  [Fact] public void ArrowsWrapAtBothEnds() {
   // Selection starts at 0; Left wraps to the last planet and Right wraps back to 0.
   var game = Game.Open("Universe"); var hub = Game.Find<UniverseHub>(); int last = Planets.Length - 1;
   Assert.Equal(0, hub.Selected);
   game.Run("key LeftArrow"); Assert.Equal(last, hub.Selected); Assert.Contains(Planets[last].title, Game.Texts());
   game.Run("key RightArrow"); Assert.Equal(0, hub.Selected);
   game.Run("key RightArrow"); Assert.Equal(1, hub.Selected);
  }

  [Fact] public void EscapeReturnsToTheOverviewOnlyFromAnOpenCard() {
   var game = Game.Open("Universe");
   // Escape after a pan with no card open must leave the camera where it is.
   Drag(game, 1, new Vector2(600, 450), new Vector2(400, 450)); game.Run("key Escape"); game.Frames(240);
   Assert.False(LooksAt(OverviewFocus, 5));
   game.Run("key RightArrow"); game.Run("key Escape"); game.Frames(240);
   Assert.False(CardOpen); Assert.True(LooksAt(OverviewFocus, .1f));
  }

  [Fact] public void AClickThatMovedOrBeganOverTheUiSelectsNothing() {
   var game = Game.Open("Universe"); var hub = Game.Find<UniverseHub>(); int cinema = IndexOf("cinema");
   var at = ScreenOf(Planets[cinema].position);
   // An 8-pixel move cancels the click, while the 7-pixel one below still selects.
   Drag(game, 0, at, at + new Vector2(8, 0)); game.Frames(240);
   Assert.False(CardOpen);
   // Recomputed, because the 8-pixel drag may have moved the view.
   at = ScreenOf(Planets[cinema].position);
   Drag(game, 0, at, at + new Vector2(7, 0));
   Assert.True(CardOpen); Assert.Equal(cinema, hub.Selected);

   game = Game.Open("Universe"); hub = Game.Find<UniverseHub>(); int sport = IndexOf("sport");
   // The right-button drag brings the sport planet under the open directory, and RaycastAt
   // confirms that interface lies over that spot.
   game.Run("key Tab"); Drag(game, 1, new Vector2(600, 450), new Vector2(420, 450)); game.Frames(240);
   at = ScreenOf(Planets[sport].position);
   Assert.NotNull(UiQuery.RaycastAt(at));
   // The press begins over the directory, and Tab closes it before release, so no selection is
   // made; the next press and release there select sport.
   game.Run($"mouse {(int)at.x} {(int)at.y}"); game.Run("mouse down 0"); game.Run("key Tab"); game.Run("mouse up 0");
   Assert.False(CardOpen);
   game.Run("mouse down 0"); game.Run("mouse up 0");
   Assert.True(CardOpen); Assert.Equal(sport, hub.Selected);
  }

  [Fact] public void APinchKeepsTheDistanceWithin13To145() {
   NativeDevice.ForceMobile = true;
   try {
    var game = Game.Open("Universe");
    // Finger spreads around x 720: 100 to 1300 would give 112/13, which stops at 13; 1300 to 650
    // doubles 13 to 26; 1300 to 100 would give 338, which stops at 145. Distance is measured along
    // the view direction.
    foreach (var (from, to, distance) in new[] { (100, 1300, 13), (1300, 650, 26), (1300, 100, 145) }) {
     game.Run($"touch begin 1 {720 - from / 2} 450"); game.Run($"touch begin 2 {720 + from / 2} 450");
     game.Run($"touch move 1 {720 - to / 2} 450"); game.Run($"touch move 2 {720 + to / 2} 450");
     game.Run("touch end 1"); game.Run("touch end 2"); game.Frames(240);
     Assert.Equal(distance, Vector3.Dot(OverviewFocus - CameraView.position, CameraView.forward), tolerance: 1f);
    }
   } finally { NativeDevice.ForceMobile = false; }
  }
 }
}
