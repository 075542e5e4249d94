/*
 * Base component for the editor's action windows, linking each one to its window controller and
 * guarding unsaved edits. Once InitWindowController has run, hiding the window or a quit request
 * shows a yes/no dialog whenever the subclass's Changes reports edits; the answer leads to
 * ApplyChanges, Reset or neither. The Saving and Resetting flags set here are cleared only by
 * subclass code, and WaitForSaving, like ActionManager.SaveChanges, waits on them before
 * re-enabling the camera or quitting. Shared helpers cover item removal after confirmation,
 * collapsing a window, video and NDI source selection, font style flags and chart data checks.
 */
using System.Collections;
using System.Windows.Forms;
using UnityEngine;
using UnityEngine.UI;
using GaldaNex;

public class BaseAction : MonoBehaviour
{
    public IController BaseController { get; protected set; }
    /// <summary>
    /// These properties all go through BaseController, which InitWindowController assigns.
    /// </summary>
    public WindowController windowController { get { return BaseController.WindowController; } }
    public CloseWindowController CloseWindowController { get { return windowController.CloseWindowController; } }
    /// <summary>
    /// True only when the window is collapsed and disabled and its tab buttons are hidden; a window
    /// without a tab controller counts as having hidden tab buttons.
    /// </summary>
    public bool CollapsedAndDisabled { get { return windowController.CollapseController.CollapsedAndDisabled && TabButtonsHide(); } }

    public string Title
    {
        get
        {
            if(windowController == null)
            {
                return "";
            }
            return windowController.Title;
        }
    }

    public bool IsOpen { get { return !this.CloseWindowController.IsWindowHide; } }

    /// <summary>
    /// Text of the save dialog shown by SaveMessage.
    /// </summary>
    protected string adc;
    /// <summary>
    /// Set once a quit request reaches this window while it is open; after that, OnHide asks
    /// nothing and WaitForSaving ends by quitting.
    /// </summary>
    protected bool wantsToQuit = false;

    public GaldaNex.Item OriginalItem = new GaldaNex.Item();
    public GaldaNex.Item EditedItem = new GaldaNex.Item();

    /// <summary>
    /// When true, any answer but Yes resets the edits; the quit path sets it to false, so declining
    /// there keeps them as they are.
    /// </summary>
    private bool saveWithReset = true;
    private bool firstWantsToQuit = true;

    public virtual bool GlobalCoordinate
    {
        get { return true; }
    }

    protected delegate void RemoveItemCallback();

    protected virtual TabController tabController { get {
            return null;
        } }

    protected BaseAction.RemoveItemCallback removeitem_callback;
    protected GaldaNex.Item itemToRemove;

    public bool Initialized { get; protected set; }
    protected bool CanUpdate
    {
        get { return Initialized && IsOpen; }
    }

    public bool Saving { get; protected set; }
    public bool Resetting { get; protected set; }

    /// <summary>
    /// Each window subscribes, so each open one can cancel a quit by returning false.
    /// </summary>
    protected void Start()
    {
        UnityEngine.Application.wantsToQuit += WantsToQuit;
    }

    protected void InitWindowController(IController controller)
    {
        BaseController = controller;
        // Subscribing here makes closing the window raise the save question; until Initialized is
        // set, CanUpdate is false and ActionManager ignores the window.
        CloseWindowController.OnHideWindow += OnHide;
        Initialized = true;
    }

    /// <summary>
    /// Example: with this window open and edited, the first quit request returns false and shows
    /// the dialog without reset; after the answer, QuitDelay quits again, and this time
    /// firstWantsToQuit is false, so the request returns true.
    /// </summary>
    private bool WantsToQuit()
    {
        if (!IsOpen)
        {
            return true;
        }

        wantsToQuit = true;

        if (!Changes() || !firstWantsToQuit)
        {
            return true;
        }

        //Show SaveMessage only for the first window
        if (firstWantsToQuit)
        {
            firstWantsToQuit = false;
            saveWithReset = false;
            SaveMessage();
        }

        //Not close the winodw if the question was not anwered
        return false;
    }

    protected IEnumerator QuitDelay()
    {
        // Waits 0.3 s before asking Unity to quit again.
        yield return new WaitForSeconds(0.3f);
        UnityEngine.Application.Quit();
    }

