// Engine stand-in: lets the Player and the tests drive the engine through its internal members.
using System.Runtime.CompilerServices;
[assembly: InternalsVisibleTo("Player")]
[assembly: InternalsVisibleTo("Universe.Tests")]
