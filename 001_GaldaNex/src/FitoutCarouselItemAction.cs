/*
 * Edits the items of the carousel that belongs to the current view: selecting, adding, replacing,
 * removing and reordering them, and adjusting each item's wheel placement and its foreground
 * offsets. Start waits for the window controller and wires its UI events. Open checks the
 * carousel, subscribes the gizmo handlers and calls Init, which fills the lists and runs Reset.
 * FixedUpdate then keeps the edited item in step with the wheel's chosen or detached object. Edits
 * go into EditedItem and are compared with OriginalItem to flag unsaved changes. ApplyChanges and
 * the add, replace and reorder paths write the scene XML through IVE_Main.manager and save it.
 */
using Klak.Ndi;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

using UnityEngine;
using UnityEngine.UIElements;


public class FitoutCarouselItemAction : BaseAction
{
	/// <summary>
	/// Resolved in Start; almost every handler dereferences it, so nothing here should run before
	/// Start has assigned it.
	/// </summary>
	private FitoutCarouselItemController controller;

	/// <summary>
	/// Captured at the end of Open. FixedUpdate closes the window when the manager's current view
	/// differs from it, and WarningOnDisable checks carousel membership against its list.
	/// </summary>
	GaldaNex.View currentView;
	/// <summary>
	/// Carousel being edited; it is null when the view has none, and GetScroll then disables the
	/// component.
	/// </summary>
	GaldaNex.Carousel currentCarousel;
	/// <summary>
	/// Wheel scroll of currentCarousel, set by GetScroll; it is null when there is no carousel.
	/// </summary>
	InfiniteWheel.IVE_InfiniteWheelScroll scroll;
	protected override TabController tabController => controller.TabController;

	public override bool GlobalCoordinate => controller.OffsetPositionController.GlobalCoordinate;

	protected IEnumerator Start()
	{
		base.Start();
		removeitem_callback = OnItemRemoved;

		controller = UIManager.GetWindowController<FitoutCarouselItemController>();

		InitWindowController(controller);
		// Handlers are attached only after the controller reports Started, so events raised before
		// that point are not handled here.
		yield return new WaitUntil(() => controller.Started);
		// These lambdas write straight into EditedItem, so Changes() sees the edit at once and
		// Apply is only needed to persist it.
		controller.OnChangeIdFieldChanged += (string value) => EditedItem.id = value;
		controller.OnChangeDescriptionFieldChanged += (string value) => EditedItem.description = value;
		controller.OnCarouselPositionChanged += CarouselPositionChanged;
		controller.OnItemSelected += OnItemSelected;
		controller.OnItemScaleChanged += OnItemScale;
		controller.OnItemScaleBegin += OnItemScaleBegin;
		controller.OnItemScaleEnd += OnItemScaleEnd;
		controller.OnItemRotationChanged += OnItemRotation;
		controller.OnAnimationTimeChanged += (float value) => { EditedItem.foreground.animationTime = value; };
		controller.OnClickItButton += () => StartCoroutine(ClickSimulation());
		controller.OnCoordinateButtonClicked += OnCoordinateButtonClicked;
		controller.OnOffsetPositionChanged += OnOffsetPosition;
		controller.OnOffsetRotationChanged += OnOffsetRotation;
		controller.OnOffsetScaleChanged += OnOffsetScale;
		// The arc write is skipped while no item is being edited.
		controller.OnArcPathChanged += (Vector3 value) => { if (EditedItem != null) EditedItem.foreground.arc = value; };

		// The edit dropdown's choices are copied from the AddItem video list in Init, so its index
		// maps through AddItem's VideoDeviceIndex to the same device.
		controller.OnEditVideoInputDropChanged += (string value) => { VideoSelection(controller.AddItem.VideoDeviceIndex(controller.EditVideoInputDrop.index)); };
		controller.OnEditNdiInputDropChanged += NdiSelection;

		// Edit Item Button
		controller.OnEditBookButton += () =>
		{
			// Book editing hides the axes and collapses this window, then hands EditedItem to
			// BookAction. OnHideBookWindow is subscribed so that closing the book window restores
			// this one.
			ActionManager.Instance.HideAxes();
			CollapseAndDisable();
			UIManager.ShowWindowBottomLeft<FitoutCarouselItemController>();
			ActionManager.Instance.BookAction.Edit(EditedItem);
			ActionManager.Instance.BookAction.CloseWindowController.OnHideWindow += OnHideBookWindow;
		};
		controller.AddItem.OnActionButton += AddItem;
		controller.OnResetButton += Reset;
		controller.OnApplyButton += ApplyChanges;
		controller.OnRemoveItemButton += RemoveItem;
		controller.ReplaceItem.OnActionButton += ReplaceItem;

		// Removes the gizmo handlers that Open adds, so repeated open and close cycles do not
		// stack subscriptions. Disabling the component also stops FixedUpdate.
		CloseWindowController.OnHideWindow += delegate
		{
			ActionManager.Instance.TransformGizmos.OnBegin -= TransformGizmos_OnBegin;
			ActionManager.Instance.TransformGizmos.OnDrag -= TransformGizmos_OnDrag;
			ActionManager.Instance.TransformGizmos.OnSelfRotate -= TransformGizmos_OnRotate;
			ActionManager.Instance.TransformGizmos.OnScale -= TransformGizmos_OnScale;
			ActionManager.Instance.TransformGizmos.OnEnd -= TransformGizmos_OnEnd;

			FitoutCarouselEditAction.Pylon_Carousel.SetActive(false);
			WarningOnDisable();
			enabled = false;
		};

		// The prompt text is built once, here. The null-conditional keeps it from throwing when no
		// item is being edited yet.
		adc = $"Vuoi salvare le modifiche dell'Item {EditedItem?.id}?";
	}

