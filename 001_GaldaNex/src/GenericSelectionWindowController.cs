/*
 * Fills a selection window with entries and reports what the user picks through protected events.
 * The entries can be a tree of foldouts built from scene GameObjects, a tree built from nested
 * rows, or a flat list view of strings. Each Initialize overload clears the current selection and
 * rebuilds the container through InitFoldout before adding entries, so earlier content is dropped.
 * GameObjectFoldout creates one foldout per object, optionally filtered by ValidateElement, and
 * recurses into children through the generic, renderer-oriented or book-page walkers. Each foldout
 * is wrapped in a FoldoutController kept in FoldoutList. Clicks store the current object or item,
 * and the select button, a double-click or cancel hides the window and raises the matching event.
 */
using InfiniteWheel;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class GenericSelectionWindowController : UIBaseController<List<GameObject>>
{
    [SerializeField] protected UIDocument document;
    [SerializeField] protected WindowController windowController;

    public override string Name => "GenericSelectionWindow";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;
    /// <summary>
    /// Holds one controller per foldout created since the last InitFoldout. The select button looks
    /// up the chosen object here to check that its entry is still valid, and Dispose disposes each
    /// entry.
    /// </summary>
    public List<FoldoutController> FoldoutList = new List<FoldoutController>();

    private Button SelectBtn;
    private Button CancelBtn;
    /// <summary>
    /// Holds the object chosen in the foldout tree, while CurrentItem holds the string chosen in
    /// the list view; every Initialize overload clears both.
    /// </summary>
    private GameObject CurrentGameObject;
    protected event Action<GameObject> OnElementClicked;
    protected event Action<FoldoutController.Row> OnRowDoubleClicked;
    protected event Action<string> OnItemClicked;
    protected event Action OnCancelBtn;
    /// <summary>
    /// Optional filter consulted for each object when validation is on. Returning Data with
    /// Validated false drops the object and its whole subtree, and the returned Data, through
    /// NeedRenderer, also picks which child walker is used.
    /// </summary>
    protected Func<GameObject, FoldoutController.Data> ValidateElement;

    /// <summary>
    /// Holder element inside the "Middle_Container" scroll view. It is created lazily and replaced
    /// by InitFoldout whenever it already has children.
    /// </summary>
    private VisualElement Container;
    string CurrentItem = "";
    private List<GameObject> GameObjectList = new List<GameObject>();

    /// <summary>
    /// Reset to false by each Initialize overload in this class.
    /// </summary>
    protected bool GettingRenderers;

    /// <summary>
    /// Describes one entry: the object, whether to descend into its children, whether to keep only
    /// children carrying IVE_Item, and text placed before and after the object's name in the label.
    /// The generic and renderer walkers pass the flags and affixes unchanged to child entries.
    /// </summary>
    public class Element
    {
        public GameObject Go { get; protected set; }
        public bool IncludeChildren { get; protected set; }
        public bool OnlyIveItem { get; protected set; }
        public string Prefix { get; protected set; } = "";
        public string Suffix { get; protected set; } = "";

        public Element(GameObject go, bool includeChildren, bool onlyIveItem = false, string prefix = "",string suffix = "")
        {
            Go = go;
            IncludeChildren = includeChildren;
            OnlyIveItem = onlyIveItem;
            Prefix = prefix;
            Suffix = suffix;
        }
    }

    /// <summary>
    /// Wires the select and cancel buttons before calling base.Start. Select first fires
    /// OnElementClicked, but only if the chosen object's FoldoutController is found and still
    /// valid. It then, as a separate check, fires OnItemClicked when a list item is set.
    /// </summary>
    protected void Start()
    {
        SelectBtn = document.rootVisualElement.Q<Button>("select-btn");
        SelectBtn.RegisterCallback<ClickEvent>((evt) => {
            // Unity's overloaded truth test also treats a destroyed object as false here.
            if (CurrentGameObject)
            {
                FoldoutController foldout = FoldoutList.Find(x => x.FoldoutGameObject == CurrentGameObject);
                if(foldout != null && foldout.IsValid)
                {
                    UIManager.HideWindow(this);
                    OnElementClicked?.Invoke(CurrentGameObject);
                }
            }

            if (!string.IsNullOrEmpty(CurrentItem))
            {
                UIManager.HideWindow(this);
                OnItemClicked?.Invoke(CurrentItem);
            }
        });

        CancelBtn = document.rootVisualElement.Q<Button>("cancel-btn");
        CancelBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            UIManager.HideWindow(this);
            OnCancelBtn?.Invoke();
        });

        base.Start();
    }

    /// <summary>
    /// The base entry point always includes children.
    /// </summary>
    public override void Initialize(List<GameObject> list)
    {
        Initialize(list, true);
    }

    /// <summary>
    /// Keeps the caller's list instance as GameObjectList rather than a copy. It builds one
    /// top-level foldout per object with the same includeChildren flag, then sizes the window to
    /// 400 by 400.
    /// </summary>
    public void Initialize(List<GameObject> list, bool includeChildren)
    {
        GettingRenderers = false;

        CurrentItem = null;
        CurrentGameObject = null;

        SelectBtn.style.display = DisplayStyle.Flex;
        SelectBtn.text = "Select an object";

        GameObjectList = list;
        InitFoldout();

        foreach (GameObject go in GameObjectList)
        {
            GameObjectFoldout(new Element(go, includeChildren));
        }

        windowController.Size = new Vector2(400, 400);
    }

    /// <summary>
    /// Works like the list-of-objects overload, but each Element carries its own flags and label
    /// affixes, and GameObjectList is rebuilt from the elements' objects.
    /// </summary>
    public void Initialize(List<Element> list)
    {
        GettingRenderers = false;

        CurrentGameObject = null;

        CurrentItem = null;

        SelectBtn.style.display = DisplayStyle.Flex;
        SelectBtn.text = "Select an object";

        GameObjectList = new List<GameObject>();
        InitFoldout();

        foreach (Element el in list)
        {
            GameObjectList.Add(el.Go);
            GameObjectFoldout(el);
        }

        windowController.Size = new Vector2(400, 400);
    }

    /// <summary>
    /// Row mode hides the select button, so a choice can only come through OnRowDoubleClicked on a
    /// double-click.
    /// </summary>
    public void Initialize(FoldoutController.Row row)
    {
        GettingRenderers = false;

        CurrentGameObject = null;

        CurrentItem = null;

        SelectBtn.style.display = DisplayStyle.None;
        InitFoldout();

        RowFoldout(row);
    }

    /// <summary>
    /// Shows the strings in a ListView instead of foldouts. Both choosing an item and changing the
    /// selection copy the first selected item into CurrentItem and into the button label; for
    /// example, choosing "Pos" shows "Add Pos".
    /// </summary>
    public void Initialize(List<string> elements)
    {
        GettingRenderers = false;

        CurrentGameObject = null;
        CurrentItem = null;

        SelectBtn.style.display = DisplayStyle.Flex;
        SelectBtn.SetEnabled(true);
        SelectBtn.text = "Select a row";
        InitFoldout();

        // This mode creates no FoldoutController, so the list stays empty.
        FoldoutList.Clear();
       ListView _list = new ListView(elements, -1);
        _list.style.color = Color.white;
        _list.itemsChosen += item =>
        {
            SelectBtn.text = $"Add {item.First()}";
            CurrentItem = item.First().ToString();
        };

        _list.selectionChanged += item =>
        {
            SelectBtn.text = $"Add {item.First()}";
            CurrentItem = item.First().ToString();
        };

        _list.Rebuild();

        Container.Add(_list);
    }

    /// <summary>
    /// Starts a new FoldoutList and makes sure Container is empty. The first call creates and
    /// attaches it, and later calls swap a non-empty Container for a fresh element so old foldouts
    /// and list views leave the scroll view.
    /// </summary>
    private void InitFoldout()
    {
        FoldoutList = new List<FoldoutController>();

        if (Container == null)
        {
            Container = new VisualElement();
            document.rootVisualElement.Q<ScrollView>("Middle_Container").Add(Container);
        }

        if (Container.childCount > 0)
        {
            document.rootVisualElement.Q<ScrollView>("Middle_Container").Remove(Container);
            Container = new VisualElement();
            document.rootVisualElement.Q<ScrollView>("Middle_Container").Add(Container);
        }
    }

    /// <summary>
    /// Validation runs first, so an object rejected by ValidateElement gets no foldout and none of
    /// its children are visited. A null object still gets a "None" entry. Children are added only
    /// when IncludeChildren is set and the object has at least one child; otherwise the foldout's
    /// arrow is hidden so it looks like a leaf. The controller is created after the children, so
    /// children enter FoldoutList before their parent.
    /// </summary>
    private void GameObjectFoldout(Element element, Foldout foldoutParent = null, bool validate = true)
    {
        GameObject currentElement = element.Go;
        // When validation is skipped or no validator is set, this default data is what reaches the
        // FoldoutController and what decides the child walker.
        FoldoutController.Data data = new FoldoutController.Data();

        if (validate && ValidateElement is not null)
        {
            data = ValidateElement(currentElement);
            if (!data.Validated)
            {
                return;
            }
        }

        Foldout _foldout = null;

        if (currentElement)
        {
            _foldout = GetFoldout(element.Prefix + currentElement.name + element.Suffix, foldoutParent);
        }
        else
        {
            _foldout = GetFoldout("None", foldoutParent);
        }

        if (element.IncludeChildren && currentElement && currentElement.transform.childCount > 0)
        {
            if (data.NeedRenderer)
            {
                RenderGameObjectFoldout(element, _foldout);
            }
            else
            {
                GenericGameObjectFoldout(element, _foldout);
            }
        }
        else
        {
            _foldout.Q<VisualElement>("unity-checkmark").style.visibility = Visibility.Hidden;
        }

        if (_foldout != null)
        {
            FoldoutController controller = new FoldoutController(_foldout, currentElement, data);

            if (controller.IsValid)
            {
                // Only valid controllers accept a double-click, which raises OnElementClicked and
                // then hides the window, the reverse of the select button's order.
                controller.OnFoldoutDoubleClick += (gameObject) =>
                {
                    OnElementClicked?.Invoke(gameObject);
                    UIManager.HideWindow(this);
                };
            }

            // A click on an invalid entry clears the selection and disables the select button, so
            // that entry cannot be submitted.
            controller.OnFoldoutClick += (gameObject) =>
            {
                if (controller.IsValid)
                {
                    if (gameObject)
                    {
                        SelectBtn.text = gameObject.name;
                    }
                    else
                    {
                        SelectBtn.text = "None";
                    }
                    SelectBtn.SetEnabled(true);
                    CurrentGameObject = gameObject;
                }
                else
                {
                    SelectBtn.text = "";
                    SelectBtn.SetEnabled(false);
                    CurrentGameObject = null;
                }
            };

            FoldoutList.Add(controller);
        }
    }

    /// <summary>
    /// A book object is expanded into its pages and nothing else. An object holding an IVE_Item of
    /// any type other than DATABASE is not expanded. For a carousel, a detached item is temporarily
    /// reparented under the scroll so it is listed with the other children.
    /// </summary>
    private void GenericGameObjectFoldout(Element element, Foldout _foldout)
    {
        if (BookGameObjectFoldout(element, _foldout))
        {
            return;
        }

        GameObject currentElement = element.Go;
        IVE_Item item = currentElement.GetComponent<IVE_Item>();
        if (item != null && item.Item.type != GaldaNex.ItemType.DATABASE)
        {
            return;
        }

        GaldaNex.Scene scene = IVE_Main.manager.GetCurrentScene();
        bool detached = false;
        GaldaNex.Carousel carousel = scene.carouselList.Find(x => x.go == currentElement);
        if (carousel != null)
        {
            IVE_InfiniteWheelScroll script = carousel.WheelCarousel.Scroll;
            if (script.Detached)
            {
                script.DetachedItem.transform.SetParent(script.transform);
                detached = true;
            }
        }

        // This is set only when this object's parent is a carousel, meaning the object is one
        // wheel item.
        InfiniteWheelItem parentInfiniteItem = null;
        if (currentElement.transform.parent && scene.carouselList.Find(x => x.go == currentElement.transform.parent.gameObject) != null)
        {
            parentInfiniteItem = currentElement.GetComponent<InfiniteWheelItem>();
        }

        foreach (Transform child in currentElement.transform)
        {
            // Inside a carousel only children carrying IVE_Item are listed, whatever OnlyIveItem
            // says.
            if ((!element.OnlyIveItem && carousel == null) || child.TryGetComponent<IVE_Item>(out item))
            {
                // Skips the child that is this wheel item's own collider, so it is not listed as
                // an entry.
                if (parentInfiniteItem && parentInfiniteItem.itemCollider == child.GetComponent<InfiniteWheelCollider>())
                {
                    continue;
                }
                Element el = new Element(child.gameObject, element.IncludeChildren, element.OnlyIveItem, element.Prefix, element.Suffix);
                GameObjectFoldout(el, _foldout);
            }
        }

        // After its children are listed, the detached item is unparented again so it returns to
        // its detached state.
        if (detached)
        {
            carousel.WheelCarousel.Scroll.DetachedItem.transform.SetParent(null);
        }
    }

    /// <summary>
    /// For a carousel, lists every item in its itemList as an unvalidated leaf. Otherwise each
    /// child that passes the OnlyIveItem filter is listed unvalidated if it is a book or a
    /// carousel. It is listed with validation if it or any descendant has a Renderer or a RawImage.
    /// Children matching none of these are skipped together with their subtrees.
    /// </summary>
    private void RenderGameObjectFoldout(Element element, Foldout _foldout)
    {
        if (BookGameObjectFoldout(element, _foldout))
        {
            return;
        }

        GameObject currentElement = element.Go;
        GaldaNex.Carousel carousel = IVE_Main.manager.GetCurrentScene().carouselList.Find(x => x.go == currentElement);
        if (carousel != null)
        {
            foreach (GaldaNex.Item item in carousel.itemList)
            {
                Element el = new Element(item.go, false);
                GameObjectFoldout(el, _foldout, false);
            }
        }
        else
        {
            foreach (Transform child in currentElement.transform)
            {
                if (!element.OnlyIveItem || child.GetComponent<IVE_Item>() != null)
                {
                    Element el = new Element(child.gameObject, element.IncludeChildren, element.OnlyIveItem, element.Prefix, element.Suffix);

                    if (IVE_Main.BookUtils.IsBook(child.gameObject))
                    {
                        GameObjectFoldout(el, _foldout, false);
                    }
                    if (IVE_Main.manager.GetCurrentScene().carouselList.Find(x => x.go == child.gameObject) != null)
                    {
                        GameObjectFoldout(el, _foldout, false);
                        continue;
                    }
                    if (child.gameObject.GetComponentsInChildren<Renderer>().Length != 0)
                    {
                        GameObjectFoldout(el, _foldout, true);
                        continue;
                    }
                    if (child.gameObject.GetComponentsInChildren<UnityEngine.UI.RawImage>().Length != 0)
                    {
                        GameObjectFoldout(el, _foldout, true);
                        continue;
                    }
                }
            }
        }
    }

    /// <summary>
    /// When the object is a book, adds the front and then the back of each paper as unvalidated
    /// leaf entries, in paper order. It returns true so callers skip their normal child walk.
    /// </summary>
    private bool BookGameObjectFoldout(Element element, Foldout _foldout)
    {
        IVE_BookPro _book = IVE_Main.BookUtils.GetBook(element.Go);
        if (_book != null)
        {
            foreach (BookUtility.Paper p in _book.papers)
            {
                Element el = new Element(p.Front, false);
                GameObjectFoldout(el, _foldout, false);
                el = new Element(p.Back, false);
                GameObjectFoldout(el, _foldout, false);
            }
        }

        return _book != null;
    }

    /// <summary>
    /// Builds the row tree depth-first, so, as with objects, child controllers enter FoldoutList
    /// before their parent. Leaf rows have their arrow hidden, and each controller forwards a row
    /// double-click to OnRowDoubleClicked.
    /// </summary>
    private void RowFoldout(FoldoutController.Row row, Foldout foldoutParent = null)
    {
        Foldout _foldout = GetFoldout(row.name, foldoutParent);

        if (row.children.Count > 0)
        {
            foreach (FoldoutController.Row children in row.children)
            {
                RowFoldout(children, _foldout);
            }
        }
        else
        {
            _foldout.Q<VisualElement>("unity-checkmark").style.visibility = Visibility.Hidden;
        }

        if (_foldout != null)
        {
            FoldoutController controller = new FoldoutController(_foldout, row);
            FoldoutList.Add(controller);
            // Last() is the controller added on the line above.
            FoldoutList.Last().OnRowDoubleClick += (row) =>
            {
                OnRowDoubleClicked?.Invoke(row);
            };
        }
    }

    /// <summary>
    /// Top-level foldouts go into Container and nested ones into their parent foldout. Every new
    /// foldout starts collapsed, and SetValueWithoutNotify keeps that from raising a change event.
    /// </summary>
    private Foldout GetFoldout(string label, Foldout foldoutParent)
    {
        Foldout _foldout = new Foldout
        {
            text = label
        };
        _foldout.AddToClassList("CustomFoldout");

        if (foldoutParent is null)
        {
            _foldout.value = false;
            Container.Add(_foldout);
        }
        else
        {
            foldoutParent.Add(_foldout);
        }
        _foldout.SetValueWithoutNotify(false);

        return _foldout;
    }

    /// <summary>
    /// Disposes each FoldoutController of the current build and drops OnRowDoubleClicked
    /// subscribers before the base cleanup; the other events keep their subscribers.
    /// </summary>
    public override void Dispose()
    {
        if (FoldoutList != null)
        {
            foreach (FoldoutController f in FoldoutList)
            {
                f.Dispose();
            }
        }

        OnRowDoubleClicked = null;

        base.Dispose();
    }
}
