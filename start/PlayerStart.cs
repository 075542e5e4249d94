using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UIElements;

namespace IVEStart
{
    // The start's player mode. Unity would load the scene; it is not written, so this builds in code the
    // objects that IVE_Main, UIManager, ActionManager, LogoController and the controllers look up, with the
    // serialized values they read, then runs the commands through the stand-in's frame loop: IVE_Main starts
    // as in Unity (Engine.Start("IVE_PLAYER"), the environment file named by the setting IveSceneManager).
    // Components are found by type name; one whose class is not in the build is an error.
    public static class PlayerStart
    {
        // GameObject path (a {a,b} part gives one object each), then its components (a|b: the first in the build).
        static readonly (string path, string components)[] Scene =
        {
            ("Main Camera", "Camera AudioListener"),
            ("Main", "IVE_MainChart|IVE_Main ChartDataManager BookUtils IVE_Loader IVE_Gesture IVE_Grammar PerformerTools"),
            ("Main/Stats", "UpdateStats ForceRenderRate"),
            ("Main/ActionManager", "ActionManager MenuBarAction EnvironmentAction TreeAction BookAction FitoutSceneEditAction "
                + "FitoutSceneItemAction FitoutViewEditAction FitoutCarouselEditAction FitoutCarouselItemAction FitoutPerformerAction "
                + "ChartAddAction ChartEditAction ChartPointsAction ChartCategoriesAction ChartOptionsAction TimeLineAction "
                + "SplineAction SplineOptionAction EnvironmentOptionsAction ChromaKeyAction MiscellaneousAction"),
            ("Main/ActionManager/Player", "Camera PlayerAction"),
            ("Main/Axes", "TransformGizmos"),
            ("Main/Axes/{Origin,X,Y,Z,Yaw_1,Yaw_2,Pitch_1,Pitch_2,Roll_1,Roll_2}", ""),
            ("Main/Axes/{Arrow-X,Arrow-Y,Arrow-Z}", "MeshRenderer BoxCollider GizmosHighlight"),
            ("Main/Axes/{Scale_1,Scale_2}", "ScalingState"),
            ("Main/Axes/{Scale_1,Scale_2}/{Scale_X,Scale_Y,Scale_Z,Scale_Overall}", ""),
            ("Main/Axes/{Rotate_1,Rotate_2}", "RotationState"),
            ("Managers", "IVE_Timeline IVE_Log IVE_SkyBox IVE_Sliding IVE_ApplyOn"),
            ("Recording", "RecordingManager FFmpeg_Recorder ScreenCapture_Recorder WindowsGameBar_Recorder FFmpegCodec PowerScreensaver RecorderUtils MovieUtils"),
            ("TextController", "SimpleHelveticaController"),
            ("TextController/SimpleHelvetica", "SimpleHelvetica"),
            ("Environment", "AudioSource"),
            ("Environment/SeaSimulation", "OceanRenderer ShapeFFT"),
            ("Environment/SplineObjects/Sphere", "MeshRenderer BezierPointInteraction"),
            ("Environment/SplineObjects/SplineCamera", "Camera"),
            ("Environment/SplineObjects/FilmCamera", ""),
            ("Environment/SplineObjects/BezierLines/{Red,Yellow}", "LineRenderer BezierLineRenderer"),
            ("Performer", "PerformerPlay VideoPlayer AudioSource"),
            ("Performer/{LIVECAMERA,MOVIE}", "MeshRenderer"),
            ("Performer/{LIVECAMERA,MOVIE}/MSKController", "ChromaKey_Alpha_General Blur_General MaskAlpha_Expert FilterHSBC"),
            ("Performer/IMAGE", "MeshRenderer"),
            ("Performer/DeckardChromaKey", "DeckardChromaKey"),
            ("Performer/DeckardChromaKey/ProjectionPlane", "MeshRenderer"),
            ("AVProComponent", "AVProLiveCamera AVProLiveCameraManager"),
            ("EventSystem", "EventSystem"),
            ("EventSystem/{UiPanelSettings,LogoPanelSettings}", "PanelRaycaster"),
            ("UIManager", "UIManager"),
            ("PostProcessVolume", "PostProcessVolume"),
        };