	/// <summary>
	/// Restores this window and points the gizmo at the original item. It unsubscribes itself, so
	/// it runs once per book edit.
	/// </summary>
	void OnHideBookWindow()
	{
		RiseAndEnable();
		ActionManager.Instance.SetObjectToDrag(OriginalItem.go, true);
		ActionManager.Instance.BookAction.CloseWindowController.OnHideWindow -= OnHideBookWindow;
	}

	public string GetSelectedItem()
	{
		return controller.SelectItemDrop.value;
	}
	/// <summary>
	/// Assigning value, rather than SetValueWithoutNotify, lets the dropdown emit its change
	/// notification before tab 1 opens.
	/// </summary>
	public void SetSelectedItem(string item)
	{
		controller.SelectItemDrop.value = item;
		controller.TabController.OpenTab(1);
	}
	public void Open(GaldaNex.Item item)
	{
		Open();
		SetSelectedItem(item.id);
	}
	/// <summary>
	/// Two guards stop the open: the view has no carousel, or its carousel is missing from the
	/// view's carousel list, in which case the carousel is also deactivated. The gizmo handlers are
	/// subscribed only past these guards, matching their removal on window hide.
	/// </summary>
	public override void Open()
	{
		enabled = true;

		var view = IVE_Main.manager.GetCurrentView();
		var carousel = IVE_Main.manager.GetCurrentCarousel();

		if (carousel == null)
		{
			Engine.Message($"Non vi sono Carousel da editare per la vista corrente ({view.id})");
			return;
		}
		if (!view.carousels.Contains(carousel.id))
		{
			Engine.Message($"Il carousel {carousel.id} " +
				$"non e' presente nella Carousel List della vista corrente ({view.id});{Environment.NewLine}" +
				$"Pertanto i suoi item non possono essere editati ed il carousel sara' ora disabilitato.");
			carousel.go.SetActive(false);
			return;
		}

		ActionManager.Instance.TransformGizmos.OnBegin += TransformGizmos_OnBegin;
		ActionManager.Instance.TransformGizmos.OnDrag += TransformGizmos_OnDrag;
		ActionManager.Instance.TransformGizmos.OnSelfRotate += TransformGizmos_OnRotate;
		ActionManager.Instance.TransformGizmos.OnScale += TransformGizmos_OnScale;
		ActionManager.Instance.TransformGizmos.OnEnd += TransformGizmos_OnEnd;

		// A fresh instance differs from the manager's carousel, so the comparison in
		// GetCurrentCarousel (called by Init) runs the full refresh of lists, scroll and pylon.
		currentCarousel = new GaldaNex.Carousel();
		Init();
		UpdatePylon();
		UIManager.ShowWindow<FitoutCarouselItemController>(10, 50);
		currentView = IVE_Main.manager.GetCurrentView();
	}

