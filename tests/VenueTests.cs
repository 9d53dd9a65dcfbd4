/*
 * Drives the city scene through the player command runner and checks its venues: the wheel ride,
 * the rhythm bar, the pub door, the hall with its seats and crowd, the interview set, and the bank
 * and mall staff. Each test opens the city through Go and then reads state back from the city's
 * Activities, Hall and venue objects, as well as from the on-screen texts and buttons. Some tests
 * call StepRide, PressPad, BeginRide or Sit directly instead of sending keys and frames. This lets
 * phase changes, round counters and refusals be checked exactly, without waiting in real time.
 */
using System;
using System.Linq;
using Garrito.Player;
using UnityEngine;
using Xunit;

namespace Garrito.Universe.Tests {
 public class VenueTests {
  /// <summary>Starts the city on the square and takes the place key from the places list.</summary>
  static NativeCity Go(out Commands game, string key) {
   var city = Game.OpenCity(out game);
   game.Run("key Escape"); game.Run("key " + key); game.Frames(60);
   return city;
  }

  /// <summary>
  /// The visitor's world position, compared against expected landing spots with a small distance
  /// tolerance.
  /// </summary>
  static Vector3 At(NativeCity city) => city.Visitor.transform.position;
  /// <summary>
  /// GetComponentsInChildren includes root's own Transform, so root itself can match. First throws
  /// when no name matches, so a missing part fails the test right here.
  /// </summary>
  static Transform Child(Component root, string name) => root.GetComponentsInChildren<Transform>().First(t => t.name == name);

  [Fact] public void WheelBoardsClimbsArrivesAndLetsTheVisitorOutAsTheyWere() {
   var city = Go(out var game, "Alpha0");
   Assert.Contains("FRESH EYE", Game.Texts()); Assert.Contains("E · Сесть в капсулу", Game.Buttons());
   // C switches to first person before boarding, so the later check shows that leaving the capsule
   // keeps that view.
   game.Run("key C"); Assert.True(city.Visitor.FirstPerson);
   var ride = city.Activities;
   game.Run("key E");
   Assert.True(ride.Riding); Assert.Contains("Заходим в стеклянную капсулу…", Game.Texts());
   // 160 frames carry the ride out of boarding into riding. The 1200 frames after that reach the
   // point where the height text reads 20%.
   game.Frames(160);
   Assert.Equal("riding", ride.RidePhase);
   game.Frames(1200);
   Assert.Contains(Game.Texts(), t => t.StartsWith("Высота ") && t.Contains(" м · 20%"));
   Assert.True(city.Visitor.View.transform.position.y > 3.5f);
   while (ride.RideProgress < .5f) ride.StepRide(.15f);
   game.Frames(1);
   Assert.Contains(Game.Texts(), t => t.StartsWith("Высота 7") && t.Contains(" м · 50%"));
   Assert.True(city.Visitor.View.transform.position.y > 70);
   while (ride.RidePhase == "riding") ride.StepRide(.15f);
   game.Frames(1);
   Assert.Equal("arrived", ride.RidePhase);
   Assert.Contains("Мы вернулись на посадочную площадку.", Game.Texts());
   game.Run("click Выйти из капсулы");
   Assert.False(ride.Riding);
   // The visitor is let out at the platform spot (10, 0, -72.5), within 0.4.
   Assert.True(Vector3.Distance(new Vector3(10, 0, -72.5f), At(city)) < .4f);
   Assert.True(city.Visitor.FirstPerson);
   // Pressing E again and then clicking the finish button after the ride has arrived must not
   // restart it. The phase stays arrived and the exit button is still offered.
   game.Run("key E"); game.Frames(200);
   game.Run("click Завершить поездку");
   Assert.Equal("arrived", ride.RidePhase); Assert.Contains("Выйти из капсулы", Game.Buttons());
  }

