using System.Linq;
using Xunit;

namespace Garrito.Universe.Tests {
 public class UniverseHubTests {
  [Fact] public void HubBuildsEveryPlanetOfTheCatalog() {
   Game.Open("Universe");
   var hub = Game.Find<UniverseHub>(); var count = NativeCatalog.Read().planets.Length;
   Assert.Equal(count, hub.LoadedPlanets);
   Assert.Equal(count, UnityEngine.Object.FindAll<PlanetTarget>().Count);
   Assert.Contains(count + " / " + count + " миров · Garrito Universe", Game.Texts());
   Assert.True(hub.Selected >= 0);
  }
 }
}