        // The views of 001_GaldaNex/UI that are no window of their own: UIManager's template container and a
        // VisualTreeAsset of TimelineDialogController.
        static readonly string[] NotDocuments = { "Templates", "FileBrowser" };

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static readonly Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();

        public static int Run(TextReader commands)
        {
            Application.productName = "IVE_PLAYER";
            // The studio PC has a microphone (the recording window lists the first) and a capture camera (the
            // performer window selects the first): one each unless IVE_MICROPHONES or IVE_LIVE_CAMERAS says otherwise.
            foreach (var (setting, device) in new[] { ("IVE_MICROPHONES", "Microphone"), ("IVE_LIVE_CAMERAS", "Camera") })
                if (Environment.GetEnvironmentVariable(setting) == null)
                    Environment.SetEnvironmentVariable(setting, device);
            types.Clear();
            objects.Clear();
            var program = Assembly.Load("IVE");
            var controller = program.GetType("IController");
            foreach (var assembly in new[] { program, typeof(GameObject).Assembly })
                foreach (var t in assembly.GetTypes().Where(t => typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericType))
                    types.TryAdd(t.Name, t);

            foreach (var (path, components) in Scene)
                foreach (var p in Expand(path))
                    Add(Object(p), components);

            var ui = Panel("UiPanelSettings");
            var logo = Panel("LogoPanelSettings");
            var uiDir = Path.Combine(Application.RepoRoot, "001_GaldaNex", "UI");
            foreach (var file in Directory.GetFiles(uiDir, "*.uxml").OrderBy(f => f, StringComparer.Ordinal))
            {
                var name = Path.GetFileNameWithoutExtension(file);
                if (NotDocuments.Contains(name))
                    continue;
                var type = Type(name + "Controller") ?? Type(name) ?? throw new TypeLoadException($"IVE start: no class {name}Controller or {name} for the view {name}");
                var go = Object("UIManager/" + name);
                // The player output's overlay (PlayerOverlay) has a panel of its own, as the Overlay object has.
                Document(go, name, name == "Logo" ? logo : name == "PlayerOverlay" ? Panel("PlayerOverlayPanelSettings") : ui);
                // A window controller gets its window, closed at start: the base window with its drag, resize,
                // collapse and close parts, or the colour selector, which is only dragged.
                var view = File.ReadAllText(file);
                var color = view.Contains("\"UI_ColorSelector\"");
                if (controller != null && controller.IsAssignableFrom(type) && (color || view.Contains("\"UXML_BaseWindow\"")))
                {
                    var window = go.AddComponent(Type("WindowController"));
                    SetField(window, "draggableController", true);
                    foreach (var flag in new[] { "resizerController", "collapseButtonController", "closeButtonController" })
                        SetField(window, flag, !color);
                    SetField(window, "windowType", color ? Constants.WindowType.COLOR
                        : name == "Timeline" ? Constants.WindowType.TIMELINE : Constants.WindowType.NORMAL);
                }
                Add(go, type.Name);
            }
            Document(Object("UIManager/Templates"), "Templates", ui).enabled = false;
            Add(Object("UIManager/Overlay"), "OverlayController");
            Document(objects["UIManager/Overlay"], null, Panel("OverlayPanelSettings"));

            // Serialized references: each component's empty fields of a component type get the one on its object
            // or below it; the values the scene sets besides.
            foreach (var go in objects.Values)
                foreach (var c in go.GetComponents<Component>().Where(c => c.GetType().Assembly != typeof(GameObject).Assembly))
                    Wire(c);
            Set("UIManager", "UIManager", "panelSettings", ui);
            Set("UIManager", "UIManager", "menuBarController", Find("UIManager/MenuBar", "MenuBarController"));
            Set("UIManager", "UIManager", "timelineController", Find("UIManager/Timeline", "TimelineController"));
            Set("UIManager", "UIManager", "templateContainerDocument", objects["UIManager/Templates"].GetComponent<UIDocument>());
            Set("UIManager/MenuBar", "MenuBarController", "showStatusLabel", true);
            Set("UIManager/MenuBar", "MenuBarController", "BaseMenuButtonsInspector", new Constants.Element[0]);
            Set("UIManager/MenuBar", "MenuBarController", "SubElements_Inspector", new Constants.Element[0]);
            Set("UIManager/TimelineDialog", "TimelineDialogController", "fileBrowser", VisualTreeAsset.FromFile(Path.Combine(uiDir, "FileBrowser.uxml")));
            Set("Recording", "RecordingManager", "panelSettings", ui);
            // The cursor that the screen-capture recorder draws on its frames: a blank placeholder.
            Set("Recording", "RecordingManager", "cursorTexture", new Texture2D(32, 32));
            // The mixer: the recording group and its gain bands "-1".."3" (10 dB each, RecordingManager.GetGroup).
            var mixer = new UnityEngine.Audio.AudioMixer { name = "MainMixer" };
            foreach (var group in new[] { "Master", "Master/RecordingGroup" }.Concat(Enumerable.Range(-1, 5).Select(b => "Master/RecordingGroup/" + b)))
                mixer.AddGroup(group);
            Set("Recording", "RecordingManager", "MainMixer", mixer);
            Set("Performer/DeckardChromaKey", "DeckardChromaKey", "projectionPlane", objects["Performer/DeckardChromaKey/ProjectionPlane"].transform);
            // The chroma-key asset's key material and its colour-correction pass, as the scene holds them (placeholders: no art is shipped).
            Set("Performer/DeckardChromaKey", "DeckardChromaKey", "chromaMat", new Material(Shader.Find("ChromaKey")) { name = "ChromaKey" });
            Set("Performer/DeckardChromaKey", "DeckardChromaKey", "filterPasses", new List<Material> { new Material(Shader.Find("ColorCorrection")) { name = "ColorCorrection" } });
            // The skybox materials that an environment names its skybox by (blank placeholders in Resources).
            Set("Managers", "IVE_SkyBox", "SkyboxMaterials", new[] { "Skybox_Cielo", "Skybox_Notte" }
                .Select(name => new IVE_SkyBox.SkyboxMaterial { material = Resources.Load<Material>(name) }).ToList());
            // The performer's image type shows one of the silhouettes (a placeholder material).
            var silhouette = Resources.Load<Material>("Silhouette");
            silhouette.mainTexture = new Texture2D(512, 1024);
            Set("Performer", "PerformerPlay", "Silhouette", new List<Material> { silhouette });
            objects["Main Camera"].tag = "MainCamera";
            // The global post-processing volume; its profile asset holds the eleven effects that the effect panels edit.
            var profile = ScriptableObject.CreateInstance<PostProcessProfile>();
            foreach (var effect in new[] { typeof(AmbientOcclusion), typeof(AutoExposure), typeof(Bloom), typeof(ChromaticAberration), typeof(ColorGrading),
                typeof(DepthOfField), typeof(Grain), typeof(LensDistortion), typeof(MotionBlur), typeof(ScreenSpaceReflections), typeof(Vignette) })
                profile.AddSettings(effect);
            Set("PostProcessVolume", "PostProcessVolume", "isGlobal", true);
            Set("PostProcessVolume", "PostProcessVolume", "sharedProfile", profile);
            // The move handles: the axis tips one unit out, each arrow a thin box from the origin to its tip.
            foreach (var (axis, direction) in new[] { ("X", Vector3.right), ("Y", Vector3.up), ("Z", Vector3.forward) })
            {
                objects["Main/Axes/" + axis].transform.localPosition = direction;
                objects["Main/Axes/Arrow-" + axis].transform.localPosition = direction / 2;
                objects["Main/Axes/Arrow-" + axis].transform.localScale = 0.1f * Vector3.one + 0.9f * direction;
            }

            var noView = types.Values.Where(t => controller != null && controller.IsAssignableFrom(t) && objects.Values.All(g => g.GetComponent(t) == null));
            if (noView.Any())
                Console.Error.WriteLine("IVE start: window controllers without a view in 001_GaldaNex/UI: " + string.Join(" ", noView.Select(t => t.Name).OrderBy(n => n)));

            // As a scene loads: every object in place, then Awake and OnEnable, then Start at the first frame.
            foreach (var root in objects.Values.Where(g => g.transform.parent == null).ToList())
                root.SetActive(true);
            StandIn.Host.Run(commands);
            return StandIn.Host.HadError ? 1 : 0;
        }