  [Fact] public void RhythmBarPlaysThreeRoundsRestartsOnAMissAndStopsWhenLeft() {
   var city = Go(out var game, "F");
   var bar = city.Activities;
   Assert.Contains("FRESH BAR · ПОЙМАЙ РИТМ", Game.Texts());
   // The pad sequence each round expects: three pads, then four, then five.
   string[][] rounds = { new[] { "1", "2", "3" }, new[] { "3", "1", "2", "1" }, new[] { "2", "3", "1", "3", "2" } };
   for (int r = 0; r < 3; r++) {
    game.Run("click Послушать мелодию");
    Assert.True(bar.Demonstrating);
    game.Frames(300);
    Assert.False(bar.Demonstrating);
    // In the second round the melody starts 3, 1, so pressing 3 then 2 is a miss. The retry text
    // appears, and the full sequence played afterwards still completes the round.
    if (r == 1) {
     game.Run("key Alpha" + rounds[1][0]); game.Run("key Alpha2");
     Assert.Contains(Game.Texts(), t => t.Contains("Попробуй ещё раз"));
    }
    // The third round clicks the on-screen pad buttons instead of number keys, so both input paths
    // count toward a round.
    foreach (var pad in rounds[r]) game.Run(r == 2 ? "click " + pad + " · " : "key Alpha" + pad);
    Assert.Equal(r + 1, bar.CompletedRounds);
   }
   Assert.Contains(Game.Texts(), t => t.Contains("Все три мелодии собраны! Отличный ритм."));
   game.Run("click Сыграть заново");
   Assert.Equal(0, bar.CompletedRounds); Assert.True(bar.Demonstrating);
   // Holding Shift+S for 90 frames walks the visitor away, which must end the demonstration that
   // the replay started.
   game.Run("key LeftShift+S 90");
   Assert.False(bar.Demonstrating);
  }

  [Fact] public void PubDoorSwingsOpenAndTheBarTakesTheVisitorInside() {
   var city = Go(out var game, "Alpha9");
   Assert.Contains("E · Осмотреть бар", Game.Buttons());
   game.Frames(60);
   // The pub door's local yaw settles at 100 degrees, within 1.
   Assert.Equal(100, Child(city.GetVenue("pub"), "ride-pub-door(Clone)").localRotation.eulerAngles.y, 1f);
   game.Run("key E");
   // E moves the visitor inside the bar, to (65, 0, -48.4).
   Assert.True(Vector3.Distance(new Vector3(65, 0, -48.4f), At(city)) < .4f);
  }

  [Fact] public void HallSeatsPlaysPausesStandsOpensDoorsAndSeatsItsAudience() {
   var city = Go(out var game, "H");
   var hall = city.Hall;
   Assert.Contains("Нова Холл · H", Game.Buttons());
   Assert.True(hall.DoorOpen > .9f);
   // The hall opens with 160 seated audience members and 16 walkers.
   Assert.Equal(160, hall.Crowd.AudienceCount); Assert.Equal(16, hall.Crowd.WalkersCount);
   var entry = At(city);
   game.Run("key H");
   game.Run("click Середина"); game.Frames(1);
   Assert.True(hall.Seated);
   game.Run("key H");
   // After seating in the middle, pressing H again shows the seat label, row 13, seat 32.
   Assert.Contains(Game.Texts(), t => t.Contains("Ряд 13 · место 32"));
   game.Run("click Смотреть выступление"); game.Frames(5);
   Assert.True(hall.Playing);
   game.Run("click Пауза");
   Assert.False(hall.Playing);
   game.Run("key X");
   Assert.False(hall.Seated);
   // Standing with X returns the visitor to the exact spot they entered from, within 1 cm.
   Assert.True(Vector3.Distance(entry, At(city)) < .01f);
  }

  [Fact] public void HallWalkerHaltsForTheVisitorWhileTheOthersWalk() {
   var city = Go(out var game, "H");
   var crowd = city.Hall.Crowd;
   var halted = crowd.Walkers[0]; var walking = crowd.Walkers[2];
   // A point 0.6 further along the walkers' route than walker 0. Placing the visitor there facing
   // 270 puts them in that walker's path, while walker 2 is elsewhere on the route.
   var ahead = NativeHallCrowd.Route(halted.progress + .6f, 0);
   Game.Teleport(city, game, ahead.x, ahead.z, 270);
   Vector3 stopped = halted.position, moving = walking.position;
   game.Frames(60);
   Assert.True(halted.stationary); Assert.Equal(stopped, halted.position);
   Assert.True(Vector3.Distance(moving, walking.position) > .5f);
  }

