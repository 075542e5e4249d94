/*
 * Editor window that turns the selected scene objects into prefabs. CreateGUI builds one row per
 * selected transform from a UXML template, records each row's object in InstanceMappings, and
 * warns about and skips any object found in Shared.UnityObjectList. On confirm, each row's pivot
 * toggle and collider choice are read, the pivot is optionally recentered, the collider is
 * applied, the prefab is created, and a summary dialog follows. The static List field lets the
 * static Open see the rows of the most recently built GUI and close the window when there are
 * none.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace PelneRix
{
    using Object = UnityEngine.Object;

    public class CreatePrefabWindow : EditorWindow
    {
        /// <summary>
        /// Static so the static Open can read the row count; it points at the ScrollView of the
        /// most recently built GUI.
        /// </summary>
        static ScrollView List;
        /// <summary>
        /// Member names must match the Collider dropdown's choices because the value is parsed by
        /// name; an unparsable value leaves the default None, which adds no collider.
        /// </summary>
        private enum ColliderType
        {
            None,
            Box,
            Mesh,
            Sphere,
            Capsule
        }
        /// <summary>
        /// Keyed by each Transform's instance ID, which is also written as the row's name; it is
        /// cleared on every rebuild.
        /// </summary>
        private Dictionary<int, GameObject> InstanceMappings = new Dictionary<int, GameObject>();

        [MenuItem("LORLELOR_DB/CreatePrefab", true, 200)]
        static bool ValidateCreatePrefab()
        {
            return Selection.transforms.Length > 0;
        }


        [MenuItem("LORLELOR_DB/CreatePrefab", false, 200)]
        public static void Open()
        {
            // Read before GetWindow, which creates the window when none exists, and a new window
            // builds its own GUI; an already open window is cleared and rebuilt by hand so its
            // rows follow the current selection.
            bool wasOpen = HasOpenInstances<CreatePrefabWindow>();
            CreatePrefabWindow wnd = GetWindow<CreatePrefabWindow>();
            if (wasOpen)
            {
                wnd.rootVisualElement.Clear();
                wnd.CreateGUI();
            }
            wnd.titleContent = new GUIContent("Create Prefab");
            wnd.minSize = new Vector2(340, 120);
            // If every selected object was rejected, no row exists and the window closes
            // immediately.
            if (List.childCount == 0)
            {
                wnd.Close();
            }
        }

        public void CreateGUI()
        {
            VisualElement root = rootVisualElement;
            VisualElement view = AssetDatabase.LoadAssetAtPath<VisualTreeAsset>(Define.UXML_Asset + "CreatePrefab_UXML.uxml").Instantiate();
            root.Add(view);

            VisualTreeAsset tree = AssetDatabase.LoadAssetAtPath<VisualTreeAsset>(Define.UXML_Asset + "CreatePrefabRow_UXML.uxml");

            List = view.Q<ScrollView>("List");
            List.Clear();
            InstanceMappings.Clear();

            foreach (Transform item in Selection.transforms)
            {
                // Objects created by a Load Bundle operation are tracked in
                // Shared.UnityObjectList; they get a warning instead of a row.
                var obj = Shared.UnityObjectList.Find(x => x.GetInstanceID() == item.gameObject.GetInstanceID());
                if(obj != null)
                {
                    EditorUtility.DisplayDialog("Warning","You cannot create create prefab for" +
                        string.Format("{0}GameObject {1} with Instance ID {2}", System.Environment.NewLine, item.name, item.gameObject.GetInstanceID()) + System.Environment.NewLine + "because it is an instance created by a Load Bundle operation", "OK");
         
                }
                else
                {
                    TemplateContainer row = tree.Instantiate();
                    row.name = item.GetInstanceID().ToString();
                    row.Q<Label>("Name").text = GetGameObjectPath(item);
                    InstanceMappings.Add(item.GetInstanceID(), item.gameObject);
                    List.Add(row);
                }
            }

            Button btnConfirm = view.Q<Button>("Confirm");
            btnConfirm.clicked += OnButtonConfirmed;
        }

        void OnButtonConfirmed()
        {
            Prefab.LocalAssetBundleList();
            var summary = "";
            foreach (VisualElement elem in List.Children())
            {
                string name = elem.Q<Label>("Name").text;
                bool confirmPivot = elem.Q<Toggle>("Pivot").value;
                System.Enum.TryParse(elem.Q<DropdownField>("Collider").value, out ColliderType collSelected);
                
                // The row name holds the instance ID text written in CreateGUI, so parsing it
                // recovers the dictionary key.
                if (int.TryParse(elem.name, out int id))
                {
                    // A destroyed object compares equal to null through Unity's overloaded
                    // equality, so it is skipped.
                    var gameObj = InstanceMappings[id];
                    if(gameObj != null)
                    {
                        if (confirmPivot)
                        {
                            Selection.activeGameObject = Prefab.PivotCenter(gameObj);
                            SceneView.lastActiveSceneView.FrameSelected();
                        }
                        ValidateCollider(name, gameObj, collSelected);
                        summary += "Created " + Prefab.Create(gameObj) + "\n";

                    }
                }   
            }
            // Each created prefab appears on its own line; the text is empty when no row produced
            // a prefab.
            EditorUtility.DisplayDialog("Operation result", summary, "OK");
        }

        void ValidateCollider(string name,GameObject obj, ColliderType type)
        {
            if (type == ColliderType.None)
                return;


            bool hasCollider = obj.TryGetComponent(out Collider coll);
            // The primitive check runs only when a collider already exists. For example, a Cube
            // mesh with a BoxCollider gets a warning and keeps its collider, while a Cube mesh
            // without a collider goes on to AddMeshCollider.
            if (type == ColliderType.Mesh)
            {
                if (hasCollider && obj.TryGetComponent(out MeshFilter meshFilter))
                {
                    string[] PrimitiveTypesList = { "Cube", "Sphere", "Capsule", "Cylinder", "Plane" };
                    if (PrimitiveTypesList.Contains(meshFilter.sharedMesh.name))
                    {
                        EditorUtility.DisplayDialog("Warning!", "The gameobject " + name + " has a MeshFilter component of type primitive (" + meshFilter.sharedMesh.name
                            + ")" + System.Environment.NewLine + "that cannot be combined into a MeshCollider", "OK");
                        return;
                    }
                }
            }

            // NO keeps the existing collider and adds none; YES destroys it immediately, so only
            // the chosen collider is added.
            if (hasCollider)
            {
                if (EditorUtility.DisplayDialog("Warning!", "The gameobject " + name + " already has a collider." + System.Environment.NewLine + "Do you want to replace it?", "YES", "NO"))
                {

                    DestroyImmediate(coll);
                }
                else
                {
                    return;
                }
            }

            switch (type)
            {
                case ColliderType.Box:
                    Prefab.AddBoxCollider(obj);
                    break;
                case ColliderType.Mesh:
                    Prefab.AddMeshCollider(obj);
                    break;
                case ColliderType.Sphere:
                    Prefab.AddSphereCollider(obj);
                    break;
                case ColliderType.Capsule:
                    Prefab.AddCapsuleCollider(obj);
                    break;
            }

        }

        /// <summary>
        /// Builds the hierarchy path by walking up the parents and prepending each name; Wheel
        /// under Car under Root gives Root/Car/Wheel, and null gives an empty string.
        /// </summary>
        string GetGameObjectPath(Transform obj)
        {
            if (obj == null)
            {
                return "";
            }
            string path = obj.name;
            while (obj.parent != null)
            {
                obj = obj.parent;
                path = obj.name + "/" + path;
            }
            return path;
        }
    }
}