	/// <summary>
	/// The carousel and scroll are fetched first because ItemListInit and Reset read them. Device
	/// lists are filled on the Add and Replace panels, then copied as new lists into the edit
	/// dropdowns, so the edit dropdowns do not share the panel lists. The first entry is
	/// preselected silently.
	/// </summary>
	private void Init()
	{
		GetCurrentCarousel();
		GetScroll();

		controller.Initialize(false);
		controller.AddItem.InitVideoList();
		controller.ReplaceItem.InitVideoList();
		controller.AddItem.InitNdiList();
		controller.ReplaceItem.InitNdiList();

		controller.EditVideoInputDrop.choices = new List<string>(controller.AddItem.VideoInputDrop.choices);
		if (controller.EditVideoInputDrop.choices.Count > 0)
			controller.EditVideoInputDrop.SetValueWithoutNotify(controller.EditVideoInputDrop.choices[0]);
		controller.EditNdiInputDrop.choices = new List<string>(controller.AddItem.NdiSourceDrop.choices);
        if (controller.EditNdiInputDrop.choices.Count > 0)
			controller.EditNdiInputDrop.SetValueWithoutNotify(controller.EditNdiInputDrop.choices[0]);

		ItemListInit();

		Reset();
	}
	/// <summary>
	/// Stops any animation on the chosen wheel object and re-attaches a detached item. It then
	/// restores the UI from OriginalItem and rebuilds EditedItem from it, refreshes the collider
	/// and gizmo scale, and reapplies the offset field for the current coordinate mode.
	/// </summary>
	protected override void Reset()
	{
		if (scroll)
        {
			GameObject scrollChoosenObject = scroll.GetChoosenObject();
			if (scrollChoosenObject != null)
			{
				IVE_Animation scrollAnimation = scrollChoosenObject.GetComponent<IVE_Animation>();
				if (scrollAnimation.Playing)
					scrollAnimation.Stop();
			}
			if (scroll.Detached)
			{
				scroll.Attach(true);
				ActionManager.Instance.HideAxes();
			}
		}

		ResetVideoSelection();
		controller.ResetItem(OriginalItem);

		if (currentCarousel != null)
            controller.CarouselPosSlider.SetValueWithoutNotify(currentCarousel.editedItemIndex);

		// An existing EditedItem object is reused and overwritten in place; a new one is created
		// only when none exists.
		EditedItem ??= new GaldaNex.Item();
        EditedItem.CopyFrom(OriginalItem);
		EditedItem.SetLocalScale();

		StartCoroutine(IVE_Main.UpdateItemCollider(currentCarousel, EditedItem));
		ActionManager.Instance.TransformGizmos.ResetScale();
		// Rerunning the coordinate handler reloads the offset field. Global mode shows the stored
		// offsetPos; camera mode records it as the start and zeroes the field.
		OnCoordinateButtonClicked(GlobalCoordinate);

		Resetting = false;
	}
	/// <summary>
	/// The selection and position handlers are detached while the dropdowns and slider are rebuilt,
	/// then reattached at the end. "None" is always the first choice, so dropdown positions run one
	/// ahead of itemList. For example, with items a, b and c and nameSelected "b", the choices are
	/// None, a, b, c, the slider spans 0..2 and is set to 1. An unmatched name leaves the index at
	/// 0. An empty list gives a highValue of -1.
	/// </summary>
	private void ItemListInit(string nameSelected = "None")
	{
		controller.OnItemSelected -= OnItemSelected;
		controller.OnCarouselPositionChanged -= CarouselPositionChanged;

		controller.SelectItemDrop.choices.Clear();
		controller.SelectItemDrop.choices.Add("None");
		controller.SelectItemReplaceDrop.choices.Clear();
		controller.SelectItemReplaceDrop.choices.Add("None");

		int index = 0;
		if (currentCarousel != null)
		{
			for (int i = 0; i < currentCarousel.itemList.Count; i++)
			{
				controller.SelectItemDrop.choices.Add(currentCarousel.itemList[i].id);
				controller.SelectItemReplaceDrop.choices.Add(currentCarousel.itemList[i].id);
				if (currentCarousel.itemList[i].id == nameSelected)
					index = i;
			}
			controller.SelectItemDrop.value = nameSelected;
			controller.CarouselPosSlider.highValue = currentCarousel.itemList.Count - 1;
		}
		else
		{
			controller.CarouselPosSlider.highValue = 0;
		}
		controller.CarouselPosSlider.SetValueWithoutNotify(index);

		controller.SelectItemReplaceDrop.SetValueWithoutNotify("None");
		// The replace panel is always shown; the item container is shown only when nothing is
		// selected.
		controller.ReplaceItem.Container.style.display = DisplayStyle.Flex;

		if (controller.SelectItemDrop.value == "None")
		{
			controller.ItemSelectedContainer.style.display = DisplayStyle.Flex;
		}

		controller.OnItemSelected += OnItemSelected;
		controller.OnCarouselPositionChanged += CarouselPositionChanged;
	}
	/// <summary>
	/// Selection is taken from the dropdown's current value through SetCurrentItem. The returned
	/// EditedItem can be null when no item matches.
	/// </summary>
	private GaldaNex.Item OnItemSelected(string value)
	{
		SetCurrentItem(false);
		controller.CarouselPosSlider.SetValueWithoutNotify(currentCarousel.editedItemIndex);
		
		return EditedItem;
	}
	/// <summary>
	/// Builds, for example, "Carousel: c1; Item: a". The result is prefixed "(*)" when Changes()
	/// reports unsaved edits, and the title is empty without a carousel.
	/// </summary>
	private void SetTitle()
	{
		if (currentCarousel == null)
		{
			controller.WindowController.SetTitleWindow("");
			return;
		}

		string text = $"Carousel: {currentCarousel.id}";
		if (controller.SelectItemDrop.value != "None")
			text += $"; Item: {controller.SelectItemDrop.value}";

		if (Changes())
			text = $"(*){text}";

		controller.WindowController.SetTitleWindow(text);
	}
	/// <summary>
	/// Stops silently if the panel's own field check fails, and with a message if the id already
	/// exists. Otherwise it hands off to the coroutine.
	/// </summary>
	private void AddItem()
	{
		var item = controller.AddItem.GetItem();
		if (!controller.AddItem.AreFieldsFilled(item))
			return;

		if (!IsValidId(item, currentCarousel))
			return;

		StartCoroutine(AddItemToCarousel(item, currentCarousel));
	}
	/// <summary>
	/// Finds the target by the id in the replace dropdown. The inherited itemToRemove field keeps
	/// it for the overload below, which reads its GameObject and id.
	/// </summary>
	private void ReplaceItem()
	{
		var indexToReplace = currentCarousel.itemList.FindIndex(x => x.id == controller.SelectItemReplaceDrop.value);

		if (indexToReplace < 0)
		{
			Engine.Message($"Non trovo l'item con id {controller.SelectItemReplaceDrop.value} nel carousel {currentCarousel.id}");
			return;
		}
		itemToRemove = currentCarousel.itemList[indexToReplace];

		var item = controller.ReplaceItem.GetItem();
		if (!controller.ReplaceItem.AreFieldsFilled(item))
			return;

		if (!IsValidId(item, currentCarousel))
			return;

		ReplaceItem(item, indexToReplace);
	}

	/// <summary>
	/// Rejects an id already used by any item in the carousel; the match is exact and
	/// case-sensitive.
	/// </summary>
	private bool IsValidId(GaldaNex.Item item, GaldaNex.Carousel carousel)
	{
		if (carousel.itemList.FindIndex((x) => x.id == item.id) >= 0)
		{
			Engine.Message($"Un oggetto con id {item.id}{Environment.NewLine}Esiste gia' nel Carousel {carousel.id}");
			return false;
		}
		return true;
	}

