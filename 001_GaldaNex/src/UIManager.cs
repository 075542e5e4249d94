using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using UnityEngine;
using UnityEngine.UIElements;
using UIController = IController;

/// <summary>
/// Il manager che gestisce e coordina le finestre dell'UI.<para/>
/// L'UI e' composta da 2 PanelOptions:<para/>
/// - La barra del menu' [TopBox.ui]<para/>
/// - Il Manager [UIandHub.ui]
/// </summary>
public class UIManager : MonoBehaviour
{
    [SerializeField] private PanelSettings panelSettings;
    [SerializeField] private MenuBarController menuBarController;
    [SerializeField] private TimelineController timelineController;

    /// <summary>
    /// Contenitore che dovrebbe contenere l'entita' grafica del .ui designato<para/>
    /// Funziona come un template
    /// </summary>
    [SerializeField] private UIDocument templateContainerDocument;

    private static UIManager _instance;

    /// <summary>
    /// Dimensione della risoluzione della finestra corrente
    /// </summary>
    Vector2 screenResolution = new(0, 0);

    /// <summary>
    /// Margine (in pixel) al di fuori del confine della finestra
    /// </summary>
    readonly int offsetScreen;

    /// <summary>
    /// Rappresenta la risoluzione di riferimento dei panel
    /// </summary>
    Vector2Int referenceResolution => panelSettings.referenceResolution;
    /// <summary>
    /// This is the reference width divided by the real width. It turns screen pixels into panel
    /// units. For example, a reference width of 1920 on a 3840-pixel screen gives 0.5. Until the
    /// first FixedUpdate, screenResolution is 0, and the float division gives Infinity.
    /// </summary>
    float screenRatio => referenceResolution.x / screenResolution.x;

    readonly Dictionary<Type, UIController> controllers = new();
    readonly Dictionary<string, UIController> controllersByName = new();
    readonly List<UIController> openControllers = new();

    /// <summary>
    /// Root dell'ambiente grafico, la quale contiene tutti i panel dell'interfaccia grafica
    /// </summary>
    VisualElement rootPanel => menuBarController.Document.rootVisualElement.parent;

    public event Action OnMouseWindowLeave;
    public static event Action<int> OnUpdateSortLevel;
    public static Action OnUiSize;

    /// <summary>
    /// Pattern SINGLETON: assegna UIManager se già non esiste, in quanto e' un singleton e deve esistere 1 sola istanza,
    /// altrimenti distrugge la nuova instanza appena creata per evitare la duplicazione
    /// </summary>
    void Awake()
    {
        // Only the first UIManager is kept, and later copies destroy their GameObject. The static
        // API always acts on _instance, so calling it before any Awake has run hits a null
        // instance.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        else
        {
            _instance = this;

            // Controllers are taken from child objects at startup, so only windows under this
            // object can be shown or hidden by type or name.
            UIController[] controllers = GetComponentsInChildren<UIController>();
            for (int i = 0; i < controllers.Length; i++)
            {
                // Each controller type and each Name must be unique. A duplicate is logged and not
                // registered, and the first one registered keeps the key.
                if (!this.controllers.TryAdd(controllers[i].GetType(), controllers[i]))
                {
                    Debug.LogError("Errore durante la registrazione dei controller " + controllers[i].Name + " nello UIManager");
                }
                if (!controllersByName.TryAdd(controllers[i].Name, controllers[i]))
                {
                    Debug.LogError($"Errore durante la registrazione dei controller {controllers[i].Name} nello {nameof(UIManager)}." +
                        $"{System.Environment.NewLine}Controllare la variabile 'public override string Name'");
                }
            }

            // The dark background is looked up once here. Dialog handling is quietly skipped when
            // no child has this type.
            hasDarkBackgroundController = this.controllers.TryGetValue(typeof(DarkBackgroundController), out darkBackgroundController);
        }

        // The panel starts at sort order 0, beneath the window sort levels.
        panelSettings.sortingOrder = 0;
    }

    #region Interface
    public static PanelSettings PanelSettings => _instance.panelSettings;

    public static void CloseControllers(List<UIController> excluded) => _instance.closeControllers(excluded);

    /// <inheritdoc cref="rootPanel"/>
    public static VisualElement RootPanel => _instance.rootPanel;

    public static void PanelResolution(int size) => _instance.panelResolution(size);

    public static Vector2Int GetPanelResolution => _instance.referenceResolution;

    public static float ScreenRatio => _instance.screenRatio;

    public static void RegisterMouseLeaveEvent(Action action) => _instance.OnMouseWindowLeave += action;

    public static void UnRegisterMouseLeaveEvent(Action action) => _instance.OnMouseWindowLeave -= action;

    public static MenuBarController MenuBarController => _instance.menuBarController;

    public static VisualElement GetTemplate(string name) => _instance.GetTemplateFromContainer(name);

