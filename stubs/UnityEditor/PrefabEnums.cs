// Stand-in for UnityEditor.PrefabUnpackMode and UnityEditor.InteractionMode.
namespace UnityEditor
{
    public enum PrefabUnpackMode
    {
        OutermostRoot,
        Completely
    }

    public enum InteractionMode
    {
        AutomatedAction,
        UserAction
    }
}