	/// <summary>
	/// First detaches any MOVIE scene item that plays on the removed item's root and rewrites that
	/// item's XML; only the first match is handled. It then removes the old object, inserts the new
	/// item at the same index and moves the wheel back to the position it had before.
	/// </summary>
	private void ReplaceItem(GaldaNex.Item itemToAdd, int indexToReplace)
	{
		GaldaNex.Scene currentScene = IVE_Main.manager.GetCurrentScene();
		foreach (var sceneItem in currentScene.object3dList)
		{
			if (sceneItem.type == GaldaNex.ItemType.MOVIE && sceneItem.movie.objectToApplyRoot == itemToRemove.go)
			{
				sceneItem.movie.UnSetObjectToPlayOn();
				if (IVE_Main.manager.GetSceneElement(currentScene.id) == null)
				{
					Engine.Message($"Non trovo la scena {currentScene.id} del carousel {currentCarousel.id}");
					break;
				}
				XElement xSceneItem = IVE_Main.manager.GetCurrentSceneItemElement(sceneItem.id);
				if (xSceneItem == null)
				{
					Engine.Message($"Non trovo l'elemento <item id=\"{sceneItem.id}\"> nel file {IVE_Main.IveSceneManager}");
					break;
				}
				// Inserting the new element after the old one and then removing the old one keeps
				// the element's position among its siblings.
				xSceneItem.AddAfterSelf(sceneItem.GetElement(false));
				xSceneItem.Remove();
				IVE_Main.manager.Save();
				break;
			}
		}

		int selectedIndex = currentCarousel.WheelCarousel.Scroll.GetSelectedIndex();
		IVE_Main.IVE_Loader.RemoveObject(itemToRemove, true);

		// StartCoroutine runs the coroutine up to its first yield immediately, and the list insert
		// happens before that yield. The count therefore grows here if the insert was reached.
		int itemCount = currentCarousel.itemList.Count;
		StartCoroutine(AddItemToCarousel(itemToAdd, currentCarousel, indexToReplace, itemToRemove.id));
		if (itemCount < currentCarousel.itemList.Count)
			controller.ReplaceItem.Container.style.display = DisplayStyle.Flex;

		currentCarousel.WheelCarousel.Scroll.MoveToObject(selectedIndex);
	}

	/// <summary>
	/// Set false when AddItemToCarousel starts and true only when it completes every step, so
	/// callers can poll it.
	/// </summary>
	public bool ItemAdded { get; protected set; }

	/// <summary>
	/// Adds a copy of the item with a fresh foreground, reloads the wheel, and waits for the error
	/// check plus half a second. The add is dropped if no GameObject or Collider appeared.
	/// Otherwise the item's XML is written under the scene's carousel element, saved and registered
	/// as a voice command. A negative indexToReplace appends; any other value inserts at that
	/// index.
	/// </summary>
	public IEnumerator AddItemToCarousel(GaldaNex.Item item, GaldaNex.Carousel carousel, int indexToReplace = -1, string itemToReplace = "")
	{
		ItemAdded = false;

		if (currentCarousel == null)
			currentCarousel = carousel;
		controller.SelectItemDrop.index = 0;

		// This mutates the caller's item before copying, so the copy inherits the parent type.
		item.parentType = GaldaNex.ParentType.CAROUSEL;

		var newItem = new GaldaNex.Item();
		newItem.CopyFrom(item);

		newItem.foreground = new GaldaNex.Foreground();
		if (item.type == GaldaNex.ItemType.DATABASE)
			newItem.path = Path.Combine(newItem.path, newItem.id + ".xml");
		newItem.SetRelativePath();

		if (indexToReplace < 0)
		{
			carousel.itemList.Add(newItem);
		}
		else
		{
			carousel.itemList.Insert(indexToReplace, newItem);
		}

		IVE_Main.IVE_Loader.ShowError = false;
		carousel.WheelCarousel.Load(indexToReplace);

		// The wheel's error text is read right after Load and reported only if the GameObject
		// never appears.
		string error = carousel.WheelCarousel.error;
		yield return StartCoroutine(IVE_Main.IVE_Loader.CheckItemErrors(carousel.itemList));

		yield return new WaitForSeconds(0.5f);
		if (newItem.go == null)
		{
			Engine.Message(error);
			carousel.itemList.Remove(newItem);
			yield break;
		}

		yield return StartCoroutine(IVE_Main.UpdateItemCollider(carousel, newItem));

		if (!newItem.go.GetComponent<Collider>())
		{
			Engine.Message("Non trovo la componente Collider nell'item " + newItem.id);
			IVE_Main.IVE_Loader.RemoveObject(newItem);
			yield break;
		};

		// The scene id is the name of the carousel's grandparent transform, so this depends on
		// that hierarchy.
		string sceneID = carousel.go.transform.parent.parent.name;
		XElement scene = IVE_Main.manager.GetSceneElement(sceneID);

		if (scene == null)
		{
			Engine.Message("Non trovo la scena " + sceneID + " del carousel " + carousel.id);
			IVE_Main.IVE_Loader.RemoveObject(newItem);
			yield break;
		}

		XElement xCarousel = IVE_Main.manager.GetSceneCarouselElement(scene, carousel.id);
		if (xCarousel == null)
		{
			Engine.Message("Non trovo il carousel " + carousel.id);
			IVE_Main.IVE_Loader.RemoveObject(newItem);
			yield break;
		}

		// The item element goes before <config> when one exists, keeping config after the items;
		// without config it is appended.
		var xCarouselConfigElement = xCarousel.Element("config");
		if (xCarouselConfigElement == null)
			xCarousel.Add(newItem.GetElement());
		else
			xCarouselConfigElement.AddBeforeSelf(newItem.GetElement());

		IVE_Main.manager.Save();
		IVE_Main.manager.AddVoiceCommand("OggettoCarousel", newItem.id);
		IVE_Main.manager.SaveVoiceCommandFile(true);

		if (indexToReplace < 0)
			Engine.Message("Aggiunto l'oggetto " + newItem.id +
				" al carousel " + carousel.id);
		else
			Engine.Message("Sostituito l'oggetto " + itemToReplace +
				$"{Environment.NewLine}con l'oggetto " + newItem.id +
				$"{Environment.NewLine}nel carousel " + carousel.id);

		// Original and Edited get separate copies, so neither aliases newItem or the other.
		OriginalItem = new GaldaNex.Item();
		OriginalItem.CopyFrom(newItem);
		EditedItem = new GaldaNex.Item();
		EditedItem.CopyFrom(newItem);
		ItemListInit(newItem.id);
		controller.ResetItem(EditedItem);
		ItemAdded = true;
	}
	/// <summary>
	/// Removal confirmation is delegated to the base class. OnItemRemoved, registered as its
	/// callback in Start, clears the selection, hides the axes and resets.
	/// </summary>
	private void RemoveItem()
	{
		RemoveItemConfirm(OriginalItem);
	}
	private void OnItemRemoved()
	{
		ItemListInit();
		ActionManager.Instance.HideAxes();
		Reset();
	}

