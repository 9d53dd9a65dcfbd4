/*
 * Drives the native cinema scene through keyboard and click commands, then checks its programme,
 * playback, saved watch positions and hall controls. Each test starts from Open, which clears
 * every film's saved time and the mute flag, loads the scene and requires the cinema to report
 * Ready. Saved positions live in PlayerPrefs under "native.cinema.time." plus the film id, so
 * tests seed or read them directly to see when a film resumes, when a time is stored and when it
 * is reset. Playback moves forward with game.Frames, and a few tests call the cinema's methods or
 * private callbacks directly.
 */
using System.Linq;
using System.Reflection;
using Garrito.Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using Xunit;

namespace Garrito.Universe.Tests {
 public class CinemaTests {
  /// <summary>
  /// Key of the saved position for film index 0; tests seed it to decide whether Watch resumes, and
  /// read it back to see what was stored.
  /// </summary>
  const string Signal = "native.cinema.time.signal"; // first film, 24 s long

  /// <summary>
  /// The deletions come after Reset so a still-running cinema cannot write a time back; the four
  /// ids cover the four films the first test counts, so no test inherits a saved position or a
  /// muted hall.
  /// </summary>
  static NativeCinema Open(out Commands game) {
   EngineLoop.Reset(); // a cinema left by an earlier test saves its time as it goes
   foreach (var id in new[] { "signal", "night-market", "harbor", "moon-dance" }) PlayerPrefs.DeleteKey("native.cinema.time." + id);
   PlayerPrefs.DeleteKey("native.cinema.muted");
   game = Game.Open("NativeCinema");
   var cinema = Game.Find<NativeCinema>();
   Assert.True(cinema.Ready);
   return cinema;
  }

  /// <summary>
  /// Matches only lines titled with film 0, so tests that read it keep the first film selected; it
  /// yields null when no such line is shown.
  /// </summary>
  static string Status => Game.Texts().FirstOrDefault(t => t.StartsWith("Последний сигнал · "));

  [Fact] public void ProgrammeOpensSelectsAndShowsTheFilm() {
   var cinema = Open(out var game);
   Assert.Equal(4, cinema.Films.Length);
   // The programme is hidden at start and M shows it; its buttons count from 1 while Selected
   // counts from 0, so key Alpha3 selects index 2.
   Assert.DoesNotContain("2 · Ночной рынок", Game.Buttons());
   game.Run("key M");
   Assert.Contains("2 · Ночной рынок", Game.Buttons());
   game.Run("key Alpha3");
   Assert.Equal(2, cinema.Selected);
   Assert.Contains("Документальное кино · 0:36\nДокументальный\n\nОдин день из жизни набережной: рыбаки, катера и рассвет над водой.\n\nGarrito Docs", Game.Texts());
   // Worked fit: 96 / 600 = 0.16 and 400 × 0.16 = 64, so the box height limits the poster and its
   // width stays under 122.
   var poster = UnityEngine.Object.FindAll<UnityEngine.UI.RawImage>().First(r => r.name == "Film poster").rectTransform;
   Assert.Equal(new Vector2(64, 96), poster.sizeDelta); // a 400×600 poster fits the 122×96 box by height
   game.Run("key Escape");
   Assert.DoesNotContain("1 · Последний сигнал", Game.Buttons());
   game.Run("click Программа");
   // A saved 5.5 s is above 5, so film 1 offers resume; exactly 5 s on film 0 does not, leaving
   // only the plain watch button.
   PlayerPrefs.SetFloat("native.cinema.time.night-market", 5.5f);
   game.Run("click 2 · Ночной рынок");
   Assert.Equal(1, cinema.Selected);
   Assert.Contains("Продолжить просмотр", Game.Buttons());
   PlayerPrefs.SetFloat(Signal, 5f);
   game.Run("key Alpha1");
   Assert.DoesNotContain("Продолжить просмотр", Game.Buttons());
   Assert.Contains("Смотреть", Game.Buttons());
  }

