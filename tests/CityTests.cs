/*
 * Exercises the native city scene: entering from the hub, walking and camera modes, the places
 * menu and its row layout, district streaming, positional music, the crowd panel and its
 * benchmark, and touch controls. Most tests start through Open, which deletes any given preference
 * keys before Game.OpenCity so stored choices do not carry over between tests. Position and facing
 * are read from the visitor and its view camera, and Status rebuilds the expected bottom line from
 * the live loaded-district count. Static switches such as NativeNavigation.CityEntry and
 * NativeDevice.ForceMobile are restored in finally blocks because later tests rely on their
 * defaults.
 */
using System;
using System.IO;
using System.Linq;
using Garrito.Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Garrito.Universe.Tests {
 public class CityTests {
  static NativeCity Open(out Commands game, params string[] clearedPrefs) {
   foreach (var key in clearedPrefs) PlayerPrefs.DeleteKey(key);
   return Game.OpenCity(out game);
  }

  /// <summary>
  /// Unit vector along −x, the expected facing for entries that face west.
  /// </summary>
  static readonly Vector3 West = new Vector3(-1, 0, 0);
  static Vector3 At(NativeCity city) => city.Visitor.transform.position;
  static Vector3 Facing(NativeCity city) => city.Visitor.View.transform.forward;
  /// <summary>
  /// The total stays at 12 while the loaded count is read from the live city, so the string matches
  /// whichever districts are in memory.
  /// </summary>
  static string Status => "Зоны в памяти: " + Game.Find<NativeCity>().LoadedDistricts + " / 12 · прогулка · v" + Application.version;

  [Fact] public void EnterFromTheHubBlocksUntilTheHeroThenWalksRunsAndSwitchesCamera() {
   // The hub runs at 60 and the city is entered through its Tab menu, so the city scene starts
   // while it is still loading.
   var game = Game.Open("Universe", 60);
   game.Run("key Tab"); game.Run("click Нова Сити"); game.Run("click Войти в Нова Сити");
   game.Frames(1);
   var city = Game.Find<NativeCity>();
   Assert.False(city.Ready);
   Assert.Contains("Загружаем город…", Game.Texts());
   // Holding W during loading must not move the visitor: z stays at 27 every frame until Ready,
   // for at most 60 frames.
   Input.SetKey(KeyCode.W, true);
   for (int i = 0; i < 60 && !city.Ready; i++) { game.Frames(1); Assert.Equal(27, At(city).z, .001f); }
   Input.SetKey(KeyCode.W, false); game.Frames(1);
   Assert.True(city.Ready);
   Assert.Contains(Status, Game.Texts());
   float z = At(city).z;
   // 60 frames of walking cover 3.7 units and 60 more with Shift cover 6, for 9.7 in all, while
   // the height stays near 0.02.
   game.Run("key W 60");
   Assert.Equal(z - 3.7f, At(city).z, .1f);
   game.Run("key LeftShift+W 60");
   Assert.Equal(z - 9.7f, At(city).z, .1f);
   Assert.Equal(.02f, At(city).y, .05f);
   var camera = city.Visitor.View.transform;
   float behind = Vector3.Distance(camera.position, At(city));
   // Scrolling pulls the third-person camera in by more than 1 unit; C then sets it at eye height
   // 1.65 above the visitor's feet.
   game.Run("scroll 3");
   Assert.True(Vector3.Distance(camera.position, At(city)) < behind - 1);
   game.Run("key C");
   Assert.True(city.Visitor.FirstPerson);
   Assert.Equal(At(city) + Vector3.up * 1.65f, camera.position);
  }

  [Fact] public void PlacesMenuPutsTheVisitorAtEachEntryFacingAsTheCodeSays() {
   var city = Open(out var game);
   game.Run("key Escape");
   var labels = Game.Buttons();
   foreach (var label in new[] { "1 · Fresh Bank", "5 · Palm Reserve · VIP", "6 · Отель Aurelia", "7 · Марина", "9 · Паб Clover & Chrome", "0 · Колесо обозрения Fresh Eye", "F · Fresh Bar · вечеринка", "T · Нова ТВ · интервью", "H · Нова Холл" })
    Assert.Contains(label, labels);
   var catalog = NativeCatalog.Read().city;
   // After each jump the visitor must stand within 0.4 of the catalog entry, face the given way
   // with a dot product above 0.95 (about 18°) and have the menu closed; M reopens it for the next
   // key.
   foreach (var (key, id, facing) in new[] { ("Alpha1", "bank", West), ("Alpha5", "vip", Vector3.forward), ("Alpha9", "pub", Vector3.back),
                                            ("Alpha0", "wheel", Vector3.back), ("F", "party", Vector3.right), ("T", "nova-tv", West), ("H", "nova-hall", West) }) {
    game.Run("key " + key); game.Frames(4);
    var entry = catalog.First(p => p.id == id).entry;
    Assert.True(Vector3.Distance(entry, At(city)) < .4f, id + " " + At(city));
    Assert.True(Vector3.Dot(Facing(city), facing) > .95f, id);
    Assert.False(city.MenuOpen);
    game.Run("key M");
   }
   // Clicking a row works like its key; the marina entry rounds to (−40, 0, −62).
   game.Run("click Марина"); game.Frames(4);
   Assert.Equal(new Vector3(-40, 0, -62), new Vector3((float)Math.Round(At(city).x), 0, (float)Math.Round(At(city).z)));
   // Key 6 leaves the city for the Waterfront scene instead of moving inside it.
   game.Run("click Места"); game.Run("key Alpha6"); game.Frames(3);
   Assert.Equal("Waterfront", SceneManager.GetActiveScene().name);
  }

  [Fact] public void ArrivingAtTheMarinaAndLeavingForTheUniverse() {
   // The entry point is static, so it goes back to square in finally even if opening fails.
   NativeNavigation.CityEntry = "marina";
   Commands game;
   try { game = Game.Open("NativeCity", 60); } finally { NativeNavigation.CityEntry = "square"; }
   var city = Game.Find<NativeCity>();
   Assert.True(Vector3.Distance(new Vector3(-40, .3f, -62), At(city)) < .4f);
   // Arriving at the marina loads its district at once.
   Assert.True(city.IsDistrictLoaded("marina"));
   game.Run("click Во вселенную"); game.Frames(3);
   Assert.Equal("Universe", SceneManager.GetActiveScene().name);
  }

  [Fact] public void PlaceKeysSkipTheHotelRowAndNoTwoRowsMeet() {
   Open(out var game);
   game.Run("key Escape");
   // Maps each row of the scroll list from its label to its y position; ToDictionary would also
   // throw on a repeated label.
   var rows = UiQuery.Buttons().Where(b => b.GetComponentInParent<ScrollRect>())
    .ToDictionary(UiQuery.Label, b => ((RectTransform)b.transform).anchoredPosition.y);
   var catalog = NativeCatalog.Read().city;
   // Keys skip 6, which is the hotel's, and row numbers skip 6 too and run to 13, so key 0 sits in
   // row 10 and F, T, H in rows 11 to 13. Row n sits at −10 − (n − 1) × 54: key 7 in row 7 at
   // −334, the hotel in row 6 at −280.
   var keys = "123457890FTH"; var numbers = new[] { 1, 2, 3, 4, 5, 7, 8, 9, 10, 11, 12, 13 };
   for (int i = 0; i < catalog.Length; i++) Assert.Equal(-10 - (numbers[i] - 1) * 54, rows[keys[i] + " · " + catalog[i].title]);
   Assert.Equal(-280, rows["6 · Отель Aurelia"]);
   // Distinct y values mean no two rows overlap.
   Assert.Equal(rows.Count, rows.Values.Distinct().Count());
   Assert.Equal(new[] { "wheel", "party", "nova-tv", "nova-hall" }, catalog.Skip(8).Select(p => p.id));
  }

  [Fact] public void VisitIgnoresASecondJumpWhileTravelling() {
   var city = Open(out var game);
   var catalog = NativeCatalog.Read().city;
   // Both Visit coroutines start in the same frame; the second must be dropped while the first is
   // travelling.
   city.StartCoroutine(city.Visit(catalog.First(p => p.id == "pub"))); // both zones load first
   city.StartCoroutine(city.Visit(catalog.First(p => p.id == "wheel")));
   game.Frames(5);
   // The visitor ends at the pub entry and the wheel district never loads.
   Assert.True(Vector3.Distance(new Vector3(65.5f, .3f, -38), At(city)) < .4f);
   Assert.False(city.IsDistrictLoaded("wheel"));
  }

  [Fact] public void DistrictsLoadNearUnloadFarAndGetTheirComponents() {
   var city = Open(out var game);
   Assert.Equal(4, city.LoadedDistricts); // bank, mall, vip and nova-tv around the square
   Assert.Contains(Status, Game.Texts());
   // Loaded districts get components for their place: the bank gets commerce staff tagged bank,
   // and nova-tv gets the interview component.
   var bank = UnityEngine.Object.FindAll<NativeDistrict>().First(d => d.Place.id == "bank");
   Assert.Equal("bank", bank.Instance.GetComponent<NativeCommerceStaff>().Place);
   Assert.NotNull(UnityEngine.Object.FindAll<NativeDistrict>().First(d => d.Place.id == "nova-tv").Instance.GetComponent<NativeInterview>());
   // Jumping to the hall loads its district and sets city.Hall; jumping on to the pub registers
   // its venue and unloads the now distant bank.
   game.Run("key Escape"); game.Run("key H"); game.Frames(3);
   Assert.True(city.IsDistrictLoaded("nova-hall"));
   Assert.NotNull(city.Hall);
   game.Run("key Escape"); game.Run("key Alpha9"); game.Frames(3);
   Assert.Equal("pub", city.GetVenue("pub").Id);
   Assert.False(city.IsDistrictLoaded("bank"));
   Assert.Contains(Status, Game.Texts());
  }

  [Fact] public void StreamingLoadsInsideRadiusPlus30AndUnloadsBeyondRadiusPlus65() {
   var city = Open(out var game);
   // salon: centre (42, 28), radius 12
   Game.Teleport(city, game, 42 - 43, 28); Assert.False(city.IsDistrictLoaded("salon"));
   Game.Teleport(city, game, 42 - 41, 28); Assert.True(city.IsDistrictLoaded("salon"));
   Game.Teleport(city, game, 42 - 76, 28); Assert.True(city.IsDistrictLoaded("salon"));
   Game.Teleport(city, game, 42 - 78, 28); Assert.False(city.IsDistrictLoaded("salon"));
   Game.Teleport(city, game, 42 - 60, 28); Assert.False(city.IsDistrictLoaded("salon"));
  }

  [Fact] public void MusicPanelEnablesSavesChangesTrackAndFollowsSpeakers() {
   // Clearing the music keys starts with music off, the default level and the first track in both
   // zones.
   var city = Open(out var game, "native.music.enabled", "native.music.level", "native.music.boulevard", "native.music.harbour");
   var music = city.Music;
   Assert.True(music.Ready);
   game.Run("key G");
   Assert.Contains("Бульвар Новы\nУтро на бульваре · 1 / 2", Game.Texts());
   // No clip is loaded until music is turned on; enabling stores 1 and loads the first boulevard
   // track on speaker 0.
   Assert.Equal(0, music.LoadedClips);
   game.Run("click Включить музыку"); game.Frames(5);
   Assert.Equal(1, PlayerPrefs.GetInt("native.music.enabled"));
   Assert.Equal("boulevard-1", music.LoadedTrack(0));
   // One step up and two down leave the level one step lower, stored as 0.18 and shown as 18%.
   game.Run("click +"); game.Run("click −"); game.Run("click −");
   Assert.Equal(.18f, PlayerPrefs.GetFloat("native.music.level"), .001f);
   Assert.Contains("Громкость · 18%", Game.Texts());
   // Another track stores index 1 for the boulevard, and after 200 frames speaker 0 holds the
   // second track.
   game.Run("click Другой трек"); game.Frames(200);
   Assert.Equal(1, PlayerPrefs.GetInt("native.music.boulevard"));
   Assert.Contains("Бульвар Новы\nУтро на бульваре · 2 / 2", Game.Texts());
   Assert.Equal("boulevard-2", music.LoadedTrack(0));
   // Teleports sample three more zones: the VIP area is silent, the west is a quiet zone, and the
   // harbour starts at its first track.
   Game.Teleport(city, game, 0, 50); game.Frames(10);
   Assert.Contains("Palm Reserve · тишина", Game.Texts());
   Game.Teleport(city, game, -76, -18); game.Frames(10);
   Assert.Contains("Тихая зона", Game.Texts());
   Game.Teleport(city, game, 62, -30); game.Frames(10);
   Assert.Contains("Гавань\nВечерняя гавань · 1 / 2", Game.Texts());
   game.Run("click Выключить музыку");
   Assert.Equal(0, PlayerPrefs.GetInt("native.music.enabled"));
  }

  [Fact] public void GainFallsOffFadesNorthOfTheSquareAndKeeps23PercentBehindABuilding() {
   // Gain takes two positions, a radius, a level and a blocked flag. The expected 0.28125 equals
   // 0.5 × (1 − 5/20)², and a blocked path keeps 23% of it; with both points at z 31.5 the gain is
   // half the level, at z 36 it is 0, and 25 units apart, past radius 20, it is 0.
   Assert.Equal(.28125f, NativeCityMusic.Gain(Vector3.zero, new Vector3(0, 0, 5), 20, .5f, false), .0001f);
   Assert.Equal(.28125f * .23f, NativeCityMusic.Gain(Vector3.zero, new Vector3(0, 0, 5), 20, .5f, true), .0001f);
   Assert.Equal(.5f * .5f, NativeCityMusic.Gain(new Vector3(0, 0, 31.5f), new Vector3(0, 0, 31.5f), 20, .5f, false), .0001f);
   Assert.Equal(0, NativeCityMusic.Gain(new Vector3(0, 0, 36), new Vector3(0, 0, 36), 20, 1, false));
   Assert.Equal(0, NativeCityMusic.Gain(Vector3.zero, new Vector3(0, 0, 25), 20, 1, false));
   var city = Open(out _);
   var eye = new Vector3(0, 1.7f, 26);
   // Sampled from an eye at z 26 looking along +x, speaker 0's open gain is the baseline for the
   // blocked cases.
   city.Music.Sample(eye, Vector3.right);
   float open = city.Music.TargetGain(0);
   Assert.True(open > .01f);
   // A cube 30 wide and 4 tall at z 20 stands in the path; SyncTransforms lets physics queries see
   // its new pose without a simulation step.
   var building = GameObject.CreatePrimitive(PrimitiveType.Cube);
   building.transform.position = new Vector3(0, 2, 20); building.transform.localScale = new Vector3(30, 4, 1);
   Physics.SyncTransforms();
   city.Music.Sample(eye, Vector3.right);
   Assert.Equal(open * .23f, city.Music.TargetGain(0), .0001f);
   building.transform.localScale = new Vector3(30, 1, 1); Physics.SyncTransforms(); // a bench does not muffle
   city.Music.Sample(eye, Vector3.right);
   Assert.Equal(open, city.Music.TargetGain(0), .0001f);
  }

  [Fact] public void CrowdPanelSetsPopulationAndTheBenchmarkWritesItsTable() {
   var city = Open(out var game, "garrito.crowd.count.v1");
   // The benchmark writes its table to this file, deleted first so an old report cannot pass.
   var file = Path.Combine(Application.persistentDataPath, "crowd-benchmark.json");
   File.Delete(file);
   var crowd = city.Crowd;
   Assert.Equal(200, crowd.Population);
   // N opens the crowd panel; 65 frames let the stats line refresh for the new count of 100.
   game.Run("key N"); game.Run("click 100"); game.Frames(65);
   Assert.Equal(100, PlayerPrefs.GetInt("garrito.crowd.count.v1"));
   var stats = Game.Texts().First(t => t.StartsWith("В городе: 100 · видно: "));
   Assert.Contains("\nДетализация: ", stats); Assert.Contains(" FPS · кадр p95: ", stats); Assert.Contains(" пакетов", stats);
   Assert.True(crowd.Visible > 0 && crowd.Batches > 0);
   game.Run("click Сравнить");
   Assert.True(crowd.Benchmarking);
   // Each step advances real time by 0.5 s and runs one frame, for at most 100 s, until the
   // benchmark reports done; it then restores the chosen 100.
   for (int i = 0; i < 200 && crowd.Benchmarking; i++) { Time.AdvanceRealtime(.5); EngineLoop.Frame(.5f); }
   Assert.False(crowd.Benchmarking);
   Assert.Equal(100, crowd.Population);
   var report = JsonUtility.FromJson<NativeCrowdHud.Report>(File.ReadAllText(file));
   Assert.Equal(new[] { 50, 100, 200, 300 }, report.rows.Select(r => r.population));
   Assert.True(report.rows[3].visible > report.rows[0].visible);
   Assert.Contains(Game.Texts(), t => t.StartsWith("NPC     видно     FPS     p95 мс\n50 "));
  }

  [Fact] public void BenchmarkCancelBringsBackThePopulation() {
   var city = Open(out var game);
   // Population is set to 300 with false as the second argument; B starts the benchmark, whose
   // first row runs 50, and stopping it brings back 300.
   city.Crowd.SetPopulation(300, false);
   game.Run("key N"); game.Run("key B"); game.Frames(3);
   Assert.Equal(50, city.Crowd.Population);
   game.Run("click Остановить замер");
   Assert.False(city.Crowd.Benchmarking);
   Assert.Equal(300, city.Crowd.Population);
   Assert.Contains("Замер остановлен. Можно запустить снова.", Game.Texts());
  }

  [Fact] public void UnknownPopulationFallsBackTo200() {
   var city = Open(out _);
   // 77 is not one of the offered counts, so the crowd uses 200 and stores it.
   city.Crowd.SetPopulation(77);
   Assert.Equal(200, city.Crowd.Population);
   Assert.Equal(200, PlayerPrefs.GetInt("garrito.crowd.count.v1"));
  }

  [Fact] public void CrowdNeverBringsTwoWalkersCloserOnceWithin07() {
   var city = Open(out _);
   // 120 ticks of 0.05 s check every pair of 300 walkers: once a pair is within 0.7 (0.49
   // squared), a tick may not bring them closer, with 1e-4 allowed for rounding.
   var crowd = city.Crowd; crowd.SetPopulation(300, false);
   var before = new Vector3[300];
   for (int tick = 0; tick < 120; tick++) {
    for (int i = 0; i < 300; i++) before[i] = crowd.GetWalker(i).position;
    crowd.Simulate(.05f);
    for (int i = 0; i < 300; i++) for (int j = i + 1; j < 300; j++) {
     float now = (crowd.GetWalker(i).position - crowd.GetWalker(j).position).sqrMagnitude;
     if (now < .49f) Assert.True(now >= (before[i] - before[j]).sqrMagnitude - 1e-4f, $"walkers {i} and {j} at tick {tick}");
    }
   }
  }

  [Fact] public void TouchStickWalksSprintsAtTheEdgeAndTheRightSideLooks() {
   // Forces the mobile layout; it is reset in finally because later tests expect desktop input.
   NativeDevice.ForceMobile = true;
   try {
    var city = Open(out var game);
    var visitor = city.Visitor;
    // Touch 0 on the left, dragged 60 px, moves the visitor forward (z drops) without sprinting
    // and shows a hint to drag further.
    game.Run("touch begin 0 300 300"); game.Run("touch move 0 300 360"); game.Frames(30);
    Assert.True(At(city).z < 26.5f);
    Assert.False(visitor.TouchSprinting);
    Assert.Contains(GUI.Drawn, d => d.text == "Тяни дальше — бег");
    // Dragging to 140 px switches to sprint, which covers 6 units in 30 frames; lifting the finger
    // stops it and zeroes the stick.
    game.Run("touch move 0 300 440"); game.Frames(10);
    Assert.True(visitor.TouchSprinting);
    float z = At(city).z; game.Frames(30);
    Assert.Equal(z - 6, At(city).z, .1f);
    Assert.Contains(GUI.Drawn, d => d.text == "БЕГ");
    game.Run("touch end 0");
    Assert.False(visitor.TouchSprinting); Assert.Equal(Vector2.zero, visitor.Stick);
    var forward = Facing(city);
    // A 100 px drag of touch 1 on the right side turns the view.
    game.Run("touch begin 1 1100 300"); game.Run("touch move 1 1200 300"); game.Run("touch end 1");
    Assert.True(Vector3.Dot(forward, Facing(city)) < .985f); // turned by more than 10°
    game.Run("click Сменить камеру");
    Assert.True(visitor.FirstPerson);
    game.Run("click В космос"); game.Frames(3);
    Assert.Equal("Universe", SceneManager.GetActiveScene().name);
   } finally { NativeDevice.ForceMobile = false; }
  }
 }
}