	/// <summary>
	/// Reports no changes when nothing is edited or there is no carousel; otherwise it relies on
	/// Item.Equals.
	/// </summary>
	protected override bool Changes()
	{
		if (EditedItem == null || currentCarousel == null)
			return false;

		return !EditedItem.Equals(OriginalItem);
	}

	/// <summary>
	/// Runs every physics step while enabled. It closes the window when the view changes, refreshes
	/// the edit device lists when the add panel reports a change, tracks carousel switches, syncs
	/// the edited item and updates the title.
	/// </summary>
	void FixedUpdate()
	{
		if (!CanUpdate)
			return;

		if (currentView != IVE_Main.manager.GetCurrentView())
		{
			UIManager.HideWindow<FitoutCarouselItemController>();
			return;
		}

		if (controller.AddItem.UpdateNdiList())
			controller.EditNdiInputDrop.choices = new List<string>(controller.AddItem.NdiSourceDrop.choices);
		if (controller.AddItem.UpdateVideoList())
			controller.EditVideoInputDrop.choices = new List<string>(controller.AddItem.VideoInputDrop.choices);

		GetCurrentCarousel();
		UpdateCurrentEditedItem();

		SetTitle();
	}
	/// <summary>
	/// Acts only when the manager's carousel changes. The old carousel may be disabled and the
	/// lists and scroll are rebuilt. Chart objects are faded when the chart lists this carousel.
	/// The pylon moves to the new carousel, which is activated.
	/// </summary>
	void GetCurrentCarousel()
	{
		var carousel = IVE_Main.manager.GetCurrentCarousel();
		if (currentCarousel != carousel)
		{
			if (currentCarousel.go)
				WarningOnDisable();
			currentCarousel = carousel;
			ItemListInit();
			GetScroll();

			var chartData = IVE_MainChart.ChartDataManager.GetChartData();
			if (chartData != null && currentCarousel != null && chartData.Option.Carousels.Contains(currentCarousel.id))
				IVE_MainChart.ChartDataManager.FadeObjectsImmediate(currentCarousel.id);
			UpdatePylon();

			if (currentCarousel != null && currentCarousel.go)
            {
				FitoutCarouselEditAction.Pylon_Carousel.transform.position = currentCarousel.go.transform.position;
				currentCarousel.go.SetActive(true);
			}
		}
	}
	/// <summary>
	/// Deactivates the carousel being edited when it is not in currentView's carousel list. It
	/// hides the axes in every case.
	/// </summary>
	void WarningOnDisable()
	{
		if (currentCarousel != null && currentCarousel.go && !currentView.carousels.Contains(currentCarousel.id))
		{
			Engine.Message($"Il carousel che si stava editando, {currentCarousel.id}, " +
				$"non e' presente nella Carousel List della vista corrente ({currentView.id});{Environment.NewLine}" +
				$"Pertanto esso sara' ora disabilitato.");
			currentCarousel.go.SetActive(false);
		}
		ActionManager.Instance.HideAxes();
	}
	/// <summary>
	/// Without a carousel the scroll is cleared and the component disabled, which stops
	/// FixedUpdate.
	/// </summary>
	void GetScroll()
	{
		if (currentCarousel == null)
		{
			scroll = null;
			enabled = false;
			return;
		}

		scroll = currentCarousel.WheelCarousel.Scroll;
	}
	/// <summary>
	/// Returns with the axes hidden while the wheel moves or the chosen object animates, so the
	/// gizmo never appears mid-motion. After that, if the carousel's edited item differs from
	/// EditedItem, it switches items with a reset. It keeps the dropdown on the detached item and
	/// toggles foreground or background mode.
	/// </summary>
	void UpdateCurrentEditedItem()
	{
		if (currentCarousel == null)
			return;


		if (scroll.Moving())
		{
			ActionManager.Instance.HideAxes();
			return;
		}

		GameObject scrollChoosenObject = scroll.GetChoosenObject();
		if (scrollChoosenObject != null && scrollChoosenObject.GetComponent<IVE_Animation>().Playing)
		{
			ActionManager.Instance.HideAxes();
			return;
		}

		UpdatePylon();

		if (EditedItem == null)
			return;

		var item = currentCarousel.GetEditedItem();
		if (item == null)
			return;

		if (item.id != EditedItem.id)
			SetCurrentItem(true);

		if (scroll.Detached)
		{
			if (scroll.DetachedItem.itemIve.id != controller.SelectItemDrop.value)
				controller.SelectItemDrop.value = scroll.DetachedItem.itemIve.id;
			controller.OnForeground();
		}
		else
		{
			controller.OnBackground();
		}

		// The gizmo follows the object only while it sits in the wheel, and free dragging is
		// allowed only while it is detached.
		ActionManager.Instance.TransformGizmos.UpdateObjectToDrag = !scroll.Detached;
		ActionManager.Instance.TransformGizmos.CanDrag = scroll.Detached;
	}
	/// <summary>
	/// Unsaved changes are offered for saving before EditedItem is replaced. The item comes from
	/// the carousel by the dropdown's id, and OriginalItem becomes its baseline. With no match the
	/// edited index is set to -1, which the validation checks treat as nothing selected.
	/// </summary>
	void SetCurrentItem(bool needReset)
	{
		if (Changes())
			SaveQuestion(true);

		EditedItem = currentCarousel.SetEditedItem(controller.SelectItemDrop.value);
		if (EditedItem != null)
		{
			OriginalItem.CopyFrom(EditedItem);
			// Used when the wheel, not the dropdown, picked the item: the dropdown is synced
			// silently and the editor reset.
			if (needReset)
			{
				controller.SelectItemDrop.SetValueWithoutNotify(EditedItem.id);
				Reset();
			}
			SetObjectToDrag();
		}
		else
		{
			currentCarousel.editedItemIndex = -1;
			ActionManager.Instance.HideAxes();
		}
	}
	void SetObjectToDrag()
    {
		if (EditedItem == null)
			return;

		ActionManager.Instance.SetObjectToDrag(EditedItem.go, true);
		ActionManager.Instance.TransformGizmos.OnlyOverallScale = false;
		// The gizmo is drawn at 0.5 scale for a detached item and at 0.65 for one in the wheel.
		ActionManager.Instance.TransformGizmos.transform.localScale = (scroll.Detached ? 0.5f : 0.65f) * Vector3.one;
	}
	void UpdatePylon()
	{
		if (!FitoutCarouselEditAction.Pylon_Carousel)
			return;

		// The pylon is shown only when a carousel exists and has no items.
		FitoutCarouselEditAction.Pylon_Carousel.SetActive(currentCarousel != null && currentCarousel.itemList.Count == 0);
	}

