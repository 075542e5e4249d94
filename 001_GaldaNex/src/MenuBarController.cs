using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.UIElements;
using GaldaNex;

/// <summary>
/// Structure of the toolbar.<br></br>
/// Menu bar -> Buttons (drop downs) -> Sub menus -> Subsub menus -> Subsubsub menus...
/// </summary>
public class MenuBarController : MonoBehaviour
{
    #region Attributes
    /// <summary>
    /// The element where the toolbar is going to be put at.
    /// </summary>
    public UIDocument Document { get { return document; } }
    /// <summary>
    /// The visual element of the toolbar.<br></br>
    /// This is the root visual element of the <c>Document</c>.
    /// </summary>
    public UI_MenuBar MenuBar { get; protected set; }
    /// <summary>
    /// The height of the toolbar.
    /// </summary>
    public float MenuBarHeight { get { return MenuBar.resolvedStyle.height; } }
    /// <summary>
    /// Whether the toolbar is visible at screen or not.
    /// </summary>
    public bool Visible 
    { 
        get 
        {
            // This reads the inline style only, so a visibility set from a style sheet is not
            // reflected here.
            return document.rootVisualElement.style.visibility == Visibility.Visible;
        }
        set 
        {
            document.rootVisualElement.style.visibility = value ? Visibility.Visible : Visibility.Hidden;
        }
    }
    /// <summary>
    /// Whether this toolbar has been started or not.
    /// </summary>
    public bool Started {  get; protected set; }

    [SerializeField]
    private UIDocument document;

    [SerializeField]
    private bool hideCollapseButtons;

    [SerializeField]
    private bool showStatusLabel;

    /// <summary>
    /// The list of BASE MENU BUTTONS, given from inspector.<br></br>
    /// The modifications are done to <c>BaseMenuButtons</c>.<br></br>
    /// If <c>BaseMenuButtons</c> is empty you can add here your buttons.
    /// </summary>
    [SerializeField]
    private Constants.Element[] BaseMenuButtonsInspector;

    /// <summary>
    /// The list of SUB ELEMENTS, given from inspector.<br></br>
    /// The modifications are done to <c>SubElements</c>.<br></br>
    /// If <c>SubElements</c> is empty you can add here your sub menus.
    /// </summary>
    [SerializeField]
    private Constants.Element[] SubElements_Inspector;
    #endregion

    #region Auxiliary_structures
    /// <summary>
    /// The structure of the base menu buttons.
    /// </summary>
    public List<Constants.Element> BaseMenuButtons;

    /// <summary>
    /// The structure of the sub menus (from the base menu buttons).
    /// </summary>
    public List<Constants.Element> SubElements;

    /// <summary>
    /// List of base menu buttons dictionaries.<br></br>
    /// Built from <c>BaseMenuButtons</c>.<br></br>
    /// Is used as facilitator to find faster a base menu structure.
    /// </summary>
    public Dictionary<string, SubElementDictionary> BaseMenuButtonsDict;

    /// <summary>
    /// List of sub elements dictionaries.<br></br>
    /// Built from <c>SubElements</c>.<br></br>
    /// Is used as facilitator to find faster a sub menu structure.
    /// </summary>
    public Dictionary<string, SubElementDictionary> SubElementsDict;

    /// <summary>
    /// Character used to separate paths in toolbarY JERARQUIA.
    /// </summary>
    public const char pathSeparator = '/';
    #endregion

    #region Utils
    /// <summary>
    /// The current submenu on top of the current toolbar.
    /// </summary>
    private UI_SubMenu SubMenuFather;

    /// <summary>
    /// Whether we can remove a submenu.
    /// </summary>
    private bool GetClick;
    #endregion

    /// <summary>
    /// Builds the toolbar, its structures and its events.
    /// </summary>
    protected void Start()
    {
        // The dictionaries must exist before UpdateVoices runs, because it clears them first.
        BaseMenuButtonsDict = new Dictionary<string, SubElementDictionary>();
        SubElementsDict = new Dictionary<string, SubElementDictionary>();

        // MenuBar must be created before UpdateVoices(true), which pushes the buttons into it.
        MenuBar = new UI_MenuBar();
        document.rootVisualElement.Add(MenuBar);
        // This needs an element named "toolbar-horizontal" in the document. Q returns null when
        // none exists, and the call then throws.
        document.rootVisualElement.Q<VisualElement>("toolbar-horizontal").PlaceInFront(MenuBar);

        BaseMenuButtons = ConvertArrayToList(BaseMenuButtonsInspector);
        SubElements = ConvertArrayToList(SubElements_Inspector);

        // The base buttons are built first, then the sub-elements. Each call refreshes only its
        // own dictionary.
        UpdateVoices(true);
        UpdateVoices(false);

        MenuBar.OnMenuButtonClicked += OnMenuButtonClicked;
        MenuBar.OnMenuButtonEntered += OnMenuButtonEntered;
        MenuBar.OnDeselect += RemoveSubMenu;
        // Any click on the bar raises the menu layer above other UI before the button handlers
        // act.
        MenuBar.RegisterCallback<ClickEvent>(evt =>
        {
            UIManager.BringMenuOnTop();
        });

        if (hideCollapseButtons)
        {
            MenuBar.HideCollapseButtons();
        }

        if (showStatusLabel)
        {
            MenuBar.AddStatusLabel();
        }

        // This draws the panel on the first display.
        document.panelSettings.targetDisplay = 0;

        Started = true;
    }

    #region Public_functions
    /// <summary>
    /// Add the menu voices defined by the user into its correct position in the structure.<br></br>
    /// This function only accepts ONE VOICE.<br></br>
    /// For more than one, use <c>Add(string path, List(int) subVoices)</c>.<br></br>
    /// For access directly in the structure, use <c>Add(List(string) voices, List(int) subVoices)</c>.<br></br>
    /// Parameters:<br></br>
    /// <paramref name="voice"> is the TOOLBAR PATH, can be empty(""), add in menu button list.<br></br>
    /// <paramref name="subVoices"> SUBMENU VOICES.
    /// </summary>
    /// <param name="voice"> The absolute path to a menu/sub menu in the toolbar.</param>
    /// <param name="subVoices"> The sub menu names defined by the user, ONLY ONE.</param>
    /// <returns>true = added correctly<br></br>false = already exist</returns>
    public bool Add(List<string> voice)
    {
        return Add(voice, new List<string>());
    }

    /// <summary>
    /// Add the menu voices defined by the user into its correct position in the structure.<br></br>
    /// This function only accepts ONE VOICE.<br></br>
    /// For more than one, use <c>Add(string path, List(int) subVoices)</c>.<br></br>
    /// For access directly in the structure, use <c>Add(List(string) voices, List(int) subVoices)</c>.<br></br>
    /// Parameters:<br></br>
    /// <paramref name="voice"> is the TOOLBAR PATH, can be empty(""), add in menu button list.
    /// </summary>
    /// <param name="path"> The absolute path to a menu/sub menu in the toolbar.</param>
    /// <returns>true = added correctly<br></br>false = already exist</returns>
    public bool Add(string path)
    {
        return Add(ConvertPathToList(path));
    }