  [Fact] public void WatchPlaysPausesSeeksEndsAndFallsBackToThePoster() {
   var cinema = Open(out var game);
   game.Run("click Смотреть");
   game.Frames(2);
   Assert.True(cinema.Playing);
   Assert.Equal("Последний сигнал · Просмотр · 0:00 / 0:24", Status);
   game.Run("key Space");
   Assert.False(cinema.Playing);
   Assert.StartsWith("Последний сигнал · Пауза · ", Status);
   game.Run("key Space");
   Assert.True(cinema.Playing);
   double before = cinema.PlaybackTime;
   // Arrow right seeks 10 s ahead; the 0.2 s slack covers frames that play during the seek.
   game.Run("key RightArrow");
   Assert.InRange(cinema.PlaybackTime - before, 10, 10.2);
   game.Run("click −10 с"); game.Frames(1);
   Assert.InRange(cinema.PlaybackTime - before, 0, 0.2);
   // Two +10 jumps put playback near 20 of 24 s; the saved time is then set to 12 so the end can
   // be seen resetting it, and 240 frames run past the end.
   game.Run("click +10 с"); game.Frames(1); game.Run("click +10 с");
   PlayerPrefs.SetFloat(Signal, 12);
   game.Frames(240);
   Assert.False(cinema.Playing);
   Assert.Equal("Просмотр завершён · выбери следующую историю", cinema.State);
   // The −1 default proves the key still exists and was written as 0.
   Assert.Equal(0, PlayerPrefs.GetFloat(Signal, -1));

   // With the video path broken, preparation fails: the state reports it, Prepared stays false and
   // the hall screen shows that film's poster texture.
   cinema.Films[1].video = "missing.mp4";
   game.Run("key M"); game.Run("key Alpha2"); game.Run("click Смотреть · Space");
   game.Frames(2);
   Assert.StartsWith("Не удалось открыть видео", cinema.State);
   Assert.False(cinema.Prepared);
   Assert.Same(Resources.Load<Texture2D>(cinema.Films[1].poster), Game.Find<NativeCinemaHall>().Screen.sharedMaterial.mainTexture);
  }

  [Fact] public void HallControlsMuteSeatsFullViewAndPanels() {
   var cinema = Open(out var game);
   game.Run("click Звук");
   Assert.True(cinema.Muted);
   Assert.True(cinema.GetComponent<AudioSource>().mute);
   Assert.Equal(1, PlayerPrefs.GetInt("native.cinema.muted"));
   Assert.Contains("Без звука", Game.Buttons());
   // Seat 1 is the default; C opens the seat choice, the left button picks seat 0 and C closes it
   // again.
   Assert.Equal(1, cinema.Seat);
   game.Run("key C");
   game.Run("click Слева");
   game.Run("key C");
   Assert.Equal(0, cinema.Seat);
   // 120 frames give the camera time to reach seat 0, within 0.05.
   game.Frames(120);
   var camera = UnityEngine.Object.FindAll<Camera>().First(c => c.name == "Cinema camera").transform;
   Assert.True(Vector3.Distance(NativeCinemaHall.Seats[0], camera.position) < 0.05f);
   game.Run("key F");
   Assert.True(cinema.FullView);
   // Full view leaves the hall camera with culling mask 0, so it draws no layers.
   Assert.Equal(0, camera.GetComponent<Camera>().cullingMask);
   game.Run("click Вернуться в зал");
   Assert.False(cinema.FullView);
   game.Run("key H");
   Assert.DoesNotContain("В космос", Game.Buttons());
   game.Run("click Панели");
   Assert.Contains("В космос", Game.Buttons());
   game.Run("click Смотреть · Space");
   // While playing, the panels are still shown after 240 frames and gone after 360, so they hide
   // on their own between those points as the film plays on.
   game.Frames(60 * 4);
   Assert.Contains("В космос", Game.Buttons());
   game.Frames(60 * 2);
   Assert.DoesNotContain("В космос", Game.Buttons());
   Assert.True(cinema.Playing);

   Game.Open("NativeCinema");
   Assert.True(Game.Find<NativeCinema>().Muted);
  }

  [Fact] public void ProgrammeOpenedWhileThePanelsHideShowsThem() {
   var cinema = Open(out var game);
   game.Run("click Смотреть · Space");
   game.Frames(60 * 6);
   Assert.DoesNotContain("В космос", Game.Buttons());
   game.Run("key M");
   Assert.Contains("1 · Последний сигнал", Game.Buttons());
   Assert.StartsWith("Последний сигнал · Выбор фильма", Status);
  }

  [Fact] public void PausingTheAppSavesTheTimeAndComingBackResumes() {
   var cinema = Open(out var game);
   game.Run("click Смотреть");
   game.Frames(2);
   game.Run("key RightArrow");
   // An application pause stops playback, sets the state and stores about 10 s; a reopened scene
   // offers resume and continues within 0.1 s of it.
   EngineLoop.SendApplicationPause(true);
   Assert.False(cinema.Playing);
   Assert.Equal("Пауза", cinema.State);
   float saved = PlayerPrefs.GetFloat(Signal);
   Assert.InRange(saved, 10, 10.2f);
   EngineLoop.SendApplicationPause(false);

   game = Game.Open("NativeCinema");
   cinema = Game.Find<NativeCinema>();
   game.Run("key M");
   Assert.Contains("Продолжить просмотр", Game.Buttons());
   game.Run("click Продолжить просмотр");
   game.Frames(2);
   Assert.True(cinema.Playing);
   Assert.InRange(cinema.PlaybackTime, saved, saved + 0.1);
  }