    /// <summary>
    /// Crea un Dialog, una finestra di conferma.<br/>
    /// NOTA: il risultato della finestra di conferma viene inviato tramite <see cref="IDialogResponse"/> nella callback fornita<br/>
    /// NOTA2: la callback viene chiamata anche nel caso in cui l'utente chiude la finestra con la <b>X</b>
    /// </summary>
    /// <typeparam name="TResponse">Istanza di <see cref="IDialogResponse"/>, inviata con il risultato</typeparam>
    public static ITitleSelectionStage<TResponse> CreateDialog<TResponse>() where TResponse : class, IDialogResponse, new() => DialogBuilder<TResponse>.Create();

    /// <summary>
    /// Mostra la finestra associata alla chiave
    /// </summary>
    public static void ShowWindow(string window, bool isDialog = false) => _instance.Show(window, isDialog);

    /// <summary>
    /// Mostra e posiziona la finestra alla posizione percentuale
    /// </summary>
    /// <param name="xPercentageOffset">Posizione orizzonatale percentuale</param>
    /// <param name="yPercentageOffset">Posizione verticale percentuale</param>
    /// <param name="isDialog">Blocca l'uso delle altre finestre?</param>
    public static void ShowWindow(string window, float xPercentageOffset, float yPercentageOffset, bool isDialog = false) => _instance.Show(window, xPercentageOffset, yPercentageOffset, isDialog);

    /// <inheritdoc cref="ShowWindow(string, bool)"/>
    public static void ShowWindow<T>(bool isDialog = false) where T : UIController => _instance.Show<T>(isDialog);

    /// <inheritdoc cref="ShowWindow(string, float, float, bool)"/>
    public static void ShowWindow<T>(float xPercentageOffset, float yPercentageOffset, bool isDialog = false) where T : UIController => _instance.Show<T>(xPercentageOffset, yPercentageOffset, isDialog);

    /// <summary>
    /// Mostra e posiziona la finestra nell'angolo in basso a destra
    /// </summary>
    public static void ShowWindowBottomRight<T>() where T : UIController => _instance.ShowBottomRight<T>();

    /// <summary>
    /// Mostra e posiziona la finestra nell'angolo in basso a sinistra
    /// </summary>
    public static void ShowWindowBottomLeft<T>() where T : UIController => _instance.ShowBottomLeft<T>();

    /// <inheritdoc cref="ShowWindow(string, bool)"/>
    public static void ShowWindow<T>(T controller, bool isDialog = false, bool centerPosition = true) where T : UIController => _instance.Show(controller, centerPosition, isDialog);

    /// <inheritdoc cref="ShowWindow(string, float, float, bool)"/>
    public static void ShowWindow<T>(T controller, float xPercentageOffset, float yPercentageOffset, bool isDialog = false) where T : UIController => _instance.Show(controller, xPercentageOffset, yPercentageOffset, isDialog);

    /// <summary>
    /// Mostra la finestra laterale relativa alla finestra principale
    /// </summary>
    public static void ShowBySideWindow(string main, string side, bool isDialog = false) => _instance.ShowBySide(main, side, isDialog);

    /// <inheritdoc cref="ShowBySideWindow(string, string, bool)"/>
    public static void ShowBySideWindow<TMain, TSide>(bool isDialog = false) where TMain : UIController where TSide : UIController => _instance.ShowBySide<TMain, TSide>(isDialog);

    /// <inheritdoc cref="ShowBySideWindow(string, string, bool)"/>
    public static void ShowBySideWindow<TMain, TSide>(TMain mainController, TSide sideController, bool isDialog = false) where TMain : UIController where TSide : UIController
        => _instance.ShowBySide(mainController, sideController, isDialog);

    /// <inheritdoc cref="ShowBySideWindow(string, string, bool)"/>
    public static TController ShowAndInitializeBySideWindow<TController, TData>(IController mainController, TData data = default, bool isDialog = false)
        where TController : UIBaseController<TData> where TData : new()
        => _instance.ShowAndInitializeBySide<TController, TData>(mainController, data, isDialog);

    /// <inheritdoc cref="ShowWindow(string, bool)"/>
    public static TController ShowAndInitializeWindow<TController, TData>(TData data = default, bool isDialog = false)
        where TController : UIBaseController<TData> where TData : new()
        => _instance.ShowAndInitialize<TController, TData>(data, isDialog: isDialog);

    /// <summary>
    /// Chiude la finestra
    /// </summary>
    public static void HideWindow(string window) => _instance.Hide(window);

    /// <inheritdoc cref="HideWindow(string)"/>
    public static void HideWindow<T>() where T : UIController => _instance.Hide<T>();

    /// <inheritdoc cref="HideWindow(string)"/>
    public static void HideWindow<T>(T controller) where T : UIController => _instance.Hide(controller);