    /// <summary>
    /// Add the menu voices defined by the user into its correct position in the structure.<br></br>
    /// This function only accepts ONE VOICE.<br></br>
    /// For more than one, use <c>Add(string path, List(int) subVoices)</c>.<br></br>
    /// For access directly in the structure, use <c>Add(List(string) voices, List(int) subVoices)</c>.<br></br>
    /// Parameters:<br></br>
    /// <paramref name="voice"> is the TOOLBAR PATH, can be empty(""), add in menu button list.<br></br>
    /// <paramref name="subVoices"> SUBMENU VOICES.
    /// </summary>
    /// <param name="path"> The absolute path to a menu/sub menu in the toolbar.</param>
    /// <param name="subVoices"> The sub menu names defined by the user, ONLY ONE.</param>
    /// <returns>true = added correctly<br></br>false = already exist</returns>
    public bool Add(string path, List<string> subVoices)
    {
        return Add(ConvertPathToList(path), subVoices);
    }

    /// <summary>
    /// Add the menu voices defined by the user into its correct position in the structure.<br></br>
    /// This function only accepts ONE VOICE.<br></br>
    /// For more than one, use <c>Add(string path, List(int) subVoices)</c>.<br></br>
    /// For access directly in the structure, use <c>Add(List(string) voices, List(int) subVoices)</c>.<br></br>
    /// Parameters:<br></br>
    /// <paramref name="voice"> is the TOOLBAR PATH, can be empty(""), add in menu button list.<br></br>
    /// <paramref name="subVoices"> SUBMENU VOICES.
    /// </summary>
    /// <param name="voice"> The path to a menu/sub menu in the toolbar.</param>
    /// <param name="subVoices"> The sub menu names defined by the user, ONLY ONE.</param>
    /// <returns>true = added correctly<br></br>false = already exist</returns>
    public bool Add(List<string> voice, List<string> subVoices)
    {
        return Add(voice, SubElementFromList(subVoices));
    }

    /// <summary>
    /// Add the menu voices defined by the user into its correct position in the structure.<br></br>
    /// This function only accepts ONE VOICE.<br></br>
    /// For more than one, use <c>Add(string path, List(int) subVoices)</c>.<br></br>
    /// For access directly in the structure, use <c>Add(List(string) voices, List(int) subVoices)</c>.<br></br>
    /// Parameters:<br></br>
    /// <paramref name="voice"> is the TOOLBAR PATH, can be empty(""), add in menu button list.<br></br>
    /// <paramref name="subVoices"> SUBMENU VOICES.
    /// </summary>
    /// <param name="path"> The absolute path to a menu/sub menu in the toolbar.</param>
    /// <param name="subVoices"> The sub menu names defined by the user, ONLY ONE.</param>
    /// <returns>true = added correctly<br></br>false = already exist</returns>
    public bool Add(string path, Constants.SubElement[] subVoices)
    {
        return Add(ConvertPathToList(path), subVoices);
    }

    /// <summary>
    /// Add the menu voices defined by the user into its correct position in the structure.<br></br>
    /// This function only accepts ONE VOICE.<br></br>
    /// For more than one, use <c>Add(string path, List(int) subVoices)</c>.<br></br>
    /// For access directly in the structure, use <c>Add(List(string) voices, List(int) subVoices)</c>.<br></br>
    /// Parameters:<br></br>
    /// <paramref name="voice"> is the TOOLBAR PATH, can be empty(""), add in menu button list.<br></br>
    /// <paramref name="subVoices"> SUBMENU VOICES.
    /// </summary>
    /// <param name="voice"> The path to a menu/sub menu in the toolbar.</param>
    /// <param name="subVoices"> The sub menu names defined by the user, ONLY ONE.</param>
    /// <returns>true = added correctly<br></br>false = already exist</returns>
    public bool Add(List<string> voice, Constants.SubElement[] subVoices)
    {
        // An empty path is refused. A one-segment path always adds or replaces a top-level button
        // and returns true.
        if (voice.Count == 0)
        {
            return false;
        }

        // The caller's lists are changed in place, both the separators here and the last segment
        // removed further down.
        ChangePathSeparator(voice, subVoices);

        int index = BaseMenuButtons.FindIndex(x => x.id == voice[0]);

        if(voice.Count == 1)
        {
            if(index < 0)
            {
                //Create new menu voice
                CreateNewMenuVoice(voice[0], subVoices);
            }
            else
            {
                //Already exists, so replace it
                ReplaceMenuVoice(voice[0], subVoices);
            }

            return true;
        }

        string subMenuVoice = "";
        string subMenupath = "";

        // Each pass joins a shortened copy of the path into a parent path and creates that
        // parent's row through AddNewVoicesToSubMenu when it is not found.
        for(int i = 0; i < voice.Count - 1; i++)
        {
            //Return the list up to the current element (parent of the voice to search).
            List<string> localPath = new (voice);
            localPath.RemoveRange(i + 1, localPath.Count - (i + 1));   //Remove later elements from list

            subMenupath = string.Join(pathSeparator, localPath);

            subMenuVoice = voice[i + 1];

            index = SubElements.FindIndex(x => x.path == subMenupath && x.id == subMenuVoice);
            if(index < 0)
            {
                //Not found, create
                AddNewVoicesToSubMenu(subMenupath, new List<string> { subMenuVoice });
            }
        }

        //Add it
        subMenuVoice = voice[^1];
        voice.RemoveAt(voice.Count - 1);

        subMenupath = string.Join(pathSeparator, voice);

        // An existing element with the same path and id is replaced, so the return value is always
        // true here.
        CreateNewSubMenu(subMenuVoice, subMenupath, subVoices);

        return true;
    }

    /// <summary>
    /// Replaces a character in a string for the toolbar path separator <c>pathSeparator</c>.<br></br>
    /// The character to remove is set in variable <c>pathSeparator</c> as a '/'.
    /// </summary>
    /// <param name="original"> The string to hange the character from. </param>
    /// <returns>The string with the replaced character. </returns>
    public string ReplaceChar(string original)
    {
        // Backslashes become the path separator, so "File\Open" and "File/Open" name the same
        // entry.
        return original.Replace('\\', pathSeparator);
    }

    private void ChangePathSeparator(List<string> voice, Constants.SubElement[] subVoices)
    {
        for(int i = 0; i < voice.Count; i++)
        {
            voice[i] = ReplaceChar(voice[i]);
        }

        for (int i = 0; i < subVoices.Length; i++)
        {
            subVoices[i].id = ReplaceChar(subVoices[i].id);
        }
    }

    /// <summary>
    /// Makes the toolbar empty.
    /// </summary>
    public void Clear(string path)
    {
        Clear(ConvertPathToList(path));
    }

    /// <summary>
    /// Makes the toolbar empty.
    /// </summary>
    public void Clear(List<string> voice)
    {
        // This empties the sub-elements of the given path by replacing them with none.
        Replace(voice, new List<string>());
    }

    /// <summary>
    /// Completly removes a menu/sub menu element (from toolbar button list) from the structure.
    /// </summary>
    /// <param name="path"> The absolute path to the menu/sub menu in the toolbar.</param>
    /// <returns>true = removed correctly<br></br>false = path invalid or element not found</returns>
    public bool Remove(string path)
    {
        return Remove(ConvertPathToList(path));
    }

    /// <summary>
    /// Removes a sub element given a toolbar path.
    /// </summary>
    /// <param name="voice"> The toolbar path.</param>
    /// <returns>true = removed correctly<br></br>false = path invalid or element not found</returns>
    public bool Remove(List<string> voice)
    {
        if(voice.Count == 0)
        {
            return false;
        }

        if(voice.Count == 1)
        {
            // A one-segment path removes a whole top-level button.
            int index = BaseMenuButtons.FindIndex(x => x.id == voice[0]);
            if(index < 0)
            {
                return false;
            }

            BaseMenuButtons.RemoveAt(index);
            UpdateVoices(true);
            return true;
        }

        // Deeper paths are matched as one joined string against the full row paths.
        string search = string.Join(pathSeparator, voice);

        //Search into list
        return RemoveVoice(search);
    }

