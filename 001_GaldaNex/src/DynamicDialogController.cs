/*
 * Shows a generic dialog filled at open time from a tuple of title, content elements and footer
 * buttons. Initialize adds them into the content and footer containers, and Hide hides the root
 * container. Dispose removes the added elements and restores the default title so the same window
 * can be filled again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class DynamicDialogController : UIBaseController<(string,List<VisualElement>,Button[])>
{
    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;

    private VisualElement RootContainer;
    private VisualElement ContentContainer;
    private VisualElement FooterContainer;

    public override string Name => "Dialog";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    public override void Dispose()
    {
        /* Remove Footer & Content */
        FooterContainer.Clear();
        ContentContainer.Clear();
        
        
        // Puts back the title "Dialog" that Initialize replaced.
        windowController.SetTitleWindow(Name);

        base.Dispose();
    }

    private void Start()
    {
        RootContainer = Document.rootVisualElement.Q<VisualElement>("root-container");
        FooterContainer = Document.rootVisualElement.Q<VisualElement>("static-container");
        var Middle_Container = Document.rootVisualElement.Q<VisualElement>("Middle_Container");
        ContentContainer = Middle_Container.Q<VisualElement>("unity-content-container");
        base.Start();
    }

    /// <summary>
    /// Item3 must hold at least two buttons, and only the first two go to the footer. Nothing is
    /// cleared here, so elements from an earlier opening stay unless Dispose ran in between.
    /// </summary>
    public override void Initialize((string, List<VisualElement>,Button[]) data)
    {
        RootContainer.style.display = DisplayStyle.Flex;
        windowController.SetTitleWindow(data.Item1);
        /* Add Content to Content Container and Footer Container */
        foreach (var v in data.Item2)
        {
            ContentContainer.Add(v);
        }
        FooterContainer.Add(data.Item3[0]);
        FooterContainer.Add(data.Item3[1]);
    }

    protected override void Hide()
    {
        RootContainer.style.display = DisplayStyle.None;
        
        base.Hide();
    }
}