    /// <summary>
    /// Ritorna il controller della finestra della chiave
    /// </summary>
    public static T GetWindowController<T>() => _instance.GetController<T>();

    /// <summary>
    /// Ritorna il controller della finestra della chiave
    /// </summary>
    public static T GetOpenWindowController<T, U>() => _instance.GetOpenController<T, U>();

    /// <inheritdoc cref="BringWindowOnTop{T}(T)"/>
    public static void BringMenuOnTop() => _instance.BringMenuBarOnTop();

    /// <summary>
    /// Mette la finestra al primo piano
    /// </summary>
    public static T BringOnTop<T>() where T : UIController => _instance.BringWindowOnTop<T>();

    /// <inheritdoc cref="BringWindowOnTop{T}()"/>
    public static T BringOnTop<T>(T controller) where T : UIController => _instance.BringWindowOnTop(controller);

    /// <summary>
    /// Controlla se e' stato aperto uno slider all'interno del progetto
    /// </summary>
    public static bool InfiniteSlider => _instance.infiniteSlider();

    /// <returns>
    /// Ritorna il rapporto tra la larghezza di riferimento del <see cref="PanelSettings"/> e la larghezza reale dello schermo
    /// </returns>
    public static float GetScreenRatio() => _instance.panelSettings.referenceResolution.x / _instance.screenResolution.x;

    /// <inheritdoc cref="textToFloat(string, int)"/>
    public static float TextToFloat(string text, int accuracy = 2) => _instance.textToFloat(text, accuracy);

    /// <inheritdoc cref="UIManager.textToInt(string)"/>
    public static int TextToInt(string text) => _instance.textToInt(text);