    /// <summary>
    /// Deletes the subelements of a specific element to replace them for the user's new subelements.
    /// </summary>
    /// <param name="path"> The path to the element to be replaced.</param>
    /// <param name="subVoices"> The new subelements.</param>
    public void Replace(string path, List<string> subVoices)
    {
        Replace(ConvertPathToList(path), SubElementFromList(subVoices));
    }

    /// <summary>
    /// Deletes the subelements of a specific element to replace them for the user's new subelements.
    /// </summary>
    /// <param name="voice"> The path to the element to be replaced.</param>
    /// <param name="subVoices"> The new subelements.</param>
    public void Replace(List<string> voice, List<string> subVoices)
    {
        Replace(voice, SubElementFromList(subVoices));
    }

    /// <summary>
    /// Deletes the subelements of a specific element to replace them for the user's new subelements.
    /// </summary>
    /// <param name="path"> The path to the element to be replaced.</param>
    /// <param name="subVoices"> The new subelements.</param>
    public void Replace(string path, Constants.SubElement[] subVoices)
    {
        Replace(ConvertPathToList(path), subVoices);
    }

    /// <summary>
    /// Deletes the subelements of a specific element to replace them for the user's new subelements.
    /// </summary>
    /// <param name="voice"> The path to the element to be replaced.</param>
    /// <param name="subVoices"> The new subelements.</param>
    public void Replace(List<string> voice, Constants.SubElement[] subVoices)
    {
        ChangePathSeparator(voice, subVoices);

        //The voice we want to modify is the last one
        List<string> parentMenu = new List<string>(voice);
        // The path needs at least one segment, because removing at index -1 throws.
        parentMenu.RemoveAt(voice.Count - 1);

        string path = string.Join(pathSeparator, parentMenu);
        string id = voice[^1];


        int index = SubElements.FindIndex(x => x.path == path && x.id == id);
        if(index >= 0)
        {
            //Exists, we remove it...
            SubElements.RemoveAt(index);
        }
        
        //...and create a new one
        CreateNewSubMenu(id, path, subVoices);
    }

    /// <summary>
    /// Adds an event action to a specific element.<br></br>
    /// <paramref name="voiceSubMenu"> <c>voiceSubMenu</c> is the path to the element.<br></br>
    /// <paramref name="eventToAdd"> <c>eventToAdd</c>is the event to be added.
    /// </summary>
    /// <param name="voiceSubMenu"> The path to the element where the event should be added.</param>
    /// <param name="eventToAdd"> The event to be added.</param>
    public void AddEventOnClick(List<string> voiceSubMenu, UnityEvent<Constants.SubElement> eventToAdd)
    {
        SetStatusVoice(string.Join(pathSeparator, voiceSubMenu), PropertyToChange.ADD_EVENT, false, eventToAdd);
    }

    /// <summary>
    /// Adds an event action to a specific element.<br></br>
    /// <paramref name="voiceSubMenu"> <c>voiceSubMenu</c> is the path to the element.<br></br>
    /// <paramref name="eventToAdd"> <c>eventToAdd</c>is the event to be added.
    /// </summary>
    /// <param name="voiceSubMenu"> The path to the element where the event should be added.</param>
    /// <param name="eventToAdd"> The event to be added.</param>
    public void AddEventOnClick(string voiceSubMenu, UnityEvent<Constants.SubElement> eventToAdd)
    {
        // A trailing separator is removed first so the path matches the stored "path/id" form.
        voiceSubMenu = ValidatePath(voiceSubMenu);

        SetStatusVoice(voiceSubMenu, PropertyToChange.ADD_EVENT, false, eventToAdd);
    }

    /// <summary>
    /// Removes the event in a specific element.<br></br>
    /// <paramref name="voiceSubMenu"> <c>voiceSubMenu</c> is the path to the element where the event should be removed at.
    /// </summary>
    /// <param name="voiceSubMenu"> The path to the element where the event should be removed at.</param>
    public void RemoveEventOnClick(List<string> voiceSubMenu)
    {
        SetStatusVoice(string.Join(pathSeparator, voiceSubMenu), PropertyToChange.REMOVE_EVENT, false, null);
    }

    /// <summary>
    /// Removes the event in a specific element.<br></br>
    /// <paramref name="voiceSubMenu"> <c>voiceSubMenu</c> is the path to the element where the event should be removed at.
    /// </summary>
    /// <param name="voiceSubMenu"> The path to the element where the event should be removed at.</param>
    public void RemoveEventOnClick(string voiceSubMenu)
    {
        voiceSubMenu = ValidatePath(voiceSubMenu);

        SetStatusVoice(voiceSubMenu, PropertyToChange.REMOVE_EVENT, false, null);
    }

    /// <summary>
    /// Enables the <c>hasSubMenu</c> property for the element at the given path.<br></br>
    /// <paramref name="voiceSubMenu"> <c>voiceSubMenu</c> is the path to the element where the submenu should be enabled.
    /// </summary>
    /// <param name="voiceSubMenu"> The path to the element where the submenu should be enabled.</param>
    public void EnableSubMenu(List<string> voiceSubMenu)
    {
        SetStatusVoice(string.Join(pathSeparator, voiceSubMenu), PropertyToChange.HAS_SUBMENU, true);
    }

    /// <summary>
    /// Enables the <c>hasSubMenu</c> property for the element at the given path.<br></br>
    /// <paramref name="voiceSubMenu"> <c>voiceSubMenu</c> is the path to the element where the submenu should be enabled.
    /// </summary>
    /// <param name="voiceSubMenu"> The path to the element where the submenu should be enabled.</param>
    public void EnableSubMenu(string voiceSubMenu)
    {
        voiceSubMenu = ValidatePath(voiceSubMenu);

        SetStatusVoice(voiceSubMenu, PropertyToChange.HAS_SUBMENU, true);
    }

    /// <summary>
    /// Disables the <c>hasSubMenu</c> property for the element at the given path.<br></br>
    /// <paramref name="voiceSubMenu"> <c>voiceSubMenu</c> is the path to the element where the submenu should be disabled.
    /// </summary>
    /// <param name="voiceSubMenu"> The path to the element where the submenu should be disabled.</param>
    public void DisableSubMenu(List<string> voiceSubMenu)
    {
        SetStatusVoice(string.Join(pathSeparator, voiceSubMenu), PropertyToChange.HAS_SUBMENU, false);
    }

    /// <summary>
    /// Disables the <c>hasSubMenu</c> property for the element at the given path.<br></br>
    /// <paramref name="voiceSubMenu"> <c>voiceSubMenu</c> is the path to the element where the submenu should be disabled.
    /// </summary>
    /// <param name="voiceSubMenu"> The path to the element where the submenu should be disabled.</param>
    public void DisableSubMenu(string voiceSubMenu)
    {
        voiceSubMenu = ValidatePath(voiceSubMenu);

        SetStatusVoice(voiceSubMenu, PropertyToChange.HAS_SUBMENU, false);
    }

    /// <summary>
    /// Enables the <c>isCheckable</c> property for the element at the given path.<br></br>
    /// <paramref name="voiceSubMenu"> <c>voiceSubMenu</c> is the path to the element.
    /// </summary>
    /// <param name="voiceSubMenu"> The path to the element.</param>
    public void EnableIsCheckable(List<string> voiceSubMenu)
    {
        SetStatusVoice(string.Join(pathSeparator, voiceSubMenu), PropertyToChange.IS_CHECKABLE, true);
    }