        // "A/{b,c}/D" -> "A/b/D", "A/c/D".
        static IEnumerable<string> Expand(string path)
        {
            var open = path.IndexOf('{');
            if (open < 0)
                return new[] { path };
            var close = path.IndexOf('}', open);
            return path.Substring(open + 1, close - open - 1).Split(',')
                .SelectMany(part => Expand(path.Substring(0, open) + part + path.Substring(close + 1)));
        }

        // The object at the path, made (inactive at the root, so nothing wakes before the scene is complete).
        static GameObject Object(string path)
        {
            if (objects.TryGetValue(path, out var go))
                return go;
            var slash = path.LastIndexOf('/');
            go = new GameObject(path.Substring(slash + 1));
            if (slash < 0)
                go.SetActive(false);
            else
                go.transform.SetParent(Object(path.Substring(0, slash)).transform, false);
            return objects[path] = go;
        }

        static Type Type(string name) => types.TryGetValue(name, out var t) ? t : null;

        // Adds the components; a name of no class in the build is an error.
        static void Add(GameObject go, string components)
        {
            foreach (var name in components.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var type = name.Split('|').Select(Type).FirstOrDefault(t => t != null) ?? throw new TypeLoadException("IVE start: no class " + name);
                if (go.GetComponent(type) == null)
                    go.AddComponent(type);
            }
        }

