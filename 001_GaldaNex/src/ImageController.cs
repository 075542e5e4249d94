/*
 * Drives the image editing panel. It offers a file browser for the image path, a toggle for
 * applying the image onto a scene object, a button that opens the selection window to pick that
 * object, and a nested ApplyOnController for material settings. The constructor binds the widgets
 * and leaves the panel hidden. Initialize must then be called with the image to edit, because the
 * callbacks write into CurrentImage and CurrentScene set there. A picked object comes back through
 * OnSelectedObjectToApply, which updates the image and raises OnObjectToApplySelected.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Controller per la gestione delle immagini, fase di editing
/// </summary>
public class ImageController
{
    readonly VisualElement Container;
    readonly VisualElement ApplyToObjectContainer;
    readonly FileBrowser_UI ImageFileBrowser;
    readonly Toggle ImageOnObjectToggle;
    readonly Button ChangeObjectBtn;
    readonly string MainWindow;
    readonly IveSelectionWindowController selectionWindowController;

    public Label SelectedObjectLabel { get; private set; }
    public ApplyOnController ApplyOnController { get; private set; }

    public event Action<bool> OnImageOnObjectToggle;
    public event Action<GaldaNex.Image> OnObjectToApplySelected;

    GaldaNex.Scene CurrentScene;
    GaldaNex.Image CurrentImage;

    /// <summary>
    /// The optional main window name decides whether the selection window opens beside that window
    /// or on its own.
    /// </summary>
    public ImageController(TemplateContainer template, string mainWindow = null)
    {
        MainWindow = mainWindow;
        selectionWindowController = UIManager.GetWindowController<IveSelectionWindowController>();
        template.style.display = DisplayStyle.Flex;
        Container = template.Q<VisualElement>("Container");
        VisualElement _pathContainer = Container.Q<VisualElement>("image-path-container");
        ImageFileBrowser = new FileBrowser_UI(_pathContainer, "Choose an image", "Image Files", Constants.ImageExt);
        // Choosing a file resets the current image with the new file in the current scene.
        ImageFileBrowser.OnOpenFile += (file) =>
        {
            CurrentImage.Reset(CurrentScene, file);
        };

        ImageOnObjectToggle = Container.Q<Toggle>("image-object_check");
        // User toggles update visibility and notify listeners, while Initialize uses
        // SetValueWithoutNotify so loading data raises neither.
        ImageOnObjectToggle.RegisterValueChangedCallback((evt) =>
        {
            ShowHideFields(evt.newValue);
            OnImageOnObjectToggle?.Invoke(evt.newValue);
        });

        ApplyToObjectContainer = Container.Q<VisualElement>("apply-image-to-object");
        ChangeObjectBtn = ApplyToObjectContainer.Q<Button>("image-on_btn");
        ChangeObjectBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            OnSelectObjectToApply();
        });
        SelectedObjectLabel = ApplyToObjectContainer.Q<Label>("selected-obj_label");
        TemplateContainer applyOnContainter = Container.Q<TemplateContainer>("ApplyOnDocument");
        ApplyOnController = new ApplyOnController(applyOnContainter);

        Container.style.display = DisplayStyle.None;
    }

    /// <summary>
    /// When forceApplyOnObject is set, the toggle is forced on and hidden, so object mode cannot be
    /// turned off. The object path label is filled only in object mode.
    /// </summary>
    public void Initialize(GaldaNex.Image data)
    {
        CurrentScene = IVE_Main.manager.GetCurrentScene();
        CurrentImage = data;
        Container.style.display = DisplayStyle.Flex;
        ImageFileBrowser.Initialize(data.Path);
        ApplyOnController.Initialize(data);
        if (data.forceApplyOnObject)
        {
            ImageOnObjectToggle.SetValueWithoutNotify(true);
            ImageOnObjectToggle.style.display = DisplayStyle.None;
        }
        else
        {
            ImageOnObjectToggle.SetValueWithoutNotify(data.applyOnObject);
            ImageOnObjectToggle.style.display = DisplayStyle.Flex;
        }

        if (data.forceApplyOnObject || data.applyOnObject)
        {
            SelectedObjectLabel.text = data.objectToApplyPath;
        }
        ShowHideFields(data.forceApplyOnObject || data.applyOnObject);
    }

    /// <summary>
    /// ApplyOnController is shown only in object mode and only once the label holds an object path.
    /// For example, object mode with an empty label shows the object picker but hides the material
    /// settings.
    /// </summary>
    private void ShowHideFields(bool mode)
    {
        ApplyOnController.Hide();
        if (mode)
        {
            ApplyToObjectContainer.style.display = DisplayStyle.Flex;
            if (SelectedObjectLabel.text.Length > 0)
            {
                ApplyOnController.Show();
            }
        }
        else
        {
            ApplyToObjectContainer.style.display = DisplayStyle.None;
        }
    }

    public void Dispose()
    {
        selectionWindowController.Dispose();
        ApplyOnController.Dispose();
        OnImageOnObjectToggle = null;
        OnObjectToApplySelected = null;
        Hide();
    }

    public void Show()
    {
        Container.style.display = DisplayStyle.Flex;
    }

    public void Hide()
    {
        Container.style.display = DisplayStyle.None;
    }

    public void DisplayPath(bool mode)
    {
        ImageFileBrowser.Container.style.display = mode ? DisplayStyle.Flex : DisplayStyle.None;
    }

    /// <summary>
    /// Registers only the object-chosen callback and limits the choice to IMAGE and MOVIE renderers
    /// of the current scene.
    /// </summary>
    private void OnSelectObjectToApply()
    {
        selectionWindowController.AssignCallback(OnSelectedObjectToApply, null, null, null);
        List <GaldaNex.ItemType> types = new List<GaldaNex.ItemType>() { GaldaNex.ItemType.IMAGE, GaldaNex.ItemType.MOVIE };
        selectionWindowController.InitializeRenderers(CurrentScene, types, false);
        selectionWindowController.WindowController.SetTitleWindow("Select an objet to apply on");
        if (MainWindow != null)
        {
            UIManager.ShowBySideWindow(MainWindow, "IveSelectionWindow", false);
        }
        else
        {
            UIManager.ShowWindow(selectionWindowController, false, true);
        };
    }

    /// <summary>
    /// Picking the object this image already sits on shows a message and stops. If the image has an
    /// item id already applied at that path, it stops silently. If no renderer is found for the
    /// pick, nothing changes.
    /// </summary>
    private void OnSelectedObjectToApply(GameObject objectToApply, string path)
    {
        if (CurrentImage.ItIsMe(objectToApply, path))
        {
            Engine.Message($"Sull'oggetto {path} viene gia' applicata questa immagine.");
            return;
        }

        if (CurrentImage.ItemId != null && CurrentScene.AlreadyApplied(path, CurrentImage.ItemId))
        {
            return;
        }

        Renderer renderer = CurrentScene.FindRenderer(objectToApply, path);
        if (renderer)
        {
            // The image is removed from its previous object before it is initialized on the new
            // one.
            CurrentImage.RemoveFromObject();
            // Passes the highest material slot index, for example 2 for a renderer with three
            // materials; the UniTask is started with Forget and not awaited.
            ApplyOnController.ResetMaterialIndex(renderer.materials.Length - 1).Forget();
            SelectedObjectLabel.text = path;
            SelectedObjectLabel.text = CurrentImage.objectToApplyPath = path;
            CurrentImage.applyOnObject = true;
            CurrentImage.materialIndex = 0;
            CurrentImage.Initialize(objectToApply, renderer);
            OnObjectToApplySelected?.Invoke(CurrentImage);
        }
    }
}