    protected void OnHide()
    {
        if (wantsToQuit)
        {
            return;
        }

        SaveQuestion();
        // Disabling the component stops its Unity Update calls while the window is hidden.
        enabled = false;
        return;
    }

    public void SaveQuestion(bool withReset = true)
    {
        saveWithReset = withReset;
        if (Changes())
        {
            SaveMessage();
        }
    }

    void SaveMessage()
    {
        // The dialog returns a DialogResult before SaveChanges handles the answer.
        var button = WindowsMessageBox.Request(adc, "Richiesta");

        SaveChanges(button);
    }

    protected virtual void SaveChanges(DialogResult button)
    {
        // Example: Yes sets Saving and applies; No with saveWithReset sets Resetting and resets;
        // No during a quit sets neither flag, so WaitForSaving finishes at once.
        Resetting = Saving = false;
        if (button == DialogResult.Yes)
        {
            Saving = true;
            ApplyChanges();
        }
        else if (saveWithReset)
        {
            Resetting = true;
            Reset();
        }

        StartCoroutine(WaitForSaving());
    }

    protected IEnumerator WaitForSaving()
    {
        yield return new WaitWhile(() => { return Saving || Resetting; });
        Engine.cameraMovement.enabled = true;
        if (wantsToQuit)
        {
            StartCoroutine(QuitDelay());
        }
    }

    public virtual void Open()
    {
    }

    protected virtual bool Changes()
    {
        return false;
    }
    protected virtual void ApplyChanges()
    {
    }

    protected virtual void Reset()
    {
    }

    protected void CollapseAndDisable()
    {
        // The rect is stored before the size is zeroed so RiseAndEnable can restore it.
        windowController.StoreRect();
        windowController.Size = Vector2.zero;
        windowController.CollapseController.EnableCollapseButton(false);
        tabController?.HideTabButtons();
        this.windowController.CollapseController.Collapse(true);
        this.CloseWindowController.ShowCloseButton(false);
    }

    protected void RiseAndEnable()
    {
        windowController.CollapseController.EnableCollapseButton(true);
        this.CloseWindowController.ShowCloseButton(true);
        tabController?.ShowTabButtons();
        this.windowController.CollapseController.Collapse(false);
        windowController.RestoreRect();
    }

    protected bool TabButtonsHide()
    {
        if (tabController == null)
        {
            return true;
        }
        else
        {
            return tabController.TabButtonsHide;
        }
    }

    protected void RemoveItemConfirm(GaldaNex.Item item)
    {
        // A null item does nothing. The message names the current carousel or the current scene by
        // parent type, and only Yes removes the item.
        itemToRemove = item;
        if (itemToRemove == null)
        {
            return;
        }

        string msg = "Vuoi rimuovere l'item " + itemToRemove.id + System.Environment.NewLine;
        switch (itemToRemove.parentType)
        {
            case GaldaNex.ParentType.CAROUSEL:
                msg += "dal carousel " + IVE_Main.manager.GetCurrentCarousel().id + "?";
                break;
            case GaldaNex.ParentType.OBJECT3D:
                msg += "dalla scena " + IVE_Main.manager.GetCurrentScene().id + "?";
                break;
        }

        var button = WindowsMessageBox.Request(msg, "Richiesta");
        if (button == DialogResult.Yes)
        {
            RemoveItem();
        }
    }

