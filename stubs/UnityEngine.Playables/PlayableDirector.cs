// Stand-in for UnityEngine.Playables: the program only names the namespace (`using`), so it holds
// just the director component, empty; nothing is played.
namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour { }
}