    /// <summary>
    /// Ricava solo l'unità e la directory, per le stringhe in input più lunghe di {<see langword="50"/>} caratteri.<br/>
    /// Inserendo un filepath <i>d:/cut/this_is_a_very_very_very_very_very_very_very_very_long_file.ext</i>, usciranno dei caratteri riguardanti l'inizio della stringa ("<b>d:/cut</b>") e la fine ("<b>(...)_very_long_file.ext</b>")
    /// </summary>
    public static string CutTextField(string text)
    {
        int maxchars = 50;

        // Short paths are only given forward slashes. Longer ones keep their root followed by the
        // last 50 characters.
        if (text.Length <= maxchars)
        {
            return text.Replace(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
        }

        string root = System.IO.Path.GetPathRoot(text);
        // When there is no path root, for example on a URL, the URI scheme is used instead. If the
        // text does not parse as a URI, the exception is swallowed and the root stays empty.
        if (root.Length == 0)
        {
            try
            {
                Uri uri = new(text);
                if (uri != null)
                {
                    root = uri.Scheme;
                }
            }
            catch
            {
            }
        }
        // With a 60-character path whose root is "d:\", the result is "d:/ ... " followed by the
        // last 50 characters.
        text = root + " ... " + text[^maxchars..];
        return text.Replace(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
    }
    #endregion Interface

    #region Misc
    public static void OnColorPickerBtn(Color data, Action<Color> callback, IController mainController = null)
    {
        ColorPickerController colorPicker;
        if (mainController == null)
        {
            // Both branches open the picker as a dialog, so it gets the dark background.
            colorPicker = ShowAndInitializeWindow<ColorPickerController, Color>(data, true);
        }
        else
        {
            colorPicker = ShowAndInitializeBySideWindow<ColorPickerController, Color>(mainController, data, true);
        }

        // The callback is added only while nobody is subscribed, so reopening the picker does not
        // stack handlers. While an earlier subscriber remains, the new callback is not attached.
        if (!colorPicker.IsSomeoneSubscripted)
        {
            colorPicker.OnColorChange += callback;
        }
    }
    #endregion Misc

    #region Private
    /// <inheritdoc cref="UIManager.Hide{T}(T)"/>
    void closeControllers(List<UIController> excluded)
    {
        // Every registered controller not in the excluded list goes through Hide, including those
        // already closed. Because of that, the dark-background step in Hide still runs for them.
        foreach (KeyValuePair<Type, UIController> controller in controllers)
        {
            if (!excluded.Contains(controller.Value))
            {
                Hide(controller.Value);
            }
        }
    }

    VisualElement GetTemplateFromContainer(string name)
    {
        // Names can be given with or without the "UXML_" prefix. The whole template tree is cloned
        // on every call, and the named element is taken from that copy.
        VisualElement template = templateContainerDocument.visualTreeAsset.CloneTree().Q<VisualElement>(name.IndexOf("UXML_") >= 0 ? name : "UXML_" + name);
        if (template == null)
        {
            Debug.LogError("Template con nome " + name + " non trovato");
        }

        return template;
    }
    #endregion Private

    #region Window Sorting
    void BringMenuBarOnTop()
    {
        // The menu bar goes one level above the highest window, Count + 2. With no window open it
        // drops to level 1.
        menuBarController.SetSort(openControllers.Count == 0 ? 1 : openControllers.Count + 2);
    }

    /// <inheritdoc cref="BringWindowOnTop{T}(T)"/>
    T BringWindowOnTop<T>() where T : UIController
    {
        T controller = GetController<T>();
        return BringWindowOnTop(controller);
    }

    /// <summary>
    /// Mette la finestra al primo piano cambiando il suo sort e di riflesso anche gli altri
    /// </summary>
    /// <returns>Ritorna <paramref name="controller"/></returns>
    T BringWindowOnTop<T>(T controller) where T : UIController
    {
        // Only windows already in openControllers get reordered. An unknown controller is handed
        // back untouched, so the caller has to add it to the list first, as Show does.
        if (!openControllers.Remove(controller))
        {
            return controller;
        }

        openControllers.Add(controller);
        // The menu bar is put back to level 1 so that the window brought forward covers it.
        menuBarController.SetSort(1);
        UpdateSortLevel();
        return controller;
    }

    /// <summary>
    /// Aggiorna il level sort di tutti i controller
    /// </summary>
    void UpdateSortLevel()
    {
        for (int i = 0; i < openControllers.Count; i++)
        {
            // Open windows take sort levels 2, 3, 4 and so on in list order, so the last entry in
            // openControllers is drawn on top. Level 1 is left for the menu bar when it sits
            // beneath them.
            openControllers[i].SetSort(i + 2);
        }

        // Listeners get the highest level in use, Count + 1, or 0 when nothing is open. With three
        // open windows the levels are 2, 3 and 4, and the value sent is 4.
        int value = openControllers.Count == 0 ? 0 : openControllers.Count + 1;
        OnUpdateSortLevel?.Invoke(value);
    }
    #endregion Window Sorting

    #region Window Show
    /// <inheritdoc cref="Show{T}(T, bool)"/>
    void ShowBySide(string main, string side, bool isDialog = false)
    {
        // The single & makes both lookups run, so both out variables are assigned even when the
        // first lookup fails.
        if (!(controllersByName.TryGetValue(main, out UIController controller) & controllersByName.TryGetValue(side, out UIController sideController)))
        {
            Debug.LogError("Uno o piu' controller non sono stati trovati -> " + main + ", " + side);
        }

        ShowBySide(controller, sideController, isDialog);
    }

    /// <inheritdoc cref="ShowBySide{TMain, TSide}(TMain, TSide, bool)"/>
    void ShowBySide<TMain, TSide>(bool isDialog = false) where TMain : UIController where TSide : UIController
    {
        if (!(controllers.TryGetValue(typeof(TMain), out UIController controller) & controllers.TryGetValue(typeof(TSide), out UIController sideController)))
        {
            Debug.LogError("Uno o piu' controller non sono stati trovati -> TMain, TSide");
        }

        ShowBySide(controller, sideController, isDialog);
    }

    /// <summary>
    /// Mostra la finestra laterale relativa alla finestra principale
    /// </summary>
    void ShowBySide<TMain, TSide>(TMain mainController, TSide sideController, bool isDialog = false) where TMain : UIController where TSide : UIController
    {
        Show(sideController, true, isDialog);
        SetSideWindowPosition(mainController, sideController);
    }

    /// <summary>
    /// Mostra la finestra dalla chiave<para/>
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="HasCenterPosition">Assegna alla finestra una posizione centrale?</param>
    void Show<T>(T controller, bool HasCenterPosition = true, bool isDialog = false) where T : UIController
    {
        if (controller == null)
        {
            return;
        }

        if (controller.IsOpen())
        {
            return;
        }

        // Every dialog goes through the dark background, which ends up directly beneath it: the
        // background is raised first, then the dialog is added and raised above it. The dialog is
        // queued only when a background controller exists.
        if (isDialog && ShowDarkBackgroundController())
        {
            dialogs.Enqueue(controller);
        }

        controller.Show();
        // The window must be added to the list before BringWindowOnTop, because that method does
        // nothing for controllers that are not in the list.
        openControllers.Add(controller);
        _ = BringWindowOnTop(controller);

        // The window is centred only after its first GeometryChangedEvent, because layout sizes
        // are not resolved until then. The handler removes itself so that later resizes do not
        // move the window again.
        if (!HasCenterPosition || !controller.WindowController)
        {
            return;
        }

        void onGeometryChanged(GeometryChangedEvent evt)
        {
            CenterWindow(controller);
            controller.WindowController.EntireWindow.UnregisterCallback<GeometryChangedEvent>(onGeometryChanged);
        }

        controller.WindowController.EntireWindow.RegisterCallback<GeometryChangedEvent>(onGeometryChanged);
    }

    /// <summary>
    /// Mostra e posiziona la finestra dalla chiave
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="xPercertageOffset">Posizione orizzonatale percentuale</param>
    /// <param name="yPercertageOffset">Posizione verticale percentuale</param>
    /// <param name="isDialog">Blocca l'uso delle altre finestre?</param>
    void Show<T>(T controller, float xPercertageOffset, float yPercertageOffset, bool isDialog = false) where T : UIController
    {
        Show(controller, false, isDialog);

        if (!controller.WindowController)
        {
            return;
        }

        void onGeometryChanged(GeometryChangedEvent evt)
        {
            SetRelativeWindowPosition(xPercertageOffset, yPercertageOffset, controller);
            controller.WindowController.EntireWindow.UnregisterCallback<GeometryChangedEvent>(onGeometryChanged);
        }

        controller.WindowController.EntireWindow.RegisterCallback<GeometryChangedEvent>(onGeometryChanged);
    }

    /// <inheritdoc cref="Show{T}(T, bool)"/>
    void Show(string window, bool isDialog = false)
    {
        // A missing name is only logged. The null controller is then passed on, and Show returns
        // early because of its null check.
        if (!controllersByName.TryGetValue(window, out UIController controller))
        {
            Debug.LogError("Non e' stato trovato il controller " + window);
        }

        Show(controller, true, isDialog);
    }

    void Show(string window, float xPercertageOffset, float yPercertageOffset, bool isDialog = false)
    {
        if (!controllersByName.TryGetValue(window, out UIController controller))
        {
            Debug.LogError("Non e' stato trovato il controller " + window);
        }

        Show(controller, xPercertageOffset, yPercertageOffset, isDialog);
    }

    /// <inheritdoc cref="Show{T}(string, bool)"/>
    void Show<T>(bool isDialog = false) where T : UIController
    {
        if (!controllers.TryGetValue(typeof(T), out UIController controller))
        {
            Debug.LogError("Non e' stato trovato il controller " + typeof(T).Name);
        }

        Show(controller, true, isDialog);
    }

    /// <summary>
    /// Returns false when no DarkBackgroundController was registered in Awake. Callers use this to
    /// decide whether to queue the dialog.
    /// </summary>
    bool ShowDarkBackgroundController()
    {
        if (!hasDarkBackgroundController)
        {
            return false;
        }

        darkBackgroundController.Show();
        // The Contains check keeps the background in the list only once when several dialogs open
        // in a row.
        if (!openControllers.Contains(darkBackgroundController))
        {
            openControllers.Add(darkBackgroundController);
        }

        _ = BringWindowOnTop(darkBackgroundController);
        isDarkBackgroundVisible = true;
        return true;
    }

    bool HideDarkBackgroundController()
    {
        if (!hasDarkBackgroundController)
        {
            return false;
        }

        darkBackgroundController.Hide();
        openControllers.Remove(darkBackgroundController);
        isDarkBackgroundVisible = false;
        return true;
    }

    void ShowBottomRight<T>() where T : UIController
    {
        if (!controllers.TryGetValue(typeof(T), out UIController controller))
        {
            Debug.LogError("Non e' stato trovato il controller " + typeof(T).Name);
        }

        Show(controller, false);

        if (!controller.WindowController)
        {
            return;
        }

        VisualElement window = controller.WindowController.EntireWindow;

        void onGeometryChanged(GeometryChangedEvent evt)
        {
            // The window's top-left corner is placed so that its resolved width and height end
            // exactly at the bottom-right edge of the screen, in panel units.
            window.transform.position = new Vector3(screenResolution.x * screenRatio - window.resolvedStyle.width,
                screenResolution.y * screenRatio - window.resolvedStyle.height);

            window.UnregisterCallback<GeometryChangedEvent>(onGeometryChanged);
        }

        window.RegisterCallback<GeometryChangedEvent>(onGeometryChanged);
    }

    void ShowBottomLeft<T>() where T : UIController
    {
        if (!controllers.TryGetValue(typeof(T), out UIController controller))
        {
            Debug.LogError("Non e' stato trovato il controller " + typeof(T).Name);
        }

        Show(controller, false);

        if (!controller.WindowController)
        {
            return;
        }

        VisualElement window = controller.WindowController.EntireWindow;

        void onGeometryChanged(GeometryChangedEvent evt)
        {
            // x is 0 so the window sits on the left edge, and y leaves exactly the window's height
            // above the bottom edge.
            window.transform.position = new Vector3(0,
                screenResolution.y * screenRatio - window.resolvedStyle.height);
            window.UnregisterCallback<GeometryChangedEvent>(onGeometryChanged);
        }

        window.RegisterCallback<GeometryChangedEvent>(onGeometryChanged);
    }

    /// <inheritdoc cref="Show{T}(T, bool)"/>
    void Show<T>(float xPercertageOffset, float yPercertageOffset, bool isDialog = false) where T : UIController
    {
        if (!controllers.TryGetValue(typeof(T), out UIController controller))
        {
            Debug.LogError("Non e' stato trovato il controller " + typeof(T).Name);
        }

        Show(controller, xPercertageOffset, yPercertageOffset, isDialog);
    }

    /// <inheritdoc cref="Show{T}(T)"/>
    TController ShowAndInitialize<TController, TData>(TData data, bool HasCenterPosition = true, bool isDialog = false)
        where TController : UIBaseController<TData> where TData : new()
    {
        // GetController logs an error and returns null for an unregistered type. The ?. avoids
        // calling Initialize on null, and Show then does nothing.
        TController controller = GetController<TController>();
        controller?.Initialize(data);
        Show(controller, HasCenterPosition, isDialog);

        return controller;
    }

    TController ShowAndInitialize<TController, TData>(TData data, float xPercertageOffset, float yPercertageOffset, bool isDialog = false)
        where TController : UIBaseController<TData> where TData : new()
    {
        TController controller = ShowAndInitialize<TController, TData>(data, false, isDialog);

        if (!controller.WindowController)
        {
            return controller;
        }

        void onGeometryChanged(GeometryChangedEvent evt)
        {
            SetRelativeWindowPosition(xPercertageOffset, yPercertageOffset, controller);
            controller.WindowController.EntireWindow.UnregisterCallback<GeometryChangedEvent>(onGeometryChanged);
        }

        controller.WindowController.EntireWindow.RegisterCallback<GeometryChangedEvent>(onGeometryChanged);

        return controller;
    }

    TController ShowAndInitializeBySide<TController, TData>(IController mainController, TData data, bool isDialog = false) where TController : UIBaseController<TData> where TData : new()
    {
        // The window is shown centred first. The side position is applied on the side window's
        // next geometry change, which replaces the centred position.
        TController controller = ShowAndInitialize<TController, TData>(data, isDialog: isDialog);
        SetSideWindowPosition(mainController, controller);

        return controller;
    }
    #endregion Window Show

    #region Window Hide
    /// <summary>
    /// Chiude la finestra dalla chiave
    /// </summary>
    void Hide<T>(T controller) where T : UIController
    {
        if (controller == null)
        {
            return;
        }

        // The background is taken down on every Hide while it is visible, whichever window is
        // closing, and one queued dialog is dropped. This runs before the IsOpen check, so hiding
        // a window that is already closed still removes the background.
        if (isDarkBackgroundVisible && HideDarkBackgroundController())
        {
            dialogs.Dequeue();
        }

        if (!controller.IsOpen())
        {
            return;
        }

        controller.Hide();
        openControllers.Remove(controller);

        // If dialogs are still queued, the background comes back under the most recently opened
        // window that is not the background itself, and that window is brought on top again.
        if (dialogs.Count > 0 && openControllers.Count > 0)
        {
            UIController controllerToBringOnTop = openControllers.FindLast((x) => x != darkBackgroundController);
            if (controllerToBringOnTop != null)
            {
                ShowDarkBackgroundController();
                BringOnTop(controllerToBringOnTop);
            }
        }

        // The levels are reassigned after the removal so that no gap is left where the closed
        // window was.
        UpdateSortLevel();
    }

    /// <inheritdoc cref="Hide{T}(T)"/>
    void Hide(string window)
    {
        if (!controllersByName.TryGetValue(window, out UIController controller))
        {
            Debug.LogError("Non e' stato trovato il controller " + window);
        }

        Hide(controller);
    }

    /// <inheritdoc cref="Hide{T}(T)"/>
    void Hide<T>() where T : UIController
    {
        if (!controllers.TryGetValue(typeof(T), out UIController window))
        {
            Debug.LogError("Non e' stato trovato il controller " + typeof(T).Name);
        }

        Hide(window);
    }
    #endregion Window Hide

    #region Window Getters
    /// <summary>
    /// Ritorna il controller utile
    /// </summary>
    T GetController<T>()
    {
        if (!controllers.TryGetValue(typeof(T), out UIController window))
        {
            Debug.LogError("Non e' stato trovato il controller " + typeof(T).Name);
        }

        return (T)window;
    }

    /// <summary>
    /// Se trova un controller aperto di tipo <typeparamref name="T"/>, la ritorna, altrimenti prova a cercare quello di tipo <typeparamref name="U"/>
    /// </summary>
    T GetOpenController<T, U>()
    {
        // When T is not open, the controller registered for U is cast to T whether it is open or
        // not. If neither type is registered, the result is the default.
        if (controllers.TryGetValue(typeof(T), out UIController window) && window.IsOpen())
        {
            return (T)window;
        }

        if (controllers.TryGetValue(typeof(U), out window))
        {
            _ = window.IsOpen();
            return (T)window;
        }

        return (T)window;
    }
    #endregion Window Getters

    #region Window Position
    /// <summary>
    /// La finestra laterale si sistema in una posizione a destra o a sinistra in base allo spazio della finestra principale 
    /// </summary>
    void SetSideWindowPosition<TMain, TSide>(TMain mainController, TSide sideController) where TMain : UIController where TSide : UIController
    {
        if (mainController.WindowController is null || sideController.WindowController is null)
        {
            return;
        }

        VisualElement mainWindow = mainController.WindowController.EntireWindow;
        VisualElement sideWindow = sideController.WindowController.EntireWindow;

        void action()
        {
            const int sideSpaceOffset = 10;
            VisualElement rightSide = mainWindow;
            // The side window goes on the right of the main window when the main window's centre
            // is left of the screen's middle, and on the left otherwise, always 10 units apart. If
            // it fits on neither side, it is centred instead.
            float screenHalf = screenResolution.x / 2 * screenRatio;
            if (sideWindow.resolvedStyle.width <= rightSide.transform.position.x - sideSpaceOffset ||
                                                    sideWindow.resolvedStyle.width <= screenResolution.x * screenRatio - rightSide.transform.position.x - rightSide.layout.width - sideSpaceOffset)
            {
                sideWindow.transform.position = rightSide.transform.position.x + rightSide.layout.width / 2 < screenHalf
                                                ?
                                                new Vector3(rightSide.transform.position.x + rightSide.layout.width + sideSpaceOffset, rightSide.transform.position.y)
                                                :
                                                new Vector3(rightSide.transform.position.x - sideWindow.resolvedStyle.width - sideSpaceOffset, rightSide.transform.position.y);
            }
            else
            {
                CenterWindow(sideController);
            }
        }

        void onGeometryChanged(GeometryChangedEvent evt)
        {
            action();
            sideWindow.UnregisterCallback<GeometryChangedEvent>(onGeometryChanged);
        }

        sideWindow.RegisterCallback<GeometryChangedEvent>(onGeometryChanged);
    }

    /// <summary>
    /// Centra al centro dello schermo
    /// </summary>
    void CenterWindow<T>(T controller) where T : UIController
    {
        if (!controller.WindowController)
        {
            return;
        }

        VisualElement window = controller.WindowController.EntireWindow;

        // The screen size is converted to panel units with screenRatio, then the window's own
        // layout centre is subtracted. This puts the window's centre at the middle of the screen.
        window.transform.position = new Vector3(screenResolution.x * screenRatio / 2 - window.layout.center.x,
            (screenResolution.y * screenRatio / 2) - window.layout.center.y);
    }

    void SetRelativeWindowPosition<T>(float xPercentage, float yPercentage, T controller) where T : UIController
    {
        if (!controller.WindowController)
        {
            return;
        }

        if (xPercentage > 100 || xPercentage < 0 || yPercentage < 0 || yPercentage > 100)
        {
            CenterWindow(controller);
        }

        VisualElement window = controller.WindowController.EntireWindow;

        const int yOffset = 5;
        // Percentages are limited so that the window stays below the menu bar and keeps its
        // draggable zone on screen. For example, a menu bar 54 high on a reference height of 1080
        // gives a minimum of 5%.
        float yWithSlider = menuBarController.MenuBarHeight / referenceResolution.y * 100;
        float yWithWindow = ((referenceResolution.y - controller.WindowController.DraggableController.DraggableZone) / referenceResolution.y) * 100;
        // This is the largest x percentage at which the window's right edge still stays inside the
        // reference width.
        float maxXAvailable = ((referenceResolution.x - window.resolvedStyle.width) / referenceResolution.x) * 100;

        xPercentage = Math.Min(xPercentage, maxXAvailable);
        yPercentage = Math.Clamp(yPercentage, yWithSlider, yWithWindow);

        // 5 units are added when y was raised to the menu-bar limit, and 5 are taken away
        // otherwise, including when y was not changed at all.
        window.transform.position = new Vector3(screenResolution.x * screenRatio * (xPercentage / 100),
                                                screenResolution.y * screenRatio * (yPercentage / 100) + (yPercentage == yWithSlider ? yOffset : -yOffset));
    }
    #endregion Window Position

    /// <summary>
    /// Controlla se e' stato aperto uno slider all'interno del progetto
    /// </summary>
    /// <returns>
    /// Ritorna <see langword="true"/> se lo slider a velocita' infinita e' attivo, ritorna <see langword="false"/> se e' disattivo
    /// </returns>
    bool infiniteSlider()
    {
        // Before the main system has initialized, the answer is always false and no controller is
        // asked.
        if (!IVE_Main.Initialized)
        {
            return false;
        }

        foreach (KeyValuePair<Type, UIController> controller in controllers)
        {
            if (controller.Value.InfiniteSlider())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Cambia la risoluzione del user interface in base alla scelta
    /// </summary>
    /// <param name="size">Valore dalle impostazioni da 1 a 5</param>
    void panelResolution(int size)
    {
        Vector2Int resolution = new();
        // Sizes 1 to 5 go from the largest reference resolution to 1920x1080. A higher reference
        // resolution makes the interface smaller. Any other size leaves the resolution at (0, 0).
        switch (size)
        {
            case 1:
                resolution = new Vector2Int(2880, 1620);
                break;
            case 2:
                resolution = new Vector2Int(2640, 1485);
                break;
            case 3:
                resolution = new Vector2Int(2400, 1350);
                break;
            case 4:
                resolution = new Vector2Int(2160, 1225);
                break;
            case 5:
                resolution = new Vector2Int(1920, 1080);
                break;
        }
        panelSettings.referenceResolution = resolution;

        LogoController.Instance.PanelResolution(resolution);

        const float topBoxHeight = 72;
        // sizeY is the fixed top bar height of 72, converted with the new screenRatio, since the
        // reference resolution was just changed.
        float sizeY = topBoxHeight * screenRatio;

        List<UIController> snapshot = openControllers.ToList();
        for (int i = 0; i < snapshot.Count; i++)
        {
            WindowController controller = snapshot[i].WindowController;

            if (!controller)
            {
                continue;
            }

            //Clamp nel caso il controller sconfini
            if (controller.Position.x + controller.Size.x > screenRatio * Screen.width)
            {
                controller.Position = new Vector2(screenRatio * Screen.width - controller.Size.x, controller.Position.y);
            }

            if (controller.Position.y - sizeY > screenRatio * Screen.height)
            {
                controller.Position = new Vector2(controller.Position.x, screenRatio * Screen.height - sizeY);
            }

            // Each window is brought forward in list order, which rebuilds the same stacking after
            // the change.
            _ = BringWindowOnTop(snapshot[i]);
        }
        // The chosen size is saved so that it can be restored later.
        IVE_Main.MiscellaneousData.UI_Size = size;
        IVE_Main.MiscellaneousData.Write();

        OnUiSize?.Invoke();
    }

    /// <param name="accuracy">Quanti numeri dopo la virgola (default = 2)</param>
    float textToFloat(string text, int accuracy = 2)
    {
        const char point = '.';
        // Only digits and '.' are kept, so a minus sign is dropped and negative input comes out
        // positive. Anything after a second point is cut off. For example, "1.2.3" becomes "1.2".
        string newString = new(text.Where(c => char.IsDigit(c) || c == point).ToArray());

        if (newString.Count(c => c == point) > 1)
        {
            int index = newString.IndexOf(point, newString.IndexOf(point) + 1);
            newString = newString.Substring(0, index);
        }

        // float.TryParse uses the invariant culture, so "1.5" is read as 1.5 whatever the system
        // decimal separator is.
        if (float.TryParse(newString, NumberStyles.Float, CultureInfo.InvariantCulture, out float result))
        {
            // The result is rounded to the given number of decimals. With accuracy 2, 3.14159
            // becomes 314.159, then 314, then 3.14. Text that cannot be parsed, including an empty
            // string, gives 0.
            result = Mathf.Round(result * Mathf.Pow(10, accuracy)) / Mathf.Pow(10, accuracy);
        }
        else
        {
            result = 0f;
        }

        return result;
    }

    /// <summary>
    /// Converte una stringa di caratteri di tipo Text in uno intero di tipo integer
    /// </summary>
    int textToInt(string text)
    {
        // Every non-digit is dropped. "-12a3" gives 123, and a value beyond int range fails
        // TryParse and returns 0.
        string TextInt = new(text.Where(c => char.IsDigit(c)).ToArray());
        if (!int.TryParse(TextInt, out int result))
        {
            result = 0;
        }
        return result;
    }

    /// <summary>
    /// The cached resolution is refreshed at every fixed step, which keeps screenRatio up to date
    /// after window resizes.
    /// </summary>
    void FixedUpdate()
    {
        //Controllo sui cambi di risoluzioni del display usato
        if (screenResolution.x != Screen.width)
        {
            screenResolution.x = Screen.width;
        }
        if (screenResolution.y != Screen.height)
        {
            screenResolution.y = Screen.height;
        }

        //Controllo se il mouse esce dal confine della finestra dell'applicazione
        if (Input.mousePosition.x <= offsetScreen || Input.mousePosition.x >= Screen.width - offsetScreen ||
            Input.mousePosition.y <= offsetScreen || Input.mousePosition.y >= Screen.height - offsetScreen)
        {
            OnMouseWindowLeave?.Invoke();
        }
    }

    #region Dialogs
    IController darkBackgroundController;
    bool hasDarkBackgroundController;
    bool isDarkBackgroundVisible;

    /// <summary>
    /// Holds one entry per dialog shown with a dark background. Its count tells Hide whether the
    /// background must be brought back.
    /// </summary>
    Queue<IController> dialogs = new();
    #endregion Dialogs
}