    /// <summary>
    /// Enables the <c>isCheckable</c> property for the element at the given path.<br></br>
    /// <paramref name="voiceSubMenu"> <c>voiceSubMenu</c> is the path to the element.
    /// </summary>
    /// <param name="voiceSubMenu"> The path to the element.</param>
    public void EnableIsCheckable(string voiceSubMenu)
    {
        voiceSubMenu = ValidatePath(voiceSubMenu);
        
        SetStatusVoice(voiceSubMenu, PropertyToChange.IS_CHECKABLE, true);
    }

    /// <summary>
    /// Diables the <c>isCheckable</c> property for the element at the given path.<br></br>
    /// <paramref name="voiceSubMenu"> <c>voiceSubMenu</c> is the path to the element.
    /// </summary>
    /// <param name="voiceSubMenu"> The path to the element.</param>
    public void DisableIsCheckable(List<string> voiceSubMenu)
    {
        SetStatusVoice(string.Join(pathSeparator, voiceSubMenu), PropertyToChange.IS_CHECKABLE, false);
    }

    /// <summary>
    /// Diables the <c>isCheckable</c> property for the element at the given path.<br></br>
    /// <paramref name="voiceSubMenu"> <c>voiceSubMenu</c> is the path to the element.
    /// </summary>
    /// <param name="voiceSubMenu"> The path to the element.</param>
    public void DisableIsCheckable(string voiceSubMenu)
    {
        voiceSubMenu = ValidatePath(voiceSubMenu);

        SetStatusVoice(voiceSubMenu, PropertyToChange.IS_CHECKABLE, false);
    }

    /// <summary>
    /// Enables the <c>isChecked</c> property for the element at the given path.<br></br>
    /// <paramref name="voiceSubMenu"> <c>voiceSubMenu</c> is the path to the element.
    /// </summary>
    /// <param name="voiceSubMenu"> The path to the element.</param>
    public void EnableIsChecked(List<string> voiceSubMenu)
    {
        // Each list item is treated as a full path, not as a segment of one path.
        foreach(var voice in voiceSubMenu)
        {
            EnableIsChecked(voice);
        }
    }

    /// <summary>
    /// Enables the <c>isChecked</c> property for the element at the given path.<br></br>
    /// <paramref name="voiceSubMenu"> <c>voiceSubMenu</c> is the path to the element.
    /// </summary>
    /// <param name="voiceSubMenu"> The path to the element.</param>
    public void EnableIsChecked(string voiceSubMenu)
    {
        voiceSubMenu = ValidatePath(voiceSubMenu);

        SetStatusVoice(voiceSubMenu, PropertyToChange.IS_CHECKED, true);
    }

    /// <summary>
    /// Disables the <c>isChecked</c> property for the element at the given path.<br></br>
    /// <paramref name="voiceSubMenu"> <c>voiceSubMenu</c> is the path to the element.
    /// </summary>
    /// <param name="voiceSubMenu"> The path to the element.</param>
    public void DisableIsChecked(List<string> voiceSubMenu)
    {
        // Each list item is treated as a full path, not as a segment of one path.
        foreach (var voice in voiceSubMenu)
        {
            DisableIsChecked(voice);
        }
    }

    /// <summary>
    /// Disables the <c>isChecked</c> property for the element at the given path.<br></br>
    /// <paramref name="voiceSubMenu"> <c>voiceSubMenu</c> is the path to the element.
    /// </summary>
    /// <param name="voiceSubMenu"> The path to the element.</param>
    public void DisableIsChecked(string voiceSubMenu)
    {
        voiceSubMenu = ValidatePath(voiceSubMenu);

        SetStatusVoice(voiceSubMenu, PropertyToChange.IS_CHECKED, false);
    }

    /// <summary>
    /// Disables the execution of the method from this subelement by setting <c>isDisabled</c> property TRUE.<br></br>
    /// <paramref name="voiceSubMenu"> <c>voiceSubMenu</c> is the path to the element.
    /// </summary>
    /// <param name="voiceSubMenu"> The path to the element.</param>
    public void DisableVoice(List<string> voiceSubMenu)
    {
        SetStatusVoice(string.Join(pathSeparator, voiceSubMenu), PropertyToChange.IS_DISABLED, true);
    }

    /// <summary>
    /// Disables the execution of the method from this subelement by setting <c>isDisabled</c> property TRUE.<br></br>
    /// <paramref name="voiceSubMenu"> <c>voiceSubMenu</c> is the path to the element.
    /// </summary>
    /// <param name="voiceSubMenu"> The path to the element.</param>
    public void DisableVoice(string voiceSubMenu)
    {
        voiceSubMenu = ValidatePath(voiceSubMenu);

        SetStatusVoice(voiceSubMenu, PropertyToChange.IS_DISABLED, true);
    }

    /// <summary>
    /// Enables the execution of the method from this subelement by setting <c>isDisabled</c> property FALSE.<br></br>
    /// <paramref name="voiceSubMenu"> <c>voiceSubMenu</c> is the path to the element.
    /// </summary>
    /// <param name="voiceSubMenu"> The path to the element.</param>
    public void EnableVoice(List<string> voiceSubMenu)
    {
        SetStatusVoice(string.Join(pathSeparator, voiceSubMenu), PropertyToChange.IS_DISABLED, false);
    }

    /// <summary>
    /// Enables the execution of the method from this subelement by setting <c>isDisabled</c> property FALSE.<br></br>
    /// <paramref name="voiceSubMenu"> <c>voiceSubMenu</c> is the path to the element.
    /// </summary>
    /// <param name="voiceSubMenu"> The path to the element.</param>
    public void EnableVoice(string voiceSubMenu)
    {
        voiceSubMenu = ValidatePath(voiceSubMenu);

        SetStatusVoice(voiceSubMenu, PropertyToChange.IS_DISABLED, false);
    }
    #endregion

    #region Eventos

    /// <summary>
    /// Event fired when a submenu row is clicked.<br></br>
    /// This event only fires if the submenu row <c>isCheckable</c> property has been disbled.<br></br>
    /// Given parameter: <c>id</c>, the name of the submenu row.
    /// </summary>
    public event Action<string> OnSubMenuRowClicked;

    /// <summary>
    /// Event fired when a submenu row check is clicked.<br></br>
    /// This event only fires if the submenu row <c>isCheckable</c> property has been enabled.<br></br>
    /// Given parameter: <c>isChecked</c>, the submenu row check status, and <c>id</c>, the name of the submenu row.
    /// </summary>
    public event Action<bool, string> OnSubMenuRowCheckClicked;

    #endregion

    #region Event_functions
    /// <summary>
    /// Private function executed when the user clicks on a toolbar button.<br></br>
    /// Control the click of the button and the submenu activation.
    /// </summary>
    /// <param name="id"> The name of the button id. </param>
    /// <param name="button"> The element itself. </param>
    public void OnMenuButtonClicked(string id, VisualElement button)
    {
        ShowSubMenu(id, button);
        // GetClick is set after the menu opens, so the next left press outside any submenu closes
        // it.
        GetClick = true;
    }

