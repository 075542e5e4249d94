/*
 * Drives a dark overlay element whose black background alpha can be changed; Hide and Show switch
 * its display style.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class DarkBackgroundController : UIBaseController<bool>
{
    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;
    
    private VisualElement DarkBackground;

    public override string Name => "DarkBackground";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    private void Start()
    {
        DarkBackground = Document.rootVisualElement.Q<VisualElement>("dark-background");
    }

    /// <summary>
    /// Takes no data; the overlay needs no setup per opening.
    /// </summary>
    public override void Initialize(bool data)
    {
    }

    public void SetBackgroundAlpha(float alpha)
    {
        DarkBackground.style.backgroundColor = new StyleColor(new Color(0,0,0, alpha));
    }

    public void ResetBackgroundAlpha()
    {
        DarkBackground.style.backgroundColor = new StyleColor(new Color(0,0,0, 0.2f));
    }

    protected override void Hide()
    {
        DarkBackground.style.display = DisplayStyle.None;
    }

    protected override void Show()
    {
        // Each Show restores the 0.2 alpha, so a value from SetBackgroundAlpha lasts only until
        // the next Show.
        ResetBackgroundAlpha();
        DarkBackground.style.display = DisplayStyle.Flex;
    }
}
