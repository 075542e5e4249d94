/*
 * Shows a live frame-rate label in a UI Toolkit document and keeps a single instance. Start hides
 * the container, waits until IVE_Main is initialized, then takes the frame-rate coroutine from
 * IVE_Main.Stats. Enable and SwitchMode depend on the container and coroutine that Start sets up.
 */
using System.Collections;
using GaldaNex;
using UnityEngine;
using UnityEngine.UIElements;

public class LiveFrameRateController : MonoBehaviour
{
    [SerializeField] protected UIDocument document;

    private VisualElement Container;
    private Label LiveFpsValue;

    private IEnumerator coroutine;

    public static LiveFrameRateController Instance { get; private set; }

    protected void Awake()
    {
        if (Instance != null && Instance != this)
        {
            // A duplicate destroys only this component, not its GameObject.
            Destroy(this);
            return;
        }
        Instance = this;
    }

    IEnumerator Start()
    {
        Container = document.rootVisualElement.Q<VisualElement>("container");
        LiveFpsValue = Container.Q<Label>("live-fps_value");

        Container.style.display = DisplayStyle.None;

        yield return new WaitUntil(() => IVE_Main.Initialized);
        coroutine = IVE_Main.Stats.LiveFps(LiveFpsValue);
    }

    public void Enable(bool mode)
    {
        if (mode)
        {
            Container.style.display = DisplayStyle.Flex;
            // The same coroutine object is started and stopped each time the display is toggled.
            StartCoroutine(coroutine);
        }
        else
        {
            StopCoroutine(coroutine);
            Container.style.display = DisplayStyle.None;
        }
    }

    public void SwitchMode()
    {
        // A hidden container is shown, and any other display state is hidden.
        Enable(Container.style.display == DisplayStyle.None);
    }
    public bool Enabled => Container.style.display == DisplayStyle.Flex;
}