	// Qui ci va quello che riguarda quanto possibile farsi effettivamente in questa action,
	// mentre in Interazione ci va invece cio' che viene fatto in ogni occasione in generale

	// invocata dall'attach dal detach identificato dall'interazione a gesso
	protected void Carousel(object[] objs)
	{
		// Only the first element is used, cast to a string key.
		Interazione((string)objs[0]);
	}
	/// <summary>
	/// Ignored unless initialized and open. Keys are matched case-insensitively, so "detach"
	/// becomes "DETACH". Detach waits for the animation before placing the gizmo, attach places it
	/// immediately, and any other key is ignored.
	/// </summary>
	protected virtual void Interazione(string key)
	{
		if (!Initialized || !IsOpen)
			return;

		switch (key.ToUpper())
		{
			case "DETACH":
				StartCoroutine(OnAnimationEnd());
				return;
			case "ATTACH":
				break;
			default:
				return;
		}

		SetObjectToDrag();
	}
	/// <summary>
	/// Waits first for the animation to start and then for it to stop, because the message can
	/// arrive before playback begins. The gizmo then lands on the final foreground position.
	/// </summary>
	IEnumerator OnAnimationEnd()
	{
		GameObject scrollChoosenObject = scroll.GetChoosenObject();
		IVE_Animation scrollAnimation = scrollChoosenObject.GetComponent<IVE_Animation>();
		yield return new WaitUntil(() => scrollAnimation.Playing);
		yield return new WaitWhile(() => scrollAnimation.Playing);

		SetObjectToDrag();
	}
	/// <summary>
	/// Stops a playing animation and, if it was returning to the background, waits until the item
	/// is reattached. A detached object is clicked, and the routine ends there when that object is
	/// the original item. Otherwise the wheel scrolls to the original item, waits for the move to
	/// end and clicks it.
	/// </summary>
	IEnumerator ClickSimulation()
	{
		ActionManager.Instance.HideAxes();

		GameObject scrollChoosenObject = scroll.GetChoosenObject();
		if (scrollChoosenObject)
		{
			IVE_Animation scrollAnimation = scrollChoosenObject.GetComponent<IVE_Animation>();
			if (scrollAnimation.Playing)
			{
				scrollAnimation.Stop();
				if (scrollAnimation.fbStatus == IVE_Animation.ForeBack.Background)
					yield return new WaitWhile(() => scroll.Detached);
			}
		}

		if (scroll.Detached)
		{
			IVE_Main.Click(scrollChoosenObject);

			if (scrollChoosenObject == OriginalItem.go)
				yield break;
		}

		scroll.MoveToObject(OriginalItem.id);
		yield return new WaitWhile(() => scroll.Moving()); // wait end of attach
		IVE_Main.Click(OriginalItem.go);
	}
	void OnItemRotation(Vector3 rotation)
	{
		if (!ItemValidation())
			return;

		EditedItem.place.rot = rotation;
	}
	/// <summary>
	/// The local scale is applied at once, but the collider is rebuilt here only outside a slider
	/// or gizmo gesture; otherwise OnItemScaleEnd or TransformGizmos_OnEnd rebuilds it once.
	/// </summary>
	void OnItemScale(Vector3 scale)
	{
		if (!ItemValidation())
			return;

		EditedItem.place.scale = scale;

		EditedItem.SetLocalScale();
		ActionManager.Instance.TransformGizmos.ResetScale();

		if (!ScalingBySlider)
			StartCoroutine(IVE_Main.UpdateItemCollider(currentCarousel, EditedItem));
	}

	/// <summary>
	/// True between the begin and end of a slider drag or a gizmo gesture; it suppresses per-change
	/// collider rebuilds.
	/// </summary>
	bool ScalingBySlider;

	void OnItemScaleBegin(Vector3 _) => ScalingBySlider = true;
	void OnItemScaleEnd(Vector3 _)
	{
		StartCoroutine(IVE_Main.UpdateItemCollider(currentCarousel, EditedItem));
		ScalingBySlider = false;
	}

