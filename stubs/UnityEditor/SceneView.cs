// Stand-in for UnityEditor.SceneView: the scene view of the editor; it shows nothing.
namespace UnityEditor
{
    public class SceneView : EditorWindow
    {
        static SceneView last;

        public static SceneView lastActiveSceneView => last ??= CreateInstance<SceneView>();

        /// <summary>Frames the selection; false when nothing is selected.</summary>
        public bool FrameSelected() => Selection.activeGameObject != null;
    }
}
