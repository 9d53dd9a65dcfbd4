/*
 * Drives the NativeBusiness and NativeFamily scenes through the Player's command runner: each test
 * opens a scene with Game.Open, then sends key presses, clicks and frame steps. It checks the
 * current room or area, the visible texts and buttons, and the scene's own counters. The static
 * business and family fields hold the runner of the last scene opened, so a test must open its
 * scene before it sends commands. The tests cover moving by list and by walking, returning to the
 * hub, the pattern and memory games, position-to-room mapping, colliders and out-of-range indices.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Garrito.Universe.Tests {
 public class BusinessFamilyTests {
  /// <summary>
  /// Set by Business() and Family(), and replaced on each call.
  /// </summary>
  static Player.Commands business, family;
  /// <summary>
  /// Fails the test at once if the scene is not Ready after opening.
  /// </summary>
  static NativeBusiness Business() { business = Game.Open("NativeBusiness", 60); var scene = Game.Find<NativeBusiness>(); Assert.True(scene.Ready); return scene; }
  static NativeFamily Family() { family = Game.Open("NativeFamily", 30); var scene = Game.Find<NativeFamily>(); Assert.True(scene.Ready); return scene; }
  /// <summary>
  /// Moves the visitor by changing its spawn point and resetting it, so the next frame's room or
  /// area check sees the new place.
  /// </summary>
  static void Put(VisitorMotor visitor, float x, float y, float z) { visitor.SpawnPoint = new Vector3(x, y, z); visitor.ResetVisitor(); }
  /// <summary>
  /// Counts visible buttons whose text is exactly face. A memory card shows either its face or "?".
  /// </summary>
  static int Cards(string face) => Game.Buttons().Count(b => b == face);

  [Fact] public void MediaCentreRoomsFromTheListByWalkingAndBackToSpace() {
   var scene = Business();
   Assert.Equal(13, scene.ResidentCount);
   // A resident whose A and B differ walks. Its start position is kept to show that it moved while
   // the room change ran.
   var walker = Object.FindAll<PromenadeResident>().First(r => r.A != r.B); var start = walker.Body.position;
   business.Run("key Escape");
   // After Escape, eleven buttons start with 0 or 1: the numbered room entries, which match the
   // valid Visit indices 0 to 10.
   Assert.Equal(11, Game.Buttons().Count(b => b.StartsWith("0") || b.StartsWith("1")));
   business.Run("click Зал Demo Day");
   Assert.Equal(7, scene.CurrentRoom);
   Assert.Contains("Продюсерский медиацентр  ·  Зал Demo Day", Game.Texts());
   Assert.Contains(Game.Texts(), t => t.StartsWith("Demo Day — сцена"));
   // Choosing this room from the list places the visitor at (-13, 0, 38).
   Assert.True(Vector3.Distance(new Vector3(-13, 0, 38), scene.Visitor.transform.position) < .01f);
   Assert.NotEqual(start, walker.Body.position);
   // One frame at (2, .3, 21) is enough to update the room to 1. The "key D 40" run then carries
   // the visitor into room 8.
   Put(scene.Visitor, 2, .3f, 21); business.Frames(1);
   Assert.Equal(1, scene.CurrentRoom);
   business.Run("key D 40");
   Assert.Equal(8, scene.CurrentRoom);
   Assert.Contains("Продюсерский медиацентр  ·  Холл инвесторов", Game.Texts());
   business.Run("click Помещения"); business.Run("click Режиссёрская"); business.Run("key S 30");
   Assert.Equal(4, scene.CurrentRoom);
   // Sixty frames are allowed for the switch back to the hub before UniverseHub is looked for.
   business.Run("click В космос"); business.Frames(60);
   Assert.NotNull(Game.Find<UniverseHub>());
  }

  [Fact] public void FamilyAreasFromTheListByWalkingAndBackToSpace() {
   var scene = Family();
   family.Run("key Escape");
   Assert.Equal(5, Game.Buttons().Count(b => b.StartsWith("0")));
   family.Run("click Сад движения");
   Assert.Equal(3, scene.CurrentArea);
   Assert.Contains("Сад движения · демо", Game.Texts());
   Assert.Contains(Game.Texts(), t => t.StartsWith("Сад движения: прогулка"));
   // From (-2, .3, 15), walking with D moves the visitor from area 3 into area 4.
   Put(scene.Visitor, -2, .3f, 15); family.Run("key D 40");
   Assert.Equal(4, scene.CurrentArea);
   Assert.Contains("Тихая гавань · демо", Game.Texts());
   family.Run("click В космос"); family.Frames(60);
   Assert.NotNull(Game.Find<UniverseHub>());
  }

  [Fact] public void PatternGameAnswersAndCyclesThreePatterns() {
   var scene = Family();
   family.Run("key G"); family.Run("click Узор");
   Assert.True(scene.GameOpen);
   // The first pattern alternates ● and ◆, so ◆ is rejected and ● is accepted.
   Assert.Contains("●   ◆   ●   ◆   ?", Game.Texts());
   family.Run("click ◆");
   Assert.Contains("Попробуй ещё. Посмотри, что повторяется.", Game.Texts());
   family.Run("click ●");
   Assert.Contains("Верно! Ты заметил закономерность.", Game.Texts());
   // The second and third patterns take ▲ and ◆. With the first, that makes three completed, and
   // one more Next cycles back to the first pattern.
   family.Run("click Следующее задание"); family.Run("click ▲");
   family.Run("click Следующее задание"); family.Run("click ◆");
   Assert.Equal(3, scene.CompletedPatterns);
   family.Run("click Следующее задание");
   Assert.Contains("●   ◆   ●   ◆   ?", Game.Texts());
   Assert.Contains("Какая фигура продолжит ряд?", Game.Texts());
  }

  [Fact] public void MemoryPairsMatchHideAfterAMismatchFinishAndReset() {
   var scene = Family();
   family.Run("click Игры"); family.Run("click Пары");
   // Cards 0 and 1 differ (● and ▲). They are still shown after 60 frames, and all eight are back
   // to "?" after 10 more.
   scene.PickCard(0); scene.PickCard(1);
   Assert.Equal(1, Cards("●")); Assert.Equal(1, Cards("▲"));
   family.Frames(60);
   Assert.Equal(1, Cards("●"));
   family.Frames(10);
   Assert.Equal(8, Cards("?"));
   // In this deck, the card pairs 0-5, 1-4, 2-7 and 3-6 hold the same face.
   foreach (var (a, b) in new[] { (0, 5), (1, 4), (2, 7), (3, 6) }) { scene.PickCard(a); scene.PickCard(b); }
   Assert.Equal(4, scene.MatchedPairs);
   Assert.Contains("Все пары найдены!", Game.Texts());
   family.Run("click Начать заново");
   Assert.Equal(8, Cards("?"));
   Assert.Contains("Найдено пар: 0 из 4", Game.Texts());
   // The first Escape only closes the game; the area list appears after a second Escape.
   family.Run("key Escape");
   Assert.False(scene.GameOpen);
   Assert.DoesNotContain("01  Площадь открытий", Game.Buttons());
   family.Run("key Escape");
   Assert.Contains("01  Площадь открытий", Game.Buttons());
  }

  [Fact] public void RoomAndAreaFollowPositionAsTheCodeSays() {
   var media = Business();
   // Each tuple is x, z and the expected room; y stays at .3.
   foreach (var (x, z, room) in new[] { (0f, -25f, 0), (0f, 30f, 1), (-10f, 30f, 6), (-10f, 40f, 7), (10f, 30f, 8), (10f, 45f, 9), (10f, 60f, 10) }) {
    Put(media.Visitor, x, .3f, z); business.Frames(1);
    Assert.Equal(room, media.CurrentRoom);
   }
   // Room 3 is checked at a raised y of 5.3 after Visit(3), with two frames stepped.
   media.Visit(3); Put(media.Visitor, -11, 5.3f, 5); business.Frames(2);
   Assert.Equal(3, media.CurrentRoom);
   var home = Family();
   foreach (var (x, z, area) in new[] { (0f, -20f, 0), (-5f, 0f, 1), (4f, 0f, 2), (-4f, 20f, 3), (4f, 20f, 4) }) {
    Put(home.Visitor, x, .3f, z); family.Frames(1);
    Assert.Equal(area, home.CurrentArea);
   }
  }

  [Fact] public void OnlyTheLobbyHasSolidSideWallsAndStandingResidentsStandClearOfFurniture() {
   Business();
   var colliders = Object.FindAll<Collider>().Where(c => c.enabled).ToList();
   // Exactly two enabled colliders are named West wall or East wall, both centred at y 2.5.
   Assert.Equal(new[] { 2.5f, 2.5f }, colliders.Where(c => c.name == "West wall" || c.name == "East wall").Select(c => c.bounds.center.y));
   // Residents with A equal to B stand still. The point .3 above each body must lie inside no
   // enabled collider outside that resident.
   foreach (var resident in Object.FindAll<PromenadeResident>().Where(r => r.A == r.B))
    Assert.DoesNotContain(colliders, c => !c.transform.IsChildOf(resident.transform) && c.bounds.Contains(resident.Body.position + Vector3.up * .3f));
  }

  [Fact] public void VisitIgnoresIndicesOutOfRange() {
   var media = Business(); media.Visit(2); var at = media.Visitor.transform.position;
   // Index -1 and 11 are outside the eleven rooms, and 5 is outside the family areas. Each Visit
   // must leave the room or area and the position unchanged.
   media.Visit(-1); media.Visit(11);
   Assert.Equal(2, media.CurrentRoom); Assert.Equal(at, media.Visitor.transform.position);
   var home = Family(); home.Visit(4); at = home.Visitor.transform.position;
   home.Visit(-1); home.Visit(5);
   Assert.Equal(4, home.CurrentArea); Assert.Equal(at, home.Visitor.transform.position);
  }

  [Fact] public void PicksAreIgnoredWhileAMismatchShowsAndOnMatchedCards() {
   var scene = Family();
   family.Run("click Игры"); family.Run("click Пары");
   // Picking card 5 while 0 and 1 show a mismatch is ignored, so six cards stay "?".
   scene.PickCard(0); scene.PickCard(1); scene.PickCard(5);
   Assert.Equal(0, scene.MatchedPairs); Assert.Equal(6, Cards("?"));
   family.Frames(70);
   // After 70 frames the mismatch is hidden. Cards 0 and 5 match, a second pick of 0 is ignored
   // and 1 turns alone, leaving two ●, one ▲ and five "?".
   scene.PickCard(0); scene.PickCard(5); scene.PickCard(0); scene.PickCard(1);
   Assert.Equal(1, scene.MatchedPairs);
   Assert.Equal(2, Cards("●")); Assert.Equal(1, Cards("▲")); Assert.Equal(5, Cards("?"));
  }

  [Fact] public void ARepeatedRightAnswerCountsOnce() {
   var scene = Family();
   // Both right answers return true, but the count rises once. After NextPattern, ▲ answers the
   // second pattern.
   Assert.True(scene.ChoosePattern("●")); Assert.True(scene.ChoosePattern("●"));
   Assert.Equal(1, scene.CompletedPatterns);
   scene.NextPattern(); scene.ChoosePattern("▲");
   Assert.Equal(2, scene.CompletedPatterns);
  }
 }
}