	/// <summary>
	/// offsetPos at the moment camera mode was chosen; in that mode the field shows deltas from it.
	/// </summary>
	Vector3 cameraCoordinateStartPos;

	void OnCoordinateButtonClicked(bool global)
	{
		if (currentCarousel == null || currentCarousel.editedItemIndex < 0)
			return;

		if (global)
		{
			controller.OffsetPositionController.SetValue(EditedItem.foreground.offsetPos);
		}
		else
		{
			cameraCoordinateStartPos = EditedItem.foreground.offsetPos;
			controller.OffsetPositionController.SetValue(Vector3.zero);
		}
	}

	/// <summary>
	/// In camera mode the field vector is mapped onto camera axes. For example, with a start of
	/// (1,0,0) and a camera facing +X, right is (0,0,-1), so a value of (2,0,0) gives (1,0,-2). The
	/// gizmo is then moved to the updated object.
	/// </summary>
	void OnOffsetPosition(Vector3 value)
	{
		if (!ItemValidation())
			return;

		if (GlobalCoordinate)
		{
			EditedItem.foreground.offsetPos = value;
		}
		else
		{
			var camera = Camera.main.transform;

			EditedItem.foreground.offsetPos =
				cameraCoordinateStartPos +
				camera.right.normalized * value.x +
				camera.up.normalized * value.y +
				camera.forward.normalized * value.z;
		}

		UpdateForegroundPlace();
		ActionManager.Instance.TransformGizmos.transform.position = EditedItem.go.transform.position;
	}

	void OnOffsetRotation(Vector3 value)
	{
		if (!ItemValidation())
			return;

		EditedItem.foreground.offsetRot = value;
		UpdateForegroundPlace();
	}
	void OnOffsetScale(Vector3 value)
	{
		if (!ItemValidation())
			return;

		EditedItem.foreground.offsetScale = value;

		UpdateForegroundPlace();
		ActionManager.Instance.TransformGizmos.ResetScale();
	}
	/// <summary>
	/// Requires a non-negative edited index, an EditedItem, and a live GameObject (Unity's
	/// destroyed-object check).
	/// </summary>
	bool ItemValidation()
	{
		if (currentCarousel.editedItemIndex < 0)
			return false;

		if (EditedItem == null || !EditedItem.go)
			return false;

		return true;
	}

	/// <summary>
	/// Visual updates apply only when the edited item is the detached one and is not animating. In
	/// other cases the foreground values stay in EditedItem only.
	/// </summary>
	void UpdateForegroundPlace()
	{
		if (scroll && scroll.DetachedItem && scroll.DetachedItem.gameObject == EditedItem.go)
		{
			IVE_Animation animation = EditedItem.go.GetComponent<IVE_Animation>();
			if (!animation.Playing)
            {
				animation.Position(EditedItem.foreground);
				animation.Rotation(EditedItem.foreground);
				animation.Scale(EditedItem.foreground);
			}
		}
	}




	/// <summary>
	/// Offset rotation snapshot taken when a gizmo gesture begins; the rotate handler adds its
	/// argument to this snapshot.
	/// </summary>
	public Vector3 currentOffsetRotation;
	public Vector3 currentRotation;

	/// <summary>
	/// Setting ScalingBySlider makes gizmo scaling defer collider rebuilds to OnEnd, like the
	/// slider does.
	/// </summary>
	void TransformGizmos_OnBegin()
	{
		currentOffsetRotation = EditedItem.foreground.offsetRot;
		currentRotation = controller.ItemRotationController.GetValue();

		ScalingBySlider = true;
	}
	void TransformGizmos_OnEnd()
	{
		StartCoroutine(IVE_Main.UpdateItemCollider(currentCarousel, EditedItem));

		ScalingBySlider = false;
	}

	/// <summary>
	/// Acts only on a detached item. The offset is the dragged position minus the animation's
	/// foregroundPos, so for example (0.5,1,2) minus (0,1,2) gives (0.5,0,0). Camera mode is
	/// switched back to global first.
	/// </summary>
	void TransformGizmos_OnDrag(Vector3 value)
	{
		if (!scroll.Detached)
			return;

		if (!GlobalCoordinate)
			controller.OffsetPositionController.ResetGlobalCoordinate();

		IVE_Animation animation = EditedItem.go.GetComponent<IVE_Animation>();
		EditedItem.foreground.offsetPos = value - animation.foregroundPos;

		controller.OffsetPositionController.SetValue(EditedItem.foreground.offsetPos);
		UpdateForegroundPlace();
	}

	/// <summary>
	/// A detached item's offsetRot becomes the begin snapshot plus the argument. For an item in the
	/// wheel, the rotation is read from the object's transform rather than from the argument.
	/// </summary>
	void TransformGizmos_OnRotate(Vector3 value)
	{
		if (!ItemValidation())
			return;

		if (scroll.Detached)
		{
			value = currentOffsetRotation + value;
			EditedItem.foreground.offsetRot = value;
			controller.OffsetRotationController.SetValue(EditedItem.foreground.offsetRot);
			UpdateForegroundPlace();
		}
		else
		{
			value = EditedItem.go.transform.localEulerAngles;
			EditedItem.place.rot = value;
			controller.ItemRotationController.SetValue(value);
		}
	}

