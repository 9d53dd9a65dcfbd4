// Engine stand-in: AudioListener, the ear a camera carries (nothing is heard).
namespace UnityEngine
{
    public class AudioListener : Behaviour { }
}
