// Stand-in for UnityEngine.Timeline (com.unity.timeline): the program only names the namespace
// (`using`), so it holds just the timeline asset type, empty.
namespace UnityEngine.Timeline
{
    public class TimelineAsset : ScriptableObject { }
}