        static PanelSettings Panel(string name)
        {
            var panel = ScriptableObject.CreateInstance<PanelSettings>();
            panel.name = name;
            return panel;
        }

        static UIDocument Document(GameObject go, string view, PanelSettings panel)
        {
            var document = go.AddComponent<UIDocument>();
            if (view != null)
                document.visualTreeAsset = VisualTreeAsset.FromFile(Path.Combine(Application.RepoRoot, "001_GaldaNex", "UI", view + ".uxml"));
            document.panelSettings = panel;
            return document;
        }

        static Component Find(string path, string type) =>
            objects.TryGetValue(path, out var go) && Type(type) != null ? go.GetComponent(Type(type)) : null;

        static void Wire(Component c)
        {
            foreach (var f in Fields(c.GetType()).Where(f => typeof(Component).IsAssignableFrom(f.FieldType) && f.GetValue(c) == null))
            {
                var value = c.GetComponent(f.FieldType) ?? c.GetComponentInChildren(f.FieldType, true);
                if (value != null)
                    f.SetValue(c, value);
            }
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                        yield return f;
        }

        static void Set(string path, string type, string field, object value)
        {
            var c = Find(path, type);
            if (c != null && value != null)
                SetField(c, field, value);
        }

        static void SetField(Component c, string field, object value)
        {
            var f = Fields(c.GetType()).FirstOrDefault(x => x.Name == field);
            if (f == null)
                Console.Error.WriteLine($"IVE start: {c.GetType().Name} has no serialized field {field}");
            else
                f.SetValue(c, value);
        }
    }
}
