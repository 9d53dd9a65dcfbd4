/*
 * Runs the Waterfront scene through the player command runner and checks several things: walking,
 * the guided walk to the hotel lobby, the desktop and mobile menus, loading and unloading of the
 * lobby, and the fallback when a step leaves the floor. Open deletes the three desktop settings
 * keys before loading, so a test starts without saved quality, frame limit or fullscreen choices.
 * Place moves the visitor by putting a new spawn point in, calling ResetVisitor, and restoring the
 * old spawn. Tests that change the frame rate, screen mode, mobile flag or city entry restore them
 * in finally blocks, because those values are global and outlive the scene.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Garrito.Universe.Tests {
 public class WaterfrontTests {
  static PilotWorld World => Game.Find<PilotWorld>();
  /// <summary>
  /// The status line is the first text containing " FPS ". When none is shown this returns an empty
  /// string, so StartsWith and EndsWith fail rather than throw.
  /// </summary>
  static string Status() => Game.Texts().FirstOrDefault(t => t.Contains(" FPS ")) ?? "";
  static string Drawn(string text) => GUI.Drawn.Select(d => d.text).FirstOrDefault(t => t != null && t.Contains(text));
  /// <summary>Opens the scene with no saved desktop settings.</summary>
  static Garrito.Player.Commands Open(int frames) {
   foreach (var key in new[] { "desktop.quality", "desktop.fps", "desktop.fullscreen" }) PlayerPrefs.DeleteKey(key);
   return Game.Open("Waterfront", frames);
  }
  /// <summary>Puts the visitor at (x, z) through ResetVisitor, keeping the scene's own spawn.</summary>
  static void Place(float x, float z) {
   var spawn = World.Visitor.SpawnPoint; World.Visitor.SpawnPoint = new Vector3(x, .15f, z);
   World.Visitor.ResetVisitor(); World.Visitor.SpawnPoint = spawn;
  }
  /// <summary>
  /// Checks done before every frame and stops after at most `most` frames. It never fails by
  /// itself; the asserts that follow decide.
  /// </summary>
  static void FramesUntil(Garrito.Player.Commands game, System.Func<bool> done, int most) { for (int i = 0; i < most && !done(); i++) game.Frames(1); }

  [Fact] public void WalkAndGuidedWalkIntoTheLobby() {
   var game = Open(1);
   // One frame after opening, the world is not ready yet and its status text is shown. By 30
   // frames it is ready.
   Assert.False(World.Ready);
   Assert.Contains(World.Status, Game.Texts());
   game.Frames(30);
   Assert.True(World.Ready);
   Assert.StartsWith("Набережная", Status()); Assert.EndsWith("Баланс", Status());
   Assert.Equal("Ожидание", World.Lobby.State);
   game.Run("key W 30");
   // The visitor starts at z 124, and 30 frames of W bring them to about 122.
   Assert.InRange(World.Visitor.transform.position.z, 121.5f, 122.5f);
   game.Run("click Войти в отель");
   Assert.True(World.Visitor.GuidedWalk);
   Assert.Contains("Остановить маршрут  ·  Enter", Game.Buttons());
   // The guided walk carries the visitor past z 80, where the status switches to the lobby and the
   // lobby loads.
   FramesUntil(game, () => World.Visitor.transform.position.z < 80, 1200);
   Assert.StartsWith("Aurelia · холл", Status());
   Assert.Equal("В памяти", World.Lobby.State);
   Assert.True(World.Lobby.IsLoaded);
   // Any move key, here A, ends the guided walk and brings the enter button back.
   game.Run("key A");
   Assert.False(World.Visitor.GuidedWalk);
   Assert.Contains("Войти в отель  ·  Enter", Game.Buttons());
   // Walking back beyond z 104 unloads the lobby within a few frames.
   game.Run("key S 420");
   Assert.True(World.Visitor.transform.position.z > 104);
   game.Frames(3);
   Assert.StartsWith("Набережная", Status());
   Assert.Equal("Ожидание", World.Lobby.State);
   Assert.False(World.Lobby.IsLoaded);
  }

  [Fact] public void MenuBlocksWalkingAndItsSettingsComeBack() {
   // Saved here so the finally block can restore the global frame rate.
   int rate = Application.targetFrameRate;
   var game = Open(30);
   try {
    Screen.fullScreenMode = FullScreenMode.Windowed;
    var hud = Game.Find<DesktopHud>();
    game.Run("key Escape");
    Assert.True(hud.MenuOpen);
    game.Run("key W 30");
    // While the menu is open, W does not move the visitor.
    Assert.Equal(124f, World.Visitor.transform.position.z, 2);
    game.Run("click Камера");
    Assert.True(World.Visitor.FirstPerson);
    Assert.Contains("Камера: от первого лица  →", Game.Buttons());
    game.Run("click Качество");
    Assert.Equal(2, hud.QualityPreset);
    game.Run("click Частота");
    Assert.Equal(30, Application.targetFrameRate);
    game.Run("key F11");
    Assert.True(Screen.fullScreen);
    Assert.Contains("Оконный режим  ·  F11", Game.Buttons());
    game.Run("click Продолжить");
    game.Run("key W 30");
    Assert.True(World.Visitor.transform.position.z < 123f);
    game.Run("key M");
    // The return button puts the visitor back at the start, z 124, and closes the menu.
    game.Run("click Вернуться на набережную");
    Assert.False(hud.MenuOpen);
    Assert.Equal(124f, World.Visitor.transform.position.z, 2);

    Screen.fullScreenMode = FullScreenMode.Windowed; Application.targetFrameRate = 60;
    // Reloading the scene after resetting the live values shows that quality 2, 30 FPS and
    // fullscreen came back from the saved settings.
    SceneManager.LoadSceneAsync("Waterfront"); game.Frames(30);
    Assert.Equal(2, Game.Find<DesktopHud>().QualityPreset);
    Assert.EndsWith("Высокий", Status());
    Assert.Equal(30, Application.targetFrameRate);
    Assert.True(Screen.fullScreen);

    game.Run("key Escape");
    game.Run("click Выйти из приложения");
    Assert.True(EngineLoop.QuitRequested);
    // Quitting only sets this flag. Clearing it keeps it from carrying into later checks.
    EngineLoop.QuitRequested = false;
    game.Run("click Вернуться в город");
    game.Frames(2);
    Assert.Equal("NativeCity", SceneManager.GetActiveScene().name);
   } finally { Screen.fullScreenMode = FullScreenMode.Windowed; Application.targetFrameRate = rate; }
  }

  [Fact] public void MobileHudTaps() {
   NativeDevice.ForceMobile = true; int rate = Application.targetFrameRate;
   try {
    var game = Open(30);
    Assert.NotNull(Game.Find<PilotHud>()); Assert.Null(Game.Find<DesktopHud>());
    Assert.NotNull(Drawn("Набережная · Belnolia Ocean Resort"));
    game.Run("click Пройти к холлу");
    Assert.True(World.Visitor.GuidedWalk);
    Assert.NotNull(Drawn("Остановиться"));
    game.Run("click Меню");
    Assert.NotNull(Drawn("Холл: Ожидание"));
    Assert.True(World.Visitor.InputBlocked);
    game.Run("click Камера от первого лица");
    Assert.True(World.Visitor.FirstPerson);
    Assert.Null(Drawn("Холл:"));
    game.Run("click Меню");
    // The limit button switches between 30 and 60, so the expected value is whichever one is not
    // active now.
    int limit = Application.targetFrameRate == 30 ? 60 : 30;
    game.Run("click Лимит");
    Assert.Equal(limit, Application.targetFrameRate);
    Assert.NotNull(Drawn("Лимит: " + limit + " FPS"));

    // A resource path that cannot load, plus a move to z 50, produces the load-error state.
    // Restoring the path and pressing retry then loads the lobby.
    World.Lobby.Resource = "World/no-such-lobby"; Place(0, 50);
    game.Frames(5);
    Assert.NotNull(Drawn("Belnolia · большой холл"));
    Assert.NotNull(Drawn("Холл: Ошибка загрузки"));
    World.Lobby.Resource = "World/aurelia-lobby";
    game.Run("click Повторить загрузку холла");
    game.Frames(3);
    Assert.NotNull(Drawn("Холл: В памяти"));
    game.Run("click Вернуться к началу");
    Assert.Equal(124f, World.Visitor.transform.position.z, 2);
    game.Run("click Меню");
    game.Run("click Вернуться в город");
    game.Frames(2);
    Assert.Equal("NativeCity", SceneManager.GetActiveScene().name);
    // Leaving the waterfront sets the city entry to marina; the finally block sets it back to
    // square.
    Assert.Equal("marina", NativeNavigation.CityEntry);
   } finally { NativeDevice.ForceMobile = false; NativeNavigation.CityEntry = "square"; Application.targetFrameRate = rate; }
  }

  [Fact] public void GuidedWalkAlignsStopsOnArrivalAndOnInput() {
   var game = Open(30);
   Place(3, 120);
   World.Visitor.WalkToLobby();
   FramesUntil(game, () => World.Visitor.transform.position.z < 110, 600);
   // Starting from x 3, the guided walk lines up on x 0, within 0.2, before reaching z 110.
   Assert.InRange(World.Visitor.transform.position.x, -.2f, .2f);
   Place(0, 48);
   World.Visitor.WalkToLobby();
   FramesUntil(game, () => !World.Visitor.GuidedWalk, 200);
   Assert.False(World.Visitor.GuidedWalk);
   // Starting from z 48, the walk ends by itself at about z 43 and stays there afterwards.
   Assert.InRange(World.Visitor.transform.position.z, 42.5f, 43.5f);
   game.Frames(10);
   Assert.InRange(World.Visitor.transform.position.z, 42.5f, 43.5f);
   Place(0, 60);
   // Return starts the walk and D stops it.
   game.Run("key Return");
   Assert.True(World.Visitor.GuidedWalk);
   game.Run("key D");
   Assert.False(World.Visitor.GuidedWalk);
  }

  [Fact] public void EnterStopsTheWalkStartedByTheGuideButton() {
   var game = Open(30);
   game.Run("click Войти в отель"); game.Frames(30);
   game.Run("key Return");
   Assert.False(World.Visitor.GuidedWalk);
   Assert.Contains("Войти в отель  ·  Enter", Game.Buttons());
  }

  [Fact] public void LobbyZoneHoldsAFailedLoadAndDoesNotAlternateInItsBand() {
   var game = Open(30);
   var lobby = World.Lobby;
   Place(0, 100);
   game.Frames(20);
   Assert.Equal("Ожидание", lobby.State);
   Place(0, 90); game.Frames(3);
   Assert.Equal("В памяти", lobby.State);
   Place(0, 100);
   // At z 100 the state stays loaded after arriving from z 90, and stays waiting after arriving
   // from z 110. That band does not switch the state either way.
   for (int i = 0; i < 20; i++) { game.Frames(1); Assert.Equal("В памяти", lobby.State); }
   Place(0, 110); game.Frames(5);
   Assert.Equal("Ожидание", lobby.State);
   Place(0, 100);
   for (int i = 0; i < 20; i++) { game.Frames(1); Assert.Equal("Ожидание", lobby.State); }

   lobby.Resource = "World/no-such-lobby";
   Place(0, 60); game.Frames(3);
   Assert.Equal("Ошибка загрузки", lobby.State);
   lobby.Resource = "World/aurelia-lobby";
   // Once a load has failed, fixing the path does not retry on its own. The error state holds for
   // 20 frames and nothing gets loaded.
   for (int i = 0; i < 20; i++) { game.Frames(1); Assert.Equal("Ошибка загрузки", lobby.State); }
   Assert.False(lobby.IsLoaded);
  }

  [Fact] public void VisitorReturnsToTheLastSafePositionWhenAMoveLosesTheFloor() {
   var game = Open(30);
   Place(-39.6f, 110);
   game.Run("key D 30");
   var at = World.Visitor.transform.position;
   Assert.InRange(at.x, -40f, -39f);
   Assert.Equal(0f, at.y, 2);
   // Moving from x -39.6 off the floor is undone. The visitor stays between x -40 and -39 at
   // height 0, the rejected moves are counted, and ground support holds.
   Assert.True(World.Visitor.UnsupportedMoves > 0);
   Assert.True(World.Visitor.HasGroundSupport);
  }

  [Fact] public void OutOfRangeSavedQualityIsClamped() {
   var game = Open(5);
   PlayerPrefs.SetInt("desktop.quality", 7);
   SceneManager.LoadSceneAsync("Waterfront"); game.Frames(30);
   // A saved quality of 7 is clamped to preset 2, which the status shows as its high-quality
   // label.
   Assert.Equal(2, Game.Find<DesktopHud>().QualityPreset);
   Assert.EndsWith("Высокий", Status());
  }
 }
}