  [Fact] public void InterviewActorsStandAtTheSetWithTheMicrophoneInHandAndMove() {
   Go(out var game, "T");
   var interview = Game.Find<NativeInterview>();
   Assert.True(interview.Ready); Assert.Equal(3, interview.ActorCount);
   var journalist = Child(interview, "Journalist");
   var hand = Child(journalist, "RightHand"); var head = Child(journalist, "Head");
   var mic = Child(interview, "prop-tv-microphone(Clone)");
   Assert.Equal(hand.position, mic.position);
   Vector3 reach = hand.position; Quaternion turn = head.localRotation;
   // Each frame's small turn lands on the rig's pose, so a head never drifts from where it started.
   var heads = new[] { journalist, Child(interview, "Guest"), Child(interview, "Camera operator") }.Select(actor => Child(actor, "Head")).ToArray();
   var start = heads.Select(h => h.localRotation).ToArray();
   for (int frame = 0; frame < 600; frame += 30) {
    game.Frames(30);
    // The angle between two rotations is 2·acos(|dot|). Clamping the dot to 1 keeps rounding from
    // giving NaN. Every 30 frames over 600, each head stays within 8 degrees of its start.
    for (int i = 0; i < heads.Length; i++) Assert.InRange(2 * Math.Acos(Math.Min(1, Math.Abs(Quaternion.Dot(start[i], heads[i].localRotation)))) * Mathf.Rad2Deg, 0, 8);
   }
   Assert.Equal(hand.position, mic.position);
   // The hand and head did move, so the pose is animated rather than frozen, and the microphone
   // followed the hand.
   Assert.NotEqual(reach, hand.position); Assert.NotEqual(turn, head.localRotation);
  }

  [Fact] public void BankHasTwoSwayingEmployeesAndTheMallThree() {
   var city = Go(out var game, "Alpha1");
   var bank = Game.Find<NativeCommerceStaff>();
   Assert.Equal("bank", bank.Place);
   var first = Child(bank, "bank employee 0"); float yaw = first.localRotation.eulerAngles.y;
   Assert.NotNull(Child(bank, "bank employee 1"));
   // The bank has exactly two employees: 0 and 1 exist, and 2 does not.
   Assert.DoesNotContain(bank.GetComponentsInChildren<Transform>(), t => t.name == "bank employee 2");
   game.Frames(20);
   // After 20 frames the first employee's yaw has changed but stays within about 3 degrees of 90.
   Assert.NotEqual(yaw, first.localRotation.eulerAngles.y); Assert.Equal(90, first.localRotation.eulerAngles.y, 3.01f);
   game.Run("key Escape"); game.Run("key Alpha2"); game.Frames(20);
   var mall = UnityEngine.Object.FindAll<NativeCommerceStaff>().First(s => s.Place == "mall");
   Assert.Equal(3, mall.GetComponentsInChildren<Transform>().Count(t => t.name.StartsWith("mall employee ")));
  }

  [Fact] public void BeginRideRefusesASecondRideAndAVenueThatIsNotTheWheel() {
   var city = Go(out var game, "Alpha0");
   var ride = city.Activities;
   // A venue other than the wheel is refused and leaves Riding false. The wheel is accepted once,
   // and a second start during the ride is refused.
   Assert.False(ride.BeginRide(city.GetVenue("party")));
   Assert.False(ride.Riding);
   Assert.True(ride.BeginRide(city.GetVenue("wheel")));
   Assert.False(ride.BeginRide(city.GetVenue("wheel")));
  }

