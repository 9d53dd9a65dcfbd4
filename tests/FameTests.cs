/*
 * Exercises the NativeFame scene against its market dataset: the market buttons and the creators
 * listed for a chosen market, refusal of a dataset with another schema version, globe and camera
 * placement taken from the dataset's layout with the chosen market turned toward the camera, and
 * mouse-drag rotation of the globe. WithData builds a temporary assets folder holding a copied
 * material and the given fame.json, and points GARRITO_ASSETS at it for the length of one test
 * body. It unloads any loaded fame asset before and after, so the scene reads the new text. Facing
 * scores how squarely a market pin points at the camera.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Garrito.Universe.Tests {
 public class FameTests {
  /// <summary>Runs with Assets/Resources/Native/fame.json replaced by the given text (through GARRITO_ASSETS).</summary>
  static void WithData(string json, Action run) {
   // A new GUID-named folder on each call, so one test's data is never read by another.
   var assets = Path.Combine(Path.GetTempPath(), "garrito-fame-" + Guid.NewGuid().ToString("N"));
   Directory.CreateDirectory(Path.Combine(assets, "Resources", "Native"));
   File.Copy(Path.Combine(Application.dataPath, "Resources", "PilotSurface.mat"), Path.Combine(assets, "Resources", "PilotSurface.mat"));
   File.WriteAllText(Path.Combine(assets, "Resources", "Native", "fame.json"), json);
   // The previous value, possibly null, is kept so the finally block can put it back.
   var before = Environment.GetEnvironmentVariable("GARRITO_ASSETS");
   // Resources.UnloadAsset drops a fame asset left in memory by an earlier load, so the next load
   // goes to the replaced folder.
   Forget();
   Environment.SetEnvironmentVariable("GARRITO_ASSETS", assets);
   // The finally block restores the variable and deletes the folder even when an assertion inside
   // run throws.
   try { run(); }
   finally { Forget(); Environment.SetEnvironmentVariable("GARRITO_ASSETS", before); Directory.Delete(assets, true); }
  }
  static void Forget() { var asset = Resources.Load<TextAsset>("Native/fame"); if (asset) Resources.UnloadAsset(asset); }

  static float Facing(NativeFame fame, int market) {
   var globe = fame.Globe.position;
   // Both vectors are unit length, so the result is a cosine: 1 when the pin points straight at
   // the camera, 0 at right angles, negative on the far side.
   return Vector3.Dot((fame.Pins[market].position - globe).normalized, (Camera.main.transform.position - globe).normalized);
  }

  [Fact] public void ChoosingAMarketShowsItsCreatorsAndSpaceLeads() {
   var game = Game.Open("NativeFame");
   var fame = Game.Find<NativeFame>();
   Assert.True(fame.Ready);
   // The market is located by its city, and the click below uses its title, so both fields must
   // belong to the same entry.
   var japan = Array.FindIndex(fame.Data.markets, m => m.city == "Токио");
   // Each market needs a button whose label holds "title · city" and the flag.
   foreach (var market in fame.Data.markets) Assert.Contains(Game.Buttons(), b => b.Contains(market.title + " · " + market.city) && b.Contains(market.flag));
   game.Run("click Япония");
   Assert.Equal(japan, fame.Selected);
   var texts = Game.Texts();
   foreach (var creator in fame.Data.creators) {
    // A creator line is name, two spaces, then handle; it must be shown exactly for the creators
    // of market "jp", and hidden for every other market's creators.
    bool shown = texts.Contains(creator.name + "  " + creator.handle);
    Assert.Equal(creator.market == "jp", shown);
    if (shown) Assert.Contains(creator.niche + " · аудитория " + creator.audience + " · тон: " + creator.tone, texts);
   }
   game.Run("click В космос"); game.Frames(5);
   Assert.Equal("Universe", SceneManager.GetActiveScene().name);
   Assert.NotNull(Game.Find<UniverseHub>());
  }

  [Fact] public void AnotherSchemaVersionIsRefusedWithAMessage() {
   // Schema version 2 is expected to differ from NativeFame.SchemaVersion, so the scene must stay
   // not ready with no data and no globe, name both versions in its message, and build no market
   // buttons, while still offering the way back to space.
   WithData("{\"schemaVersion\":2,\"markets\":[{\"id\":\"ru\",\"title\":\"Россия\",\"city\":\"Москва\",\"flag\":\"RU\"}],\"creators\":[]}", () => {
    Game.Open("NativeFame");
    var fame = Game.Find<NativeFame>();
    Assert.False(fame.Ready); Assert.Null(fame.Data); Assert.Null(fame.Globe);
    Assert.Contains(Game.Texts(), t => t.Contains("формате 2") && t.Contains("формат " + NativeFame.SchemaVersion));
    Assert.DoesNotContain(Game.Buttons(), b => b.Contains("Москва"));
    Assert.Contains("В космос", Game.Buttons());
   });
  }

  [Fact] public void GlobeStandsWhereLayoutPutsItAndTheChosenMarketFacesTheCamera() {
   // Two markets, one at lat 40 lon 100 and one at lat 0 lon 0. The asserts below expect the
   // desktop globe and camera positions from the layout.
   WithData("{\"schemaVersion\":1,\"markets\":[{\"id\":\"far\",\"title\":\"Дальний\",\"city\":\"Восток\",\"flag\":\"F\",\"lat\":40,\"lon\":100},"
    + "{\"id\":\"zero\",\"title\":\"Нулевой\",\"city\":\"Гвинейский залив\",\"flag\":\"Z\",\"lat\":0,\"lon\":0}],\"creators\":[],"
    + "\"layout\":{\"globeDesktop\":[2,1,0],\"globeMobile\":[0,0,0],\"globeCameraDesktop\":[2,2,-12],\"globeCameraMobile\":[0,0,-9],\"globeMobileScale\":0.5},"
    + "\"controls\":{\"globeDragRadiansPerPixel\":0.005}}", () => {
    var game = Game.Open("NativeFame");
    var fame = Game.Find<NativeFame>();
    Assert.Equal(new Vector3(2, 1, 0), fame.Globe.position);
    Assert.Equal(new Vector3(2, 2, -12), Camera.main.transform.position);
    Assert.Equal(2, fame.Pins.Length);
    game.Run("click Дальний");
    // A cosine above .9999 keeps the pin within about 0.8 degrees of the camera direction; below
    // .5 puts the other pin more than 60 degrees away.
    Assert.True(Facing(fame, 0) > .9999f); Assert.True(Facing(fame, 1) < .5f);
    game.Run("click Нулевой");
    Assert.True(Facing(fame, 1) > .9999f);
    // Seen from the camera, east lies to the right of the front: lon 100 is on the camera's right.
    Assert.True(Vector3.Dot(fame.Pins[0].position - fame.Globe.position, Camera.main.transform.right) > 0);
   });
  }

  [Fact] public void DraggingTurnsTheGlobeByTheDatasetRate() {
   var game = Game.Open("NativeFame");
   var fame = Game.Find<NativeFame>();
   var before = fame.Globe.rotation;
   game.Run("mouse 720 450"); game.Run("mouse down 0"); game.Run("mouse 820 450"); game.Run("mouse up 0");
   // Pixels dragged times the dataset rate, turned into degrees: at a rate of 0.005, the 100-pixel
   // drag gives 0.5 rad, about 28.6 degrees.
   float expected = 100 * fame.Data.controls.globeDragRadiansPerPixel * Mathf.Rad2Deg;
   // The drag turns about the globe's own up axis, so its front turns by the whole angle.
   float turned = MathF.Acos(Mathf.Clamp(Vector3.Dot(before * Vector3.back, fame.Globe.rotation * Vector3.back), -1, 1)) * Mathf.Rad2Deg;
   // Only 0.05 degrees of slack, so the rate must be applied with no extra scaling.
   Assert.InRange(turned, expected - .05f, expected + .05f);
   // A drag that starts on the interface leaves the globe alone.
   before = fame.Globe.rotation;
   game.Run("mouse 100 860"); game.Run("mouse down 0"); game.Run("mouse 300 860"); game.Run("mouse up 0");
   // Exact quaternion equality: not even a small turn is allowed.
   Assert.Equal(before, fame.Globe.rotation);
  }
 }
}