  [Fact] public void LeavingSavesAndReturnsToTheUniverse() {
   var cinema = Open(out var game);
   // Alpha4 selects film index 3, so leaving for the universe stores its time under the moon-dance
   // key.
   game.Run("key M"); game.Run("key Alpha4"); game.Run("click Смотреть");
   game.Frames(2);
   game.Run("key RightArrow");
   game.Run("click В космос");
   game.Frames(5);
   Assert.Equal("Universe", SceneManager.GetActiveScene().name);
   Assert.NotNull(Game.Find<UniverseHub>());
   Assert.InRange(PlayerPrefs.GetFloat("native.cinema.time.moon-dance"), 10, 10.2f);
  }

  [Fact] public void ResumesOnlyBetweenFiveSecondsAndFiveBeforeTheEnd() {
   var cinema = Open(out var game);
   // Pairs of stored time and expected start for the 24 s film: only values strictly between 5 and
   // 19 resume, so 4.9 and 19.1 start at 0 while 18.9 and 5.1 start where saved.
   foreach (var (saved, start) in new[] { (4.9f, 0f), (19.1f, 0f), (18.9f, 18.9f), (5.1f, 5.1f) }) {
    cinema.SelectFilm(0);
    PlayerPrefs.SetFloat(Signal, saved);
    cinema.Watch();
    game.Frames(1);
    Assert.True(cinema.Prepared);
    Assert.InRange(cinema.PlaybackTime, start, start + 0.05);
   }
  }

  [Fact] public void SeekStaysWithinTheFilm() {
   var cinema = Open(out var game);
   cinema.Watch(); game.Frames(2); game.Run("key Space");
   // Space has paused playback so time does not drift; three 10 s seeks would reach 30 s but are
   // held at 24 − 0.15 = 23.85, and a −100 seek stops at 0.
   for (int i = 0; i < 3; i++) { cinema.Seek(10); game.Frames(1); }
   Assert.Equal(24 - 0.15, cinema.PlaybackTime, 3);
   cinema.Seek(-100); game.Frames(1);
   Assert.Equal(0, cinema.PlaybackTime);
  }

  [Fact] public void SaveStoresNothingBeforePreparationAndZeroNearTheEnd() {
   var cinema = Open(out var game);
   PlayerPrefs.SetFloat(Signal, 7);
   cinema.Watch();
   // Suspending right after Watch, before preparation, leaves the stored 7 untouched; two frames
   // later the film sits paused at 7 s.
   cinema.Suspend();
   Assert.False(cinema.Prepared);
   Assert.Equal(7, PlayerPrefs.GetFloat(Signal));
   game.Frames(2);
   Assert.False(cinema.Playing);
   Assert.Equal(7, cinema.PlaybackTime, 3);
   // Seeks add up: 7 + 14.5 = 21.5 is stored as is, while 21.5 + 0.6 = 22.1, only 1.9 s from the
   // end, stores 0.
   foreach (var (seek, stored) in new[] { (14.5f, 21.5f), (0.6f, 0f) }) {
    cinema.Seek(seek); game.Frames(1);
    cinema.Suspend();
    Assert.Equal(stored, PlayerPrefs.GetFloat(Signal), 3);
   }
  }

  [Fact] public void LateCallbacksFromAReplacedPlayerAreIgnored() {
   var cinema = Open(out var game);
   cinema.Watch(); game.Frames(2);
   // Selecting film 1 and watching again replaces the VideoPlayer component, so the first one is
   // kept for the late callbacks.
   var old = cinema.GetComponent<VideoPlayer>();
   PlayerPrefs.SetFloat("native.cinema.time.night-market", 8);
   cinema.SelectFilm(1);
   cinema.Watch();
   game.Frames(1);
   Assert.NotSame(old, cinema.GetComponent<VideoPlayer>());
   var state = cinema.State;
   // Each private handler gets the old player as source; it must see that player is not the
   // current one and do nothing, so the state, Prepared and film 1's saved 8 s stay as they were.
   var flags = BindingFlags.Instance | BindingFlags.NonPublic;
   typeof(NativeCinema).GetMethod("OnEnd", flags).Invoke(cinema, new object[] { old });
   typeof(NativeCinema).GetMethod("OnError", flags).Invoke(cinema, new object[] { old, "late" });
   typeof(NativeCinema).GetMethod("OnPrepared", flags).Invoke(cinema, new object[] { old });
   Assert.Equal(state, cinema.State);
   Assert.True(cinema.Prepared);
   Assert.Equal(8, PlayerPrefs.GetFloat("native.cinema.time.night-market"));
  }
 }
}