  [Fact] public void StepRideClampsLongStepsAndIgnoresNegativeOrNonFiniteOnes() {
   var city = Go(out var game, "Alpha0");
   var ride = city.Activities;
   ride.BeginRide(city.GetVenue("wheel"));
   // A 100 s step is clamped, so the ride is still boarding after it.
   ride.StepRide(100);
   Assert.Equal("boarding", ride.RidePhase);
   for (int i = 0; i < 15; i++) ride.StepRide(.15f); // 2.4 s of the 2.5 s boarding
   // Negative, NaN and infinite steps change nothing. The phase stays boarding until the next
   // ordinary 0.15 s step pushes it into riding.
   foreach (var dt in new[] { -1f, float.NaN, float.PositiveInfinity }) ride.StepRide(dt);
   Assert.Equal("boarding", ride.RidePhase);
   ride.StepRide(.15f);
   Assert.Equal("riding", ride.RidePhase);
  }

  [Fact] public void PressPadRefusesOutOfRangePadsAndInputDuringADemonstration() {
   var city = Go(out var game, "F");
   var bar = city.Activities;
   // Only pads 0 to 2 exist, so -1 and 3 are refused.
   Assert.False(bar.PressPad(-1)); Assert.False(bar.PressPad(3));
   game.Run("click Послушать мелодию");
   Assert.False(bar.PressPad(0));
   game.Frames(200);
   // Pads 0, 1, 2 are the first melody, the same as keys 1, 2, 3 in the round table above.
   Assert.True(bar.PressPad(0)); Assert.True(bar.PressPad(1)); Assert.True(bar.PressPad(2));
   Assert.Equal(1, bar.CompletedRounds);
  }

  [Fact] public void SitRefusesFarOrObscuredAndKeepsTheFirstWalkingSpotAcrossRows() {
   var city = Go(out var game, "H");
   var hall = city.Hall;
   Game.Teleport(city, game, -60, -18, 270);
   // From (-60, -18) the seat is too far away, so Sit is refused.
   Assert.False(hall.Sit(2));
   Game.Teleport(city, game, -78, -21, 200);
   game.Run("key Escape");
   // From the spot near the hall, Sit is refused after one Escape and accepted after a second.
   // This is the obscured case named by the test.
   Assert.False(hall.Sit(2));
   game.Run("key Escape");
   Assert.True(hall.Sit(2)); game.Frames(2);
   // Moving straight from seat 2 to seat 23 keeps the first walking spot. Standing therefore
   // returns to (-78, -21) facing 200, not somewhere near the second row.
   Assert.True(hall.Sit(23)); game.Frames(2);
   hall.Stand(); game.Frames(2);
   Assert.True(Vector3.Distance(new Vector3(-78, 0, -21), At(city)) < .4f);
   Assert.Equal(200, city.Visitor.View.transform.eulerAngles.y, 1f);
  }

  [Fact] public void AudienceNeverTakesTheVisitorSeatsAndIsTheSameOnEveryRun() {
   string Seated() {
    var city = Go(out _, "H");
    var audience = city.Hall.Crowd.Audience;
    // Seat ids whose remainder by 64 is 31 are the visitor's, and no audience member may hold one.
    Assert.DoesNotContain(audience, p => p.seatId % 64 == 31);
    return string.Join(",", audience.Select(p => p.seatId + ":" + p.model));
   }
   // Two separate openings must give the same seat-and-model list, so the audience layout does not
   // vary between runs.
   Assert.Equal(Seated(), Seated());
  }

  [Fact] public void ReachKeepsTheHandOnAReachableTarget() {
   Go(out var game, "T");
   var journalist = Child(Game.Find<NativeInterview>(), "Journalist");
   var hand = Child(journalist, "LeftHand");
   var target = new Vector3(-8f + .77f, .215f + 1.02f, 7f - .18f); // its free hand, bobbing 4 cm up and down
   for (int i = 0; i < 4; i++) {
    game.Frames(17);
    // X and z must match within 2 mm. Y is allowed 4.1 cm so the hand's bob still passes.
    Assert.Equal(target.x, hand.position.x, .002f); Assert.Equal(target.z, hand.position.z, .002f);
    Assert.Equal(target.y, hand.position.y, .041f);
   }
  }
 }
}