    /// <summary>
    /// Private function executed when the user enters the mouse on a toolbar button.<br></br>
    /// Control the mouse enter of the button and the submenu modification (change from a menu to another).
    /// </summary>
    /// <param name="id"> The name of the button id. </param>
    /// <param name="button"> The element itself. </param>
    public void OnMenuButtonEntered(string id, VisualElement button)
    {
        // Hover switching works only while a dropdown is already open, which matches standard menu
        // bar behaviour. A hover with nothing open does nothing.
        if(SubMenuFather == null)
        {
            return;
        }

        RemoveSubMenu();
        ShowSubMenu(id, button);
    }
    #endregion

    #region Public_utils
    /// <summary>
    /// Sets the text into the text label.
    /// </summary>
    /// <param name="value"> The item to be printed.</param>
    public void SetStatusLabel(string value)
    {
        MenuBar.SetStatusLabel(value);
    }

    /// <summary>
    /// Update the text through the Sceen Manager.
    /// </summary>
    public void UpdateStatusLabel()
    {
        // A missing scene manager or scene shows an empty label instead of stale text.
        if (string.IsNullOrEmpty(IVE_Main.IveSceneManager))
        {
            SetStatusLabel("");
            return;
        }
        Scene scene = IVE_Main.manager.GetCurrentScene();
        if (scene == null)
        {
            SetStatusLabel("");
            return;
        }
        View view = IVE_Main.manager.GetCurrentView();
        string viewId = (view != null) ? view.id : "";
        // The text reads as the full path of the scene manager string, then the scene id and view
        // id. A missing view leaves the view id empty.
        var text = System.IO.Path.GetFullPath(IVE_Main.IveSceneManager) + ": scene " + scene.id + ", view " + viewId;
        SetStatusLabel(text);
    }

    /// <summary>
    /// Hides the toolbar.<br></br>
    /// The toolbar will be not visible at display, but it's functional.
    /// </summary>
    /// <param name="hide"> Toolbar not visible (true) or visible (false).</param>
    public void Hide(bool hide)
    {
        MenuBar.Hide(hide);
    }

    /// <summary>
    /// Collapses the toolbar row.
    /// </summary>
    /// <param name="collapse"> Toolbar collapsed (true) or uncollapsed (false).</param>
    public void Collapse(bool collapse)
    {
        MenuBar.Collapse(collapse);
    }

    /// <summary>
    /// Orders the toolbar layer with respect to other layers (if any).
    /// </summary>
    /// <param name="index"> The wanted layer index.</param>
    public void SetSort(int index)
    {
        // UIDocument panels with a higher sortingOrder are drawn above lower ones.
        document.sortingOrder = index;
    }
    #endregion

    #region Menu_bar_private_functions
    /// <summary>
    /// Removes the current submenu element from the visual element (if any).
    /// </summary>
    public void RemoveSubMenu()
    {
        if (SubMenuFather != null)
        {
            document.rootVisualElement.Remove(SubMenuFather);
            SubMenuFather = null;
        }
    }

    /// <summary>
    /// Creates a new menu button for the toolbar.
    /// </summary>
    /// <param name="newMenuVoice"> The new menu button name/id.</param>
    /// <param name="subVoices"> It's submenu (can be null or empty).</param>
    private void CreateNewMenuVoice(string newMenuVoice, List<string> subVoices, bool isdisabled = false)
    {
        var subMenuVoices = new List<Constants.SubElement>();

        foreach(var subVoice in subVoices)
        {
            var subElement = new Constants.SubElement { id = subVoice, eventOnClick = null, hasSubMenu = false, isCheckable = false, isChecked = false, isDisabled = false };
            subMenuVoices.Add(subElement);
        }

        CreateNewMenuVoice(newMenuVoice, subMenuVoices.ToArray(), false);
    }

    private void CreateNewMenuVoice(string newMenuVoice, Constants.SubElement[] subVoices, bool isdisabled = false)
    {
        BaseMenuButtons.Add(new Constants.Element { id = newMenuVoice, path = "", isDisabled = isdisabled, subElements = subVoices });
        UpdateVoices(true);
    }

    /// <summary>
    /// Creates a new menu button for the toolbar.
    /// </summary>
    /// <param name="menuVoice"> The new menu button name/id.</param>
    /// <param name="subVoices"> It's submenu (can be null or empty).</param>
    private void ReplaceMenuVoice(string menuVoice, Constants.SubElement[] subVoices, bool isdisabled = false)
    {
        int index = BaseMenuButtons.FindIndex(x => x.id == menuVoice);
        if (index >= 0)
        {
            BaseMenuButtons.RemoveAt(index);
            // The button is reinserted at the same index, so its place on the bar does not change.
            BaseMenuButtons.Insert(index, new Constants.Element() { id = menuVoice, path = "", isDisabled = isdisabled, subElements = subVoices });
            UpdateVoices(true);

            return;
        }

        CreateNewMenuVoice(menuVoice, subVoices, isdisabled);
    }

    /// <summary>
    /// Creates a new submenu button for the toolbar.
    /// </summary>
    /// <param name="subMenuVoice"> The name/id of the subsubmenu element.</param>
    /// <param name="subMenuPath"> The path of the subsubmenu element.</param>
    /// <param name="subVoices"> The subsubsubmenu elements.</param>
    private void CreateNewSubMenu(string subMenuVoice, string subMenuPath, Constants.SubElement[] subVoices, bool isdisabled = false)
    {
        // Backslashes in the id are turned into separators before the search.
        subMenuVoice = ReplaceChar(subMenuVoice);

        //Search if it already exists
        int index = SubElements.FindIndex(x => x.path == subMenuPath && x.id == subMenuVoice);
        // The old entry is removed first, so the path and id pair stays unique in SubElements.
        if (index >= 0)
        {
            //Delete it
            SubElements.RemoveAt(index);
        }

        //Create a new element
        SubElements.Add(new Constants.Element { id = subMenuVoice, path = subMenuPath, isDisabled = isdisabled, subElements = subVoices });

        //Enable or disable the submenu toggle
        if(subVoices.Length > 0)
        {
            EnableSubMenu(subMenuPath + pathSeparator + subMenuVoice);
        }
        else
        {
            DisableSubMenu(subMenuPath + pathSeparator + subMenuVoice);
        }

        UpdateVoices(false);

        return;
    }

    private void CreateNewSubMenu(string subMenuVoice, string subMenuPath, List<string> subVoices)
    {
        var subMenuVoices = new List<Constants.SubElement>();

        foreach (var subVoice in subVoices)
        {
            var subElement = new Constants.SubElement { id = subVoice, eventOnClick = null, hasSubMenu = false, isCheckable = false, isChecked = false, isDisabled = false };
            subMenuVoices.Add(subElement);
        }

        CreateNewSubMenu(subMenuVoice, subMenuPath, subMenuVoices.ToArray(), false);
    }

    /// <summary>
    /// Adds new elements to a given element.<br></br>
    /// The element is given by its name/id.
    /// </summary>
    /// <param name="path"> New element path.</param>
    /// <param name="newSubVoices"> The new elements to be added.</param>
    private void AddNewVoicesToSubMenu(string path, List<string> newSubVoices)
    {
        var subMenuVoices = new List<Constants.SubElement>();

        foreach (var subVoice in newSubVoices)
        {
            var subElement = new Constants.SubElement { id = subVoice, eventOnClick = null, hasSubMenu = false, isCheckable = false, isChecked = false, isDisabled = false };
            subMenuVoices.Add(subElement);
        }

        AddNewVoicesToSubMenu(path, subMenuVoices.ToArray());
    }