	/// <summary>
	/// Divides by the item's Ratio per axis; for example, a value of (4,1,1) with a ratio of
	/// (2,1,1) gives (2,1,1). A detached item is further divided by the foreground scale, and any
	/// axis below 0.1 is rejected with a gizmo scale reset.
	/// </summary>
	void TransformGizmos_OnScale(Vector3 value)
	{
		var valueScale = new Vector3(value.x / EditedItem.Ratio.x, value.y / EditedItem.Ratio.y, value.z / EditedItem.Ratio.z);
		if (scroll.Detached)
		{
			IVE_Animation animation = EditedItem.go.GetComponent<IVE_Animation>();
			valueScale = new Vector3(valueScale.x / animation.foregroundScale.x, valueScale.y / animation.foregroundScale.y, valueScale.z / animation.foregroundScale.z);

			if (valueScale.x < 0.1f || valueScale.y < 0.1f || valueScale.z < 0.1f)
			{
				ActionManager.Instance.TransformGizmos.ResetScale();
				return;
			}

			EditedItem.foreground.offsetScale = valueScale;
			controller.OffsetScaleController.SetValue(EditedItem.foreground.offsetScale);
			UpdateForegroundPlace();
		}
		else
		{
			if (currentCarousel.editedItemIndex < 0)
				return;

			EditedItem.place.scale = valueScale;
			EditedItem.SetLocalScale();
			controller.ItemScaleController.SetValue(valueScale);
		}
	}

	/// <summary>
	/// Swaps the two positions in both the wheel controller's items and itemList, and exchanges
	/// their carouselControllerIndex values. The whole carousel XML element is then rewritten and
	/// saved, and the item that was at previousIndex is reselected. For example, moving from 2 to 0
	/// exchanges the items at 0 and 2.
	/// </summary>
	void CarouselPositionChanged(int selectedIndex, int previousIndex)
	{
		if (selectedIndex < 0 || previousIndex < 0)
			return;
		if (currentCarousel == null)
			return;
		if (currentCarousel.WheelCarousel.Controller.items.Count == 0)
			return;
		if (currentCarousel.editedItemIndex < 0)
			return;

		var tmpCarousel = currentCarousel.WheelCarousel.Controller.items[previousIndex];
		var selectedCarousel = currentCarousel.WheelCarousel.Controller.items[selectedIndex];
		currentCarousel.WheelCarousel.Controller.items[selectedIndex] = tmpCarousel;
		currentCarousel.WheelCarousel.Controller.items[previousIndex] = selectedCarousel;

		var tmpItem = currentCarousel.itemList[previousIndex];
		var selectedItem = currentCarousel.itemList[selectedIndex];
		currentCarousel.itemList[selectedIndex] = tmpItem;
		currentCarousel.itemList[previousIndex] = selectedItem;

		int layer = selectedItem.carouselControllerIndex;
		selectedItem.carouselControllerIndex = tmpItem.carouselControllerIndex;
		tmpItem.carouselControllerIndex = layer;

		IVE_Main.manager.GetCurrentSceneCarouselElement().ReplaceWith(currentCarousel.GetElement());
		IVE_Main.manager.Save();

		currentCarousel.SetEditedItem(tmpItem.id);
		OriginalItem.CopyFrom(EditedItem);
		controller.SelectItemDrop.value = tmpItem.id;
	}
	/// <summary>
	/// Finds the XML element by the old id. A rename is rejected if another item already uses the
	/// new id; otherwise the voice command and GameObject are renamed. The foreground goes to the
	/// item component and animation targets, and the element is replaced and saved. Timelines that
	/// reference this carousel are reinitialized. Saving is cleared on every exit path.
	/// </summary>
	protected override void ApplyChanges()
	{
		XElement xCarouselItem = IVE_Main.manager.GetCurrentCarouselItemElement(OriginalItem.id);
		if (xCarouselItem == null)
		{
			Engine.Message($"Non trovo l'elemento <item id=\"{OriginalItem.id}\"> nel file xml{IVE_Main.IveSceneManager}");
			Saving = false;
			return;
		}

		if (EditedItem.id != OriginalItem.id)
		{
			if (currentCarousel.itemList.FindIndex(x => (x != EditedItem) && (x.id == EditedItem.id)) >= 0)
			{
				Engine.Message($"Un item con id {EditedItem.id}{Environment.NewLine}Esiste gia' nel Carousel corrente {currentCarousel.id}");
				Saving = false;
				return;
			}

			IVE_Main.manager.RenameVoiceCommand("OggettoCarousel", OriginalItem.id, EditedItem.id);
			IVE_Main.manager.SaveVoiceCommandFile(true);

			OriginalItem.id = OriginalItem.go.name = EditedItem.id;
		}
		EditedItem.go.GetComponent<IVE_Item>().Item.foreground.CopyFrom(EditedItem.foreground);

		IVE_Animation animation = EditedItem.go.GetComponent<IVE_Animation>();
		// Animation targets take the object's current transform, and journey time comes from the
		// edited animationTime.
		animation.targetPos = EditedItem.go.transform.position;
		animation.targetRot = EditedItem.go.transform.rotation;
		animation.journeyTime = EditedItem.foreground.animationTime;

		xCarouselItem.AddAfterSelf(EditedItem.GetElement());
		xCarouselItem.Remove();
		IVE_Main.manager.Save();
		OriginalItem.CopyFrom(EditedItem);
		ItemListInit(EditedItem.id);

		GaldaNex.Scene currentScene = IVE_Main.manager.GetCurrentScene();
		// The break leaves only the inner loop, so each matching timeline is initialized once.
		foreach (var timeline in currentScene.Timelines)
			foreach (var evt in timeline.OrderedEvents)
				if (evt.IsCarousel() && evt.Carousel.id == currentCarousel.id)
				{
					timeline.Init(currentScene);
					break;
				}

		SetObjectToDrag();
		Engine.Message("Aggiornati i dati dell'item " + EditedItem.id + Environment.NewLine + "Per il Carousel " + currentCarousel.id);
		Saving = false;
	}
}