    private void RemoveItem()
    {
        if (itemToRemove == null)
        {
            return;
        }

        //REMOVE MOVIE FROM GO
        if (itemToRemove.type == ItemType.MOVIE)
        {
            if (itemToRemove.movie.IsApplied)
            {
                EditedItem.movie.RemoveFromObject();
            }
        }

        if (itemToRemove.type == ItemType.IMAGE)
        {
            if (itemToRemove.image.IsApplied)
            {
                ImageOnObjectOff();
            }
        }

        GaldaNex.Scene scene = IVE_Main.manager.GetCurrentScene();

        #region
        //REMOVE LIGHT FROM SCENE
        Light[] lights = itemToRemove.go.GetComponentsInChildren<Light>();
        if (lights.Length != 0)
        {
            foreach (Light l in lights)
            {
                IVE_ImportedLight impLight = scene.environment.ImportedLights.Find(x => x.light == l);
                if (impLight != null)
                {
                    scene.environment.ImportedLights.Remove(impLight);
                }
            }

            scene.SaveEnvironment();
        }

        //REMOVE DATABASE CONTENT
        if (itemToRemove.type == ItemType.DATABASE)
        {
            // Database items are matched to environment contents by id.
            PelneRix.DbContent content = scene.environment.DbContents.Find(x => x.id == itemToRemove.id);
            if (content != null)
            {
                scene.environment.DbContents.Remove(content);
            }
        }
        #endregion

        IVE_Main.IVE_Loader.RemoveObject(itemToRemove, true);
        // The callback runs after the loader has removed the object; a null callback throws here.
        removeitem_callback();

        string msg = "Rimosso l'oggetto " + itemToRemove.id + System.Environment.NewLine;
        switch (itemToRemove.parentType)
        {
            case GaldaNex.ParentType.CAROUSEL:
                msg += "dal carousel " + IVE_Main.manager.GetCurrentCarousel().id;
                break;
            case GaldaNex.ParentType.OBJECT3D:
                msg += "dalla scena " + scene.id;
                break;
        }

        // The removal notice appears after half a second.
        StartCoroutine(DisplayMessage(msg, 0.5f));
    }

    protected virtual void ImageOnObjectOff()
    {
        EditedItem.image.RemoveFromObject();
        OriginalItem.Place();
        EditedItem.Place();
        EditedItem.image.applyOnObject = false;
    }

    protected IEnumerator DisplayMessage(string msg,float delay)
    {
        yield return new WaitForSeconds(delay);
        Engine.Message(msg);
    }

    /// <summary>
    /// Only VIDEO items carrying an IVE_Video are changed. The path holds the device index as text
    /// and the id is built from it: if Set stores 2 as liveCamIndex, path becomes "2" and id
    /// "video_source_2".
    /// </summary>
    protected void VideoSelection(int videoIndex)
    {
        if (EditedItem.type != ItemType.VIDEO)
        {
            return;
        }

        if (!EditedItem.go.TryGetComponent(out IVE_Video video))
        {
            return;
        }

        video.Set(videoIndex);
        EditedItem.path = video.liveCamIndex.ToString();
        EditedItem.id = "video_source_" + EditedItem.path;
    }
    protected void ResetVideoSelection()
    {
        if (OriginalItem == null || OriginalItem.go == null || OriginalItem.type != ItemType.VIDEO)
        {
            return;
        }
        if(!OriginalItem.go.TryGetComponent(out IVE_Video video))
        {
            return;
        }
        // Reads the device index back from the path, where VideoSelection and the loader keep it.
        VideoSelection(int.Parse(OriginalItem.path));
    }
    protected void NdiSelection(string value)
    {
        if (EditedItem.type != ItemType.NDI)
        {
            return;
        }

        if (!EditedItem.go.TryGetComponent(out Klak.Ndi.NdiReceiver ndiReceiver))
        {
            return;
        }

        // For NDI items, id and path both become the given value.
        EditedItem.id = EditedItem.path = value;
    }

    protected void FontStyle(ref BelneTec.Font font, TMPro.FontStyles styles, bool mode)
    {
        // true ORs the given bits in; false XORs them, flipping each one. Example: Bold|Italic
        // with Bold and false gives Italic.
        if(mode)
        {
            font.Styles |= styles;
        }
        else
        {
            font.Styles ^= styles;
        }
    }

    protected (bool, BelneTec.ChartData) ValidateCluster(bool showMessage)
    {
        // A missing chart manager returns (false, null) without any message.
        if (!IVE_MainChart.ChartDataManager){
            return (false, null);
        }

        // Carousel charts and empty chart data are refused; a message is shown only when
        // showMessage is true.
        if (IVE_MainChart.ChartDataManager.IsCarousel())
        {
            if (showMessage){
                Engine.Message("Operazioni non applicabili su Chart di tipo Carousel");
            }
            return (false, null);
        }

        var chartData = IVE_MainChart.ChartDataManager.GetChartData();
        if (chartData == null || chartData.Cluster.Count == 0)
        {
            if (showMessage){
                Engine.Message("Non vi sono Chart da editare");
            }
            return (false, null);
        }

        return (true, chartData);
    }
}
