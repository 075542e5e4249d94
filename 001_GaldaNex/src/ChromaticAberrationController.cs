/*
 * Binds a UI Toolkit panel to a chromatic aberration effect and writes each control change into
 * two settings objects: the edited environment's copy passed to Initialize, and the copy taken
 * from the engine's live post-process volume. Start looks up the controls and registers their
 * callbacks. Initialize then fills the controls through SetComponents, so it relies on Start
 * having run first. Apply, Reset and Default change the settings and then refresh the controls
 * without raising change events. The spectral texture is picked in a native file dialog, stored as
 * a relative path and loaded into both settings objects.
 */
using System;
using System.IO;
using Cysharp.Threading.Tasks;
using IVE_PostProcess;
using SFB;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UIElements;

public class ChromaticAberrationController : UIBaseController<(ChromaticAberration cha, OtherProfileSettings other)>
{
    [SerializeField] UIDocument document;
    [SerializeField] WindowController windowController;
    /// <summary>
    /// The first field holds the edited profile's settings and the second holds the live volume's;
    /// every control callback writes the same value to both.
    /// </summary>
    ChromaticAberration ChromaticAberration, EngineChromaticAberration;
    Toggle Activate, FastMode;
    BaseFileBrowser_UI SpectralLut;
    Slider Intensity;
    Button Apply, Reset, Default;
    public Action<bool> OnActivate;

    public override string Name => "ChromaticAberration";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    void Start()
    {
        Activate = document.rootVisualElement.Q<Toggle>("activate");
        Activate.RegisterValueChangedCallback((evt) =>
        {
            // A chained assignment sets both the active flag and the enabled override on both
            // objects to the toggle's new value.
            ChromaticAberration.active = ChromaticAberration.enabled.value = EngineChromaticAberration.active = EngineChromaticAberration.enabled.value =
                evt.newValue;
            OnActivate?.Invoke(evt.newValue);
        });

        SpectralLut = new(document.rootVisualElement.Q("SpectralLut"));
        // Clicking the browser's button opens the file dialog; the registration uses the bubble
        // phase.
        SpectralLut.Button.RegisterCallback<ClickEvent>(evt => SearchSpectralLut(), TrickleDown.NoTrickleDown);

        Intensity = document.rootVisualElement.Q<Slider>("Intensity");
        Intensity.RegisterValueChangedCallback((evt) =>
            ChromaticAberration.intensity.value = EngineChromaticAberration.intensity.value = evt.newValue);

        FastMode = document.rootVisualElement.Q<Toggle>("FastMode");
        FastMode.RegisterValueChangedCallback((evt) =>
            ChromaticAberration.fastMode.value = EngineChromaticAberration.fastMode.value = evt.newValue);

        Apply = document.rootVisualElement.Q<Button>("apply");
        Apply.RegisterCallback<ClickEvent>((_) =>
        {
            ActionManager.Instance.EnvironmentOptionsAction.Apply();
            // After applying, the controls are refreshed using the spectral path stored in the
            // edited profile's Others settings.
            SetComponents(ActionManager.Instance.EnvironmentOptionsAction.EditedEnvironment.PostProcess.Profile.Others.ChromaticAberrationSpectralLut);
        }, TrickleDown.NoTrickleDown);
        Reset = document.rootVisualElement.Q<Button>("reset");
        Reset.RegisterCallback<ClickEvent>((_) =>
        {
            ActionManager.Instance.EnvironmentOptionsAction.EditedEnvironment.PostProcess.ResetProfile(ChromaticAberration);
            // SetComponents updates the toggle without notifying, so OnActivate is raised here by
            // hand to report the reset state.
            OnActivate?.Invoke(ChromaticAberration.active);
            SetComponents(ActionManager.Instance.EnvironmentOptionsAction.EditedEnvironment.PostProcess.Profile.Others.ChromaticAberrationSpectralLut);
        }, TrickleDown.NoTrickleDown);
        Default = document.rootVisualElement.Q<Button>("default");
        Default.RegisterCallback<ClickEvent>((_) =>
        {
            ChromaticAberration.Default();
            EngineChromaticAberration.Default();
            OnActivate?.Invoke(ChromaticAberration.active);
            // Both objects are set back to defaults, and an empty string clears the path shown in
            // the file browser field.
            SetComponents(string.Empty);
        }, TrickleDown.NoTrickleDown);
        base.Start();
    }

    public override void Initialize((ChromaticAberration cha, OtherProfileSettings other) data)
    {
        // Fetches the effect instance from the live volume's profile into the engine-side field.
        Engine.postProcessVolume.profile.TryGetSettings(out EngineChromaticAberration);
        ChromaticAberration = data.cha;

        SetComponents(data.other.ChromaticAberrationSpectralLut);
    }

    void SetComponents(string spectralLut)
    {
        // Each control is set without notification so that refreshing does not fire the callbacks
        // that write back to both settings objects; the parameter overrides convert implicitly to
        // their plain values.
        Activate.SetValueWithoutNotify(ChromaticAberration.active);
        Intensity.SetValueWithoutNotify(ChromaticAberration.intensity);
        FastMode.SetValueWithoutNotify(ChromaticAberration.fastMode);
        SpectralLut.Initialize(spectralLut);
    }

    void SearchSpectralLut()
    {
        ExtensionFilter[] filter = new ExtensionFilter[]
        {
            new ("Image Files", Constants.ImageExt)
        };

        // The dialog allows a single selection filtered to Constants.ImageExt and opens in the
        // directory the browser field currently shows.
        var paths = StandaloneFileBrowser.OpenFilePanel("Choose a Texture", SpectralLut.Directory, filter, false);

        // If the dialog is cancelled and returns an empty array, nothing changes.
        if (paths.Length > 0)
        {
            // The stored path is relative to IVE_Main.IveSceneManager, e.g. choosing
            // "/scene/luts/a.png" with the base "/scene" stores "luts/a.png".
            string downLoadPath = System.IO.Path.GetRelativePath(IVE_Main.IveSceneManager, paths[0]);
            ActionManager.Instance.EnvironmentOptionsAction.EditedEnvironment.PostProcess.Profile.Others.ChromaticAberrationSpectralLut = downLoadPath;
            ChromaticAberration.spectralLut.value = EngineChromaticAberration.spectralLut.value = downLoadPath.GetTextureFrom();
            // The field shows the full selected path, while the profile keeps the relative one.
            SpectralLut.Initialize(paths[0]);
        }
    }

}