    /// <summary>
    /// Adds new elements to a given element.<br></br>
    /// The element is given by its name/id.
    /// </summary>
    /// <param name="path"> New element path.</param>
    /// <param name="newSubVoices"> The new elements to be added.</param>
    private void AddNewVoicesToSubMenu(string path, Constants.SubElement[] newSubVoices)
    {
        //Try 1: search in BaseMenuButtons
        if(Adding(path, ref BaseMenuButtons, newSubVoices))
        {
            UpdateVoices(true);
        }

        //Try 2: search in SubElements
        if (Adding(path, ref SubElements, newSubVoices))
        {
            UpdateVoices(false);
        }

        return;
    }

    /// <summary>
    /// Searches an element path into a list of elements.<br></br>
    /// When found, adds the subelements into it.
    /// </summary>
    /// <param name="path"> The path to the menu/submenu element.</param>
    /// <param name="list"> The list where to find the element.</param>
    /// <param name="newSubVoices"> The subelements to be added to the element.</param>
    /// <returns></returns>
    private bool Adding(string path, ref List<Constants.Element> list, Constants.SubElement[] newSubVoices)
    {
        int index;

        //First case: search by ID, last occurence (with the full path one WILL be found)
        if (((index = list.FindLastIndex(b => b.id == path)) > -1) ||
        //Second case: search by path, with all subelements added
            ((index = list.FindLastIndex(b => b.path + pathSeparator + b.id == path)) > -1))
        {
            var newElement = new List<Constants.Element>();
            var newSubElements = new List<Constants.SubElement>();
            Constants.Element element;

            //Recorremos toda la lista
            for (var it = 0; it < list.Count; it++)
            {
                //Si es el que hemos encontrado lo modificamos
                if (it == index)
                {
                    //Add existing subelements
                    for (var jt = 0; jt < list[it].subElements.Length; jt++)
                    {
                        newSubElements.Add(list[it].subElements[jt]);
                    }

                    //Add new subelements
                    for (var jt = 0; jt < newSubVoices.Length; jt++)
                    {
                        newSubElements.Add(newSubVoices[jt]);
                    }

                    element = new Constants.Element { id = list[it].id, isDisabled = list[it].isDisabled, path = list[it].path, subElements = newSubElements.ToArray() };

                    newElement.Add(element);
                }
                //Si no lo mantenemos intacto
                else
                {
                    newElement.Add(list[it]);
                }
            }

            // The list is rebuilt rather than edited in place because the element is replaced with
            // a new value. Assigning through ref makes the field point at the new list.
            list.Clear();
            list = newElement;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Starts the searching and remove of a given element inside the structure.<br></br>
    /// Checks if the element is possible to be removed.
    /// </summary>
    /// <param name="menuVoiceToRemove"> The element to be removed.</param>
    /// <returns> If the element was removed (true) or not (false). </returns>
    private bool RemoveVoice(string menuVoiceToRemove)
    {
        // An empty joined path cannot name any entry, so it is refused before the search.
        if(menuVoiceToRemove.Length == 0)
        {
            return false;
        }
        return SetStatusVoice(menuVoiceToRemove, PropertyToChange.REMOVE_VOICE);
    }

    /// <summary>
    /// Remove an element, given it's name/id.<br></br>
    /// The element can have lots of subelements.<br></br>
    /// The removal of this element is not recursive (function recalled).
    /// </summary>
    /// <param name="list"> The list where to search the element.</param>
    /// <returns> If the removal was susccessful (true) or not (false).</returns>
    private bool Remove(string voiceToRemove, ref List<Constants.Element> list)
    {
        //Auxiliary elements for edition
        List<Constants.Element> newElement = new();
        // Only the last segment is compared against element ids. For "File/Open/Recent" that
        // segment is "Recent", and the full path is then checked before anything is taken out.
        string lastIdVoice = voiceToRemove[(voiceToRemove.LastIndexOf(pathSeparator) + 1)..];
        bool changedElement = false;
        // The id "-1" is a sentinel meaning no whole element matched. Only a real match replaces
        // it before the final removal step.
        Constants.Element elementToRemove = new() { id = "-1" };

        //Check every element in the submenu (is a menu)
        foreach (var element in list)
        {
            //Get the ID of the button
            if (element.id == lastIdVoice)
            {
                // The path starts empty so a root entry is rebuilt as just its id. Only a
                // full-path match marks the element, so an entry that shares the last id under
                // another parent is left alone.
                string path = "";       //Start from empty because otherwise everything exists

                //Non empty path, construct the real full path
                if (element.path != "")
                {
                    path = element.path + pathSeparator;
                }
                path += element.id;     

                if(string.Equals(path, voiceToRemove))
                {
                    elementToRemove = element;
                }
            }

            //Check every element is a subelement
            if ((element.subElements.Length != 0))
            {
                //Or not. Because then we would just delete the submenu
                //But it can be one of the other subelements, which are also submenus
                for (int it = 0; it < element.subElements.Length; it++)
                {
                    string path = "";

                    //Non empty path, construct the real full path
                    if (element.path != "")
                    {
                        path = element.path + pathSeparator;
                    }

                    // This builds the full path of one sub-element row, for example path "File",
                    // id "Open" and sub-element "Recent" give "File/Open/Recent". That value is
                    // what the caller passes to remove a row.
                    path = path + element.id + pathSeparator + element.subElements[it].id;

                    //When we found the input... (or the ending of the path, ex: search of ABC/123, find: 123)
                    //If there is any error, then the path will not be found, so it will remove the element... (we don't want that)
                    if (string.Equals(path, voiceToRemove ?? ""))
                    {
                        //...create a new list from the existing list of subelements...
                        Constants.SubElement[] newSubElements = element.subElements.Where((_, index) => index != it).ToArray();

                        //...replace the older one from existing submenu...
                        int indexOfElement = list.IndexOf(element);
                        Constants.Element newList = new Constants.Element { id = list[indexOfElement].id, isDisabled = list[indexOfElement].isDisabled, path = list[indexOfElement].path, subElements = newSubElements };

                        for (var jt = 0; jt < list.Count; jt++)
                        {
                            if (jt == indexOfElement)
                            {
                                newElement.Add(newList);
                                continue;
                            }
                            newElement.Add(list[jt]);
                        }

                        changedElement = true;
                    }
                }
            }
        }

        // The rebuilt list is assigned through the ref parameter, so the caller's field
        // (BaseMenuButtons or SubElements) now points at the new list. The old list instance is
        // cleared first.
        if (changedElement)
        {
            list.Clear();
            list = newElement;
        }

        // The whole-element removal runs after the list swap, so it acts on whichever list the
        // field now holds.
        if (elementToRemove.id != "-1")
        {
            list.Remove(elementToRemove);
        }

        if (changedElement)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Finds an element in the structure and sets a status to it.
    /// Validates the element exists and checks if the status can be changed.
    /// </summary>
    /// <param name="voiceSubMenu"> Path to the element.</param>
    /// <param name="property"> Status to change.</param>
    /// <param name="value"> Its current status.</param>
    /// <param name="eventToAdd"> Eventual function to be added at the given element. </param>
    /// <returns> If the status was changed correctly (true) or not (false). </returns>
    private bool SetStatusVoice(string voiceSubMenu, PropertyToChange property, bool value = false, UnityEvent<Constants.SubElement> eventToAdd = null)
    {
        //Find and add
        if (FindAndChange(voiceSubMenu, ref BaseMenuButtons, value, property, eventToAdd))
        {
            UpdateVoices(true);
            return true;
        }
        if (FindAndChange(voiceSubMenu, ref SubElements, value, property, eventToAdd))
        {
            UpdateVoices(false);
            return true;
        }

        //Not found
        return false;
    }

    /// <summary>
    /// Detailed function to find an element and set the status to it.
    /// </summary>
    /// <param name="list"> The list where the element will/can be at.</param>
    /// <param name="value"> Its current status.</param>
    /// <param name="eventToAdd"> Eventual function to be added at the given element. </param>
    /// <returns> If it has been changed (true) or not (false). </returns>
    private bool FindAndChange(string voice, ref List<Constants.Element> list, bool value, PropertyToChange property, UnityEvent<Constants.SubElement> eventToAdd = null)
    {
        //Remove first if needed
        if (property == PropertyToChange.REMOVE_VOICE)
        {
            // Removal skips the property search and works on whole elements or single rows. Its
            // result decides whether the dictionaries are rebuilt.
            if (Remove(voice, ref list))
            {
                return true;
            }

            return false;
        }

        int index;

        //MENU BAR BUTTONS - First option, only the menu button
        if ((index = list.FindLastIndex(b => b.id == voice)) > -1)
        {
            var localElement = list[index];

            //Update values by our element
            switch (property)
            {
                case PropertyToChange.IS_DISABLED:
                    localElement.isDisabled = value;
                    break;
            }

            // The element is copied out, changed and written back, so the change has to be stored
            // into the list to take effect.
            list[index] = localElement;
            return true;
        }
        
        //MENU BAR SUBMENUS - Second option, browse all list and sublists
        for(int i = 0; i < list.Count; i++)
        {
            //Check subelements
            if (list[i].subElements.Length != 0)
            {
                for (int j = 0; j < list[i].subElements.Length; j++)
                {
                    string path = "";

                    //Non empty path, construct the real full path
                    if (list[i].path != "")
                    {
                        path = list[i].path + pathSeparator;
                    }

                    path = path + list[i].id + pathSeparator + list[i].subElements[j].id;

                    // A null path is compared as empty, so it never matches a built path, which
                    // always contains at least one separator.
                    if (string.Equals(path, voice ?? ""))
                    {
                        //Get the element
                        var localElement = list[i].subElements[j];

                        //Update values by our element
                        switch (property)
                        {
                            case PropertyToChange.HAS_SUBMENU:
                                localElement.hasSubMenu = value;
                                break;
                            case PropertyToChange.IS_CHECKABLE:
                                localElement.isCheckable = value;
                                // Turning off checkability also clears the check, so a row never
                                // stays checked while it is not checkable.
                                if(!value)
                                {
                                    localElement.isChecked = value;
                                }
                                break;
                            case PropertyToChange.IS_CHECKED:
                                localElement.isChecked = value;
                                break;
                            case PropertyToChange.IS_DISABLED:
                                localElement.isDisabled = value;
                                break;
                            case PropertyToChange.ADD_EVENT:
                                localElement.eventOnClick = eventToAdd;
                                break;
                            case PropertyToChange.REMOVE_EVENT:
                                localElement.eventOnClick = null;
                                break;
                        }

                        // This writes into the sub-element array held by the list entry, so the
                        // change is seen by every holder of that same array.
                        list[i].subElements[j] = localElement;

                        return true;
                    }
                }
            }
        }

        //Not found
        return false;
    }
    #endregion

    /// <summary>
    /// Update the structure and dictionaries with new subelements.
    /// </summary>
    /// <param name="isMenuVoice"> If we have to update the structure or just the SubElements part.</param>
    private void UpdateVoices(bool isMenuVoice)
    {
        //Support dictionary
        List<string> idVoices = new();

        List<Constants.Element> elementNeeded = new List<Constants.Element>();

        if (isMenuVoice)
        {
            //Create again the dictionaries and call UpdateVoices
            BaseMenuButtonsDict.Clear();
            // The dictionary is cleared and refilled from the list each time, so the list stays
            // the source of truth and the dictionary is only a lookup.
            elementNeeded = BaseMenuButtons;
        }
        else
        {
            //Create again the sub dictionaries and call CreateComponentNeeded
            SubElementsDict.Clear();
            elementNeeded = SubElements;
        }

        foreach (var baseMenu in elementNeeded)
        {
            //Create auxiliar dictionary
            SubElementDictionary auxDict = new();
            idVoices.Add(baseMenu.id);

            //Check if we need to add subkeys
            if (baseMenu.subElements.Length > 0)
            {
                //Add subkeys
                for (int i = 0; i < baseMenu.subElements.Length; i++)
                {
                    //Get the needed subelement
                    var localSubMenu = baseMenu.subElements[i];

                    // Each row's stored path is its parent's full path. For parent path "File" and
                    // id "Open" that is "File/Open", and the row key becomes "File/Open/Recent".
                    if (baseMenu.path != "")
                    {
                        localSubMenu.path = baseMenu.path + pathSeparator + baseMenu.id;
                    }
                    else
                    {
                        localSubMenu.path = baseMenu.id ?? "";
                    }

                    //Set the auxiliar data to our dictionary
                    auxDict.Add(localSubMenu.path + pathSeparator + localSubMenu.id, localSubMenu);
                }
            }

            if (isMenuVoice)
            {
                // Base buttons are keyed by bare id, for example "File". Add here throws on a
                // duplicate id, so base ids must be unique.
                BaseMenuButtonsDict.Add(baseMenu.id ?? "", auxDict);
            }
            else
            {
                // Sub-elements are keyed by "path/id", the same string a hovered row passes as its
                // id. A repeated key overwrites the earlier entry instead of throwing.
                string key = baseMenu.path + pathSeparator + baseMenu.id;

                if (SubElementsDict.ContainsKey(key))
                {
                    SubElementsDict[key] = auxDict;
                }
                else
                {
                    SubElementsDict.Add(baseMenu.path + pathSeparator + baseMenu.id, auxDict);
                }
            }
        }

        //Only add/remove new menu toolbar buttons
        if (isMenuVoice)
        {
            // Only a base-list change refreshes the visible buttons. Sub-element changes show up
            // the next time a dropdown is built from the dictionaries.
            MenuBar.AddNewButtonsToBar(BaseMenuButtons);
        }
    }

    /// <summary>
    /// Shows the submenu of a toolbar menu button.
    /// </summary>
    /// <param name="id"> The menu button name/id.</param>
    /// <param name="button"> The menu button element itself.</param>
    private void ShowSubMenu(string id, VisualElement button)
    {
        // Find returns the default element when no id matches. Its isDisabled is then false, and
        // the menu opens with whatever the dictionary holds for that id, possibly nothing.
        var menu = BaseMenuButtons.Find((Constants.Element x) => { return x.id == id; });
        if (menu.isDisabled)
        {
            return;
        }

        //Creating new list of elements for the submenu
        List<SubMenuElement> subMenuList = PrepareListOfSubMenu(true, id);

        //Create the submenu
        var subMenu = SettingSubMenu(id, subMenuList, button);

        //Set submenu position
        subMenu.SetSubMenuPosition(button, null, true);

        //Show submenu
        document.rootVisualElement.Add(subMenu);

        // Keeping the root submenu lets RemoveSubMenu take down the whole cascade. Children hang
        // off this root through SetSubMenuChild.
        SubMenuFather = subMenu;
    }

    /// <summary>
    /// Creates the buttons and rows for the submenus and
    /// removes its child and creates new one, if any.
    /// </summary>
    /// <param name="fromSubMenu"> The submenu where the mouse is coming from (the hovered over one).</param>
    /// <param name="row"> The row where the mouse is put on.</param>
    /// <param name="id"> The row name.</param>
    /// <param name="hasSubMenu"> If the row has a submenu (show the menu arrow on the given row).</param>
    private void OnSubMenuButtonHover(UI_SubMenu fromSubMenu, VisualElement row, string id, bool hasSubMenu)
    {
        if (!hasSubMenu)
        {
            // A row without a submenu clears any open child, so moving off an extendible row
            // closes its cascade.
            fromSubMenu.SetSubMenuChild(null);
            return;
        }

        //Create new list of elements for the submenu
        var subMenuList = PrepareListOfSubMenu(false, id);

        //Setting submenu
        var subMenu = SettingSubMenu(id, subMenuList, fromSubMenu.Q<VisualElement>("SubMenuContainer"));

        //Set submenu position
        subMenu.SetSubMenuPosition(fromSubMenu.Q<VisualElement>("SubMenuContainer"), row, false);

        //Remove and add child...
        fromSubMenu.SetSubMenuChild(subMenu);
    }

    /// <summary>
    /// Preapres a list of submenu from the given dictionaries.
    /// </summary>
    /// <param name="isForMenuButton"> If is from the menu buttons list or subelements.</param>
    /// <param name="id"> The menu element to create the submenu list from.</param>
    /// <returns> A list of SubMenuElements</returns>
    private List<SubMenuElement> PrepareListOfSubMenu(bool isForMenuButton, string id)
    {
        Constants.SubElement[] subElements = new Constants.SubElement[0];

        if (isForMenuButton)
        {
            // A missing key yields an empty submenu rather than an exception.
            if (BaseMenuButtonsDict.ContainsKey(id ?? ""))
            {
                subElements = BaseMenuButtonsDict[id ?? ""].GetSubElements();
            }
        }
        else
        {
            if (SubElementsDict.ContainsKey(id ?? ""))
            {
                subElements = SubElementsDict[id ?? ""].GetSubElements();
            }
        }

        //Creating new list of elements for the submenu
        var newElements = new List<SubMenuElement>();

        for (int i = 0; i < subElements.Length; i++)
        {
            var newSubElement = new SubMenuElement(subElements[i].id, subElements[i].path, subElements[i].isDisabled, subElements[i].eventOnClick, subElements[i].isCheckable, subElements[i].hasSubMenu, subElements[i].isChecked);
            newElements.Add(newSubElement);
        }

        return newElements;
    }

    /// <summary>
    /// Setting a new UI_SubMenu class.
    /// </summary>
    /// <param name="id"> Its id/name.</param>
    /// <param name="subMenuList"> The list of childs.</param>
    /// <param name="fromVisualElement"> The visual element of the parent.</param>
    /// <returns>A new UI_SubMenu with attached functions.</returns>
    private UI_SubMenu SettingSubMenu(string id, List<SubMenuElement> subMenuList, VisualElement fromVisualElement)
    {
        var subMenu = new UI_SubMenu() { name = id };
        subMenu.AddButtonsToSubMenu(subMenuList);

        //Prepare the function for a child row mouse hover
        subMenu.OnMouseOnSubMenuExtendible += (UI_SubMenu fromSubMenu, VisualElement row, string id, bool hasSubMenu) =>
        {
            OnSubMenuButtonHover(fromSubMenu, row, id, hasSubMenu);
        };
        //Prepare the function for not removing the children when leaving the mouse
        subMenu.OnEnterMouse += () =>
        {
            GetClick = false;
        };
        //Prepare the function for removing the children when entering the mouse
        subMenu.OnLeaveMouse += () =>
        {
            GetClick = true;
        };
        //Prepare the function for a child row clicked
        subMenu.OnSubMenuRowClicked += (string id) =>
        {
            // The row id is reported first, then the whole menu closes.
            OnSubMenuRowClicked?.Invoke(id);
            RemoveSubMenu();
        };
        //Prepare the function for a child row checkbox clicked
        subMenu.OnSubMenuRowCheckClicked += (bool isChecked, string id, string fatherName) =>
        {
            // The check state is written into whichever dictionary holds the father key, and into
            // the lists so the next UpdateVoices keeps it.
            if(SubElementsDict.TryGetValue(fatherName, out SubElementDictionary subElementDictionary))
            {
                subElementDictionary.ChangeIsChecked(id, isChecked);
            }

            if(BaseMenuButtonsDict.TryGetValue(fatherName, out SubElementDictionary subElementDictionaryBase))
            {
                subElementDictionaryBase.ChangeIsChecked(id, isChecked);
            }

            SetStatusVoice(id, PropertyToChange.IS_CHECKED, isChecked);

            OnSubMenuRowCheckClicked?.Invoke(isChecked, id);

            RemoveSubMenu();
        };

        return subMenu;
    }

    private List<Constants.Element> ConvertArrayToList(Constants.Element[] array)
    {
        return array.ToList();
    }

    private Constants.SubElement[] SubElementFromList(List<string> list)
    {
        // New array slots start at default values, so only the id is set and every flag stays
        // false with no click event.
        Constants.SubElement[] subElement = new Constants.SubElement[list.Count];
        for(int index = 0; index < list.Count; index++)
        {
            subElement[index].id = list[index];
        }

        return subElement;
    }

    /// <summary>
    /// Given a path, return a list of elements (string).
    /// </summary>
    /// <param name="path"> The path to be converted.</param>
    /// <returns> The list of the path.</returns>
    private List<string> ConvertPathToList(string path)
    {
        path = ValidatePath(path);

        // An empty path splits into one empty segment, so Add and Remove treat it as a one-item
        // list with id "".
        var list = path.Split(pathSeparator).ToList();

        return list;
    }

    /// <summary>
    /// Checks if the given path is valid.
    /// </summary>
    /// <param name="path"> The path to be checked.</param>
    /// <returns> The path with valid syntax. </returns>
    private string ValidatePath(string path)
    {
        //we remove the last path separator if there exists one
        if (!string.IsNullOrEmpty(path) && path[^1] == pathSeparator)
        {
            path = path.Remove(path.Length - 1);
        }

        return path;
    }

    void Update()
    {
        //Remove sub menu
        if(GetClick && Input.GetMouseButtonDown(0))
        {
            RemoveSubMenu();
        }
    }

    #region UI_interface_enum
    /// <summary>
    /// Statuses of an element.
    /// </summary>
    private enum PropertyToChange
    {
        HAS_SUBMENU,
        IS_CHECKABLE,
        IS_CHECKED,
        IS_DISABLED,
        REMOVE_VOICE,
        ADD_EVENT,
        REMOVE_EVENT,
    }
    #endregion

    #region Singleton
    private static MenuBarController _instance;

    /// <summary>
    /// Returns the instance of this singleton.
    /// </summary>
    public static MenuBarController Instance
    {
        get
        {
            return _instance;
        }
    }

    private void Awake()
    {
        // A second instance destroys its GameObject. Destroy is deferred to the end of the frame,
        // so the rest of Awake still runs for it.
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            _instance = this;
        }

        // The bar starts hidden and stays hidden until Visible is set to true.
        document.rootVisualElement.style.visibility = Visibility.Hidden;

        //Keep the status label in sync with the current scene and view
        ManagerBase.OnSceneChanged += OnManagerChanged;
        ManagerBase.OnSetView += OnManagerChanged;
    }

    private void OnDestroy()
    {
        ManagerBase.OnSceneChanged -= OnManagerChanged;
        ManagerBase.OnSetView -= OnManagerChanged;
    }

    private void OnManagerChanged<T>(T _)
    {
        UpdateStatusLabel();
    }
    #endregion
}
