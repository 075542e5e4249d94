/*
 * Shows what a camera renders inside a UI window by pointing the camera at a render texture that
 * is displayed as an image, and lets keys step that texture through a fixed list of sizes. Start
 * builds the image inside the "camera-container" element, hides the close button, waits for the
 * engine and then loads key bindings from its settings. Initialize stores the camera and calls
 * SetResolution. SetResolution writes to the container and image that Start creates, so Initialize
 * has to run after Start has built them. Update moves the resolution index up or down and rebuilds
 * the texture.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;


public class SplineCameraController : UIBaseController<Camera>
{
    [SerializeField] protected UIDocument document;
    [SerializeField] protected WindowController windowController;

    private RenderTexture texture;
    private int resolutionIndex = 0;
    /// <summary>
    /// Each entry is "WIDTHxHEIGHT" and is parsed by SetResolution. The list runs from smallest to
    /// largest, so the increase key gives a larger texture and the decrease key a smaller one;
    /// index 0 is the starting size.
    /// </summary>
    private readonly List<string> resolution = new List<string>() {
        "640x360", "960x540", "1280x720", "1920x1080"
    };

    private VisualElement container;
    private Image view;

    private Camera cameraSpline;

    KeyCode IncreaseCameraSpline = KeyCode.KeypadPlus;
    KeyCode DecreaseCameraSpline = KeyCode.KeypadMinus;

    public override string Name => "SplineCameraWindow";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    protected IEnumerator Start()
    {
        container = document.rootVisualElement.Q<VisualElement>("camera-container");

        view = new Image { name = "element" };
        view.style.borderBottomLeftRadius = view.style.borderBottomRightRadius = 15f;
        container.Add(view);

        WindowController.CloseWindowController.ShowCloseButton(false);

        base.Start();

        // The setting lookups are not made until the engine reports it has started. A binding is
        // replaced only when getKeyCodeVal returns true, so the keypad plus and minus defaults
        // stay otherwise.
        yield return new WaitUntil(() => Engine.HasStarted);
        KeyCode key = IncreaseCameraSpline;
        if (Engine.setting.getKeyCodeVal(nameof(IncreaseCameraSpline), ref key))
            IncreaseCameraSpline = key;
        key = DecreaseCameraSpline;
        if (Engine.setting.getKeyCodeVal(nameof(DecreaseCameraSpline), ref key))
            DecreaseCameraSpline = key;

        windowController.Position = -1f * Vector2.one;
    }

    public override void Initialize(Camera camera)
    {
        cameraSpline = camera;

        SetResolution();
    }

    private void SetResolution()
    {
        // Example: "1280x720" splits into "1280" and "720", giving a Vector2Int of (1280, 720).
        string[] value = resolution[resolutionIndex].Split('x');
        Vector2Int resolutionXY = new Vector2Int(int.Parse(value[0]), int.Parse(value[1]));
        // The old texture is kept so it can be released and destroyed only after the image and the
        // camera have been switched to the new one.
        RenderTexture previous = texture;
        texture = new RenderTexture(resolutionXY.x, resolutionXY.y, 16, UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm) {
            antiAliasing = 8,
            depthStencilFormat = UnityEngine.Experimental.Rendering.GraphicsFormat.D32_SFloat_S8_UInt
        };

        container.style.width = resolutionXY.x;
        container.style.height = resolutionXY.y;

        // The window gets 5 pixels of extra width and 60 of extra height around the view, so
        // 960x540 gives a window of 965x600.
        WindowController.Size = resolutionXY + new Vector2Int(5, 60);
        view.image = texture;
        cameraSpline.targetTexture = texture;
        if (previous != null) {
            previous.Release();
            UnityEngine.Object.Destroy(previous);
        }
    }

    private void Update()
    {
        // Resolution keys do nothing while the window is hidden.
        if (windowController.CloseWindowController.IsWindowHide) return;

        // The bound checks keep resolutionIndex between 0 and resolution.Count - 1, so keys
        // pressed at either end are ignored.
        if (Input.GetKeyDown(DecreaseCameraSpline) && resolutionIndex > 0){
            resolutionIndex--;
            SetResolution();
        }
        if (Input.GetKeyDown(IncreaseCameraSpline) && resolutionIndex < resolution.Count - 1){
            resolutionIndex++;
            SetResolution();
        }
    }
}
