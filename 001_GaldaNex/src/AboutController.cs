/*
 * Sets up the about window at start. The two site buttons open the address held in their own text
 * and show a click cursor while hovered. The version label gets the version constant appended. The
 * license-reset button is wired only if a License_Checker object exists and is hidden otherwise.
 * Initialize writes the next license check date into the license label.
 */
using System.Globalization;
using unitycodercom_FAIcons;
using UnityEngine;
using UnityEngine.UIElements;

public class AboutController : UIBaseController<bool>
{
    [SerializeField] protected UIDocument document;
    public override string Name => "AboutWindow";
    public override UIDocument Document => document;

    [SerializeField]
    protected WindowController windowController;
    public override WindowController WindowController { get { return windowController; } }

    Label LicenseInfo;
    Button BrilenorSiteBtn;
    Button VirtualSetSiteBtn;
    Button ResetLicense;

    protected void Start()
    {
        // Loaded once and shared by both hover handlers; the hotspot (20, 0) is an offset in
        // pixels from the texture's top-left corner.
        Texture2D CursorClick = Resources.Load<Texture2D>("CursorClick");

        VirtualSetSiteBtn = document.rootVisualElement.Q<Button>("virtual-set-site-button");
        VirtualSetSiteBtn.RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {
            // The button's displayed text is the address passed to the operating system.
            System.Diagnostics.Process.Start(VirtualSetSiteBtn.text);
        });
        VirtualSetSiteBtn.RegisterCallback<MouseOverEvent>((MouseOverEvent evt) =>
        {
            Cursor.SetCursor(CursorClick, new Vector2(20, 0), CursorMode.ForceSoftware);
        });
        VirtualSetSiteBtn.RegisterCallback<MouseOutEvent>((MouseOutEvent evt) =>
        {
            Cursor.SetCursor(null, Vector3.zero, CursorMode.ForceSoftware);
        });

        BrilenorSiteBtn = document.rootVisualElement.Q<Button>("brilenor-site-button");
        BrilenorSiteBtn.RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {
            System.Diagnostics.Process.Start(BrilenorSiteBtn.text);
        });
        BrilenorSiteBtn.RegisterCallback<MouseOverEvent>((MouseOverEvent evt) =>
        {
            Cursor.SetCursor(CursorClick, new Vector2(20, 0), CursorMode.ForceSoftware);
        });
        BrilenorSiteBtn.RegisterCallback<MouseOutEvent>((MouseOutEvent evt) =>
        {
            Cursor.SetCursor(null, Vector3.zero, CursorMode.ForceSoftware);
        });
        var version = document.rootVisualElement.Q<Label>("license_version");
        // Appends, so the label's UXML text acts as a prefix.
        version.text += Constants.Version;

        LicenseInfo = document.rootVisualElement.Q<Label>("license-label");

        ResetLicense = document.rootVisualElement.Q<Button>("reset-license_btn");
        // Looked up only once here, so if the object appears later the reset button stays hidden.
        GameObject g = GameObject.Find("License_Checker");
        if (g)
        {
            LMP_userlicensecheck.UserLicenseCheck UserLicenseCheck = g.GetComponent<LMP_userlicensecheck.UserLicenseCheck>();
            ResetLicense.RegisterCallback<ClickEvent>((ClickEvent evt) =>
            {
                LogoController.Instance.StoreVisibility();
                ActionManager.Instance.ResettingLicense = true;
                UserLicenseCheck.ResetLicense();
            });
        }
        else
            ResetLicense.style.display = DisplayStyle.None;

        base.Start();
    }

    public override void Initialize(bool data = false)
    {
        var culture = new CultureInfo("it-IT");
        // LicenseInfo is assigned in Start, so this needs Start to have run; the it-IT culture
        // fixes the date format whatever the machine's locale.
        LicenseInfo.text = "Prossimo license check il " + LicensePreferences.PrefValues.NextChecked.ToString(culture);
    }
}
