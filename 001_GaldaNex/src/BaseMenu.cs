/*
 * Builds the application's menu bar from a tree of entries and routes clicks on those entries to
 * actions and windows. Init builds a MenuTree under the static root, attaching an open callback to
 * most leaves, and pushes the top two levels to the menu bar controller, wiring every leaf click
 * to the root's OnClick. Submenus that are not in the tree (frame rates, interface style and size)
 * are added straight to the controller afterwards. OnMenuVoiceClicked resolves a clicked element
 * back to its tree node, closes or opens windows depending on the top-level menu, then runs the
 * node's callbacks. The Enable/Disable helpers switch groups of entries between the book-editing
 * and no-scene states.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine.Events;
using GaldaNex;
public static class BaseMenu
{
	/// <summary>
	/// Node of the menu hierarchy: voice is the label shown and matched against click paths, and
	/// open/openArg are the callbacks run when this node is the clicked leaf.
	/// </summary>
	class MenuTree
	{
		public string voice;
		public MenuTree parent;
		public List<MenuTree> children = new List<MenuTree>();
		public UnityEvent<Constants.SubElement> OnClick = new UnityEvent<Constants.SubElement>();
		public Action open = null;
		public Action<string> openArg = null;
		/// <summary>
		/// Passing a parent appends the node to that parent's children right away; nodes made
		/// without one are attached later through children.Add or a collection initializer.
		/// </summary>
		public MenuTree(string v, MenuTree p = null)
		{
			voice = v;
			if (p != null) p.children.Add(this);
		}
		public List<string> Children()
		{
			List<string> list = new List<string>();
			foreach (var c in children) list.Add(c.voice);
			return list;
		}
		/// <summary>
		/// Only two levels are sent to the controller: each child becomes a menu and its children
		/// become entries. Every entry gets this node's OnClick, so calling it on the root routes
		/// all leaf clicks to the root's listener.
		/// </summary>
		public void ToController()
		{
			foreach (var p in children)
			{
				UIManager.MenuBarController.Add(p.voice, p.Children());
				foreach (var c in p.children) UIManager.MenuBarController.AddEventOnClick(new List<string> { p.voice, c.voice }, OnClick);
			}
		}
	}
	/// <summary>
	/// Replaced by a new root in Init, so the tree lookups in OnMenuVoiceClicked only find entries
	/// once Init has run.
	/// </summary>
	static MenuTree Menu = new MenuTree("ROOT");
	public static readonly List<string> FrameRateList = new List<string> { "Film HDV: 24", "Film HDV NTSC: 23.98", "PAL HD: 25", "NTSC HD: 29.97", "NTSC HD early black and white: 30", "PAL HD: 50", "NTSC HD: 59.94", "HD: 60", "High-Speed: 120", "Free" };
	static readonly List<string> NdiResolution = new List<string> { "800x600", "1280x720", "1366x768", "1600x900", "1920x1080", "2560x1440", "3840x2160" };
	/// <summary>
	/// Builds full menu paths joined by '/', e.g. "Settings/Frame Rate/PAL HD: 25", one per
	/// FrameRateList entry in the same order.
	/// </summary>
	public static List<string> FrameRateListPath()
	{
		var list = new List<string>();
		foreach (var i in FrameRateList) list.Add(string.Format("Settings{0}Frame Rate{1}{2}", '/', '/', i));
		return list;
	}
	/// <summary>
	/// Same as FrameRateListPath but for the resolution labels, e.g. "Settings/NDI
	/// Resolution/1920x1080".
	/// </summary>
	public static List<string> NdiResolutionPath()
	{
		var list = new List<string>();
		foreach (var i in NdiResolution) list.Add(string.Format("Settings{0}NDI Resolution{1}{2}", '/', '/', i));
		return list;
	}

	public static void Init()
	{
		// voice
		Menu = new MenuTree("");
		// The only listener for menu-tree clicks; ToController hands this same event to every
		// leaf.
		Menu.OnClick.AddListener(OnMenuVoiceClicked);
		// The collection initializer adds "New" to the existing children list, so it ends up as
		// the last child and the next line gives it its callback. This initializer-then-index
		// pattern repeats for each top-level menu.
		MenuTree environment = new MenuTree("Environment", Menu)
		{
			children =
			{
				new MenuTree("New")
			}
		};
		environment.children[environment.children.Count - 1].open = ActionManager.Instance.EnvironmentAction.New;
		environment.children.Add(new MenuTree("Open"));
		environment.children[environment.children.Count - 1].open = ActionManager.Instance.EnvironmentAction.Open;
		// Gets no open callback here; its subentries are registered separately by
		// UpdateEnvironmentRecent.
		environment.children.Add(new MenuTree("Recent"));
		environment.children.Add(new MenuTree("Save as"));
		environment.children[environment.children.Count - 1].open = ActionManager.Instance.EnvironmentAction.SaveAs;
		environment.children.Add(new MenuTree("Export"));
		environment.children[environment.children.Count - 1].open = ActionManager.Instance.EnvironmentAction.Export;
		environment.children.Add(new MenuTree("Exit"));
		environment.children[environment.children.Count - 1].open = ActionManager.Instance.EnvironmentAction.Exit;
		MenuTree setUp = new MenuTree("Set Up", Menu)
		{
			children =
			{
				new MenuTree("Scene Edit")
			}
		};
		setUp.children[setUp.children.Count - 1].open = ActionManager.Instance.FitoutSceneEditAction.Open;
		setUp.children.Add(new MenuTree("Scene Item"));
		setUp.children[setUp.children.Count - 1].open = ActionManager.Instance.FitoutSceneItemAction.Open;
		setUp.children.Add(new MenuTree("View Edit"));
		setUp.children[setUp.children.Count - 1].open = ActionManager.Instance.FitoutViewEditAction.Open;
		setUp.children.Add(new MenuTree("Carousel Edit"));
		setUp.children[setUp.children.Count - 1].open = ActionManager.Instance.FitoutCarouselEditAction.Open;
		setUp.children.Add(new MenuTree("Carousel Item"));
		setUp.children[setUp.children.Count - 1].open = ActionManager.Instance.FitoutCarouselItemAction.Open;
		setUp.children.Add(new MenuTree("Performer"));
		setUp.children[setUp.children.Count - 1].open = ActionManager.Instance.FitoutPerformerAction.Open;
		MenuTree book = new MenuTree("Book", Menu)
		{
			children =
			{
				new MenuTree("New")
			}
		};
		book.children[book.children.Count - 1].open = ActionManager.Instance.BookAction.New;
		book.children.Add(new MenuTree("Open"));
		book.children[book.children.Count - 1].open = ActionManager.Instance.BookAction.OpenBook;
		book.children.Add(new MenuTree("Save"));
		book.children[book.children.Count - 1].open = ActionManager.Instance.BookAction.Save;
		book.children.Add(new MenuTree("Save as"));
		book.children[book.children.Count - 1].open = ActionManager.Instance.BookAction.SaveAs;
		book.children.Add(new MenuTree("Export"));
		book.children[book.children.Count - 1].open = ActionManager.Instance.BookAction.Export;
		book.children.Add(new MenuTree("Close"));
		book.children[book.children.Count - 1].open = ActionManager.Instance.BookAction.Close;
		MenuTree chart = new MenuTree("Chart", Menu)
		{
			children =
			{
				new MenuTree("Add")
			}
		};
		chart.children[chart.children.Count - 1].open = ActionManager.Instance.ChartAddAction.Open;
		chart.children.Add(new MenuTree("Chart Edit"));
		chart.children[chart.children.Count - 1].open = ActionManager.Instance.ChartEditAction.Open;
		chart.children.Add(new MenuTree("Categories Edit"));
		chart.children[chart.children.Count - 1].open = ActionManager.Instance.ChartCategoriesAction.Open;
		chart.children.Add(new MenuTree("Points Edit"));
		chart.children[chart.children.Count - 1].open = ActionManager.Instance.ChartPointsAction.Open;
		chart.children.Add(new MenuTree("Show"));
		MenuTree tools = new MenuTree("Tools", Menu)
		{
			children =
			{
				new MenuTree("Format")
			}
		};
		// Format and Timeline share the same open callback; OnMenuVoiceClicked tells them apart by
		// setting TimeLineAction.IsFormat before it runs.
		tools.children[tools.children.Count - 1].open = ActionManager.Instance.TimeLineAction.Open;
		tools.children.Add(new MenuTree("Timeline"));
		tools.children[tools.children.Count - 1].open = ActionManager.Instance.TimeLineAction.Open;
		tools.children.Add(new MenuTree("Spline"));
		tools.children[tools.children.Count - 1].open = ActionManager.Instance.SplineAction.Open;
		tools.children.Add(new MenuTree("Chroma Key"));
		tools.children[tools.children.Count - 1].open = ActionManager.Instance.ChromaKeyAction.Open;
		// Has no open callback; its window is shown by the "Tools" case in OnMenuVoiceClicked.
		tools.children.Add(new MenuTree("Voice Command"));
		tools.children.Add(new MenuTree("Environment Tree"));
		tools.children[tools.children.Count - 1].open = TreeAction.Instance.ShowTree;
		MenuTree settings = new MenuTree("Settings", Menu)
		{
			children =
			{
				new MenuTree("Environment")
			}
		};
		settings.children[settings.children.Count - 1].open = ActionManager.Instance.EnvironmentOptionsAction.Open;
		settings.children.Add(new MenuTree("Chart Option"));
		settings.children[settings.children.Count - 1].open = ActionManager.Instance.ChartOptionsAction.Open;
		// Entries without callbacks here (User Interface, Resolution, Recording, Audio Meter,
		// Shortcuts) either get submenus below or are handled by the switch in OnMenuVoiceClicked.
		settings.children.Add(new MenuTree("User Interface"));
		settings.children.Add(new MenuTree("Resolution"));
		settings.children.Add(new MenuTree("Recording"));
		settings.children.Add(new MenuTree("Audio Meter"));
		settings.children.Add(new MenuTree("Shortcuts"));
		settings.children.Add(new MenuTree("Miscellaneous"));
		settings.children[settings.children.Count - 1].open = ActionManager.Instance.MiscellaneousAction.Open;
		MenuTree help = new MenuTree("Help", Menu);
		help.children.Add(new MenuTree("User Manual"));
		help.children.Add(new MenuTree("About"));
		// Must run after the whole tree is built, because it copies only the current children into
		// the controller.
		Menu.ToController();
		// visual
		List<Constants.SubElement> subNDIResolution = new List<Constants.SubElement>();
		// One checkable entry per FrameRateList label, under Settings/Frame Rate; this submenu
		// lives only in the controller, not in the MenuTree.
		foreach (var i in FrameRateList) subNDIResolution.Add(new Constants.SubElement { id = i, isCheckable = true });
		UIManager.MenuBarController.Add(new List<string> { "Settings", "Frame Rate" }, subNDIResolution.ToArray());
		// Puts the menu into its starting state: book New/Open enabled, the other book entries
		// disabled, and all top-level menus enabled.
		DisableBookVoice();
		Constants.SubElement[] ff = new Constants.SubElement[]
		{
			new Constants.SubElement { id = "Style" },
			new Constants.SubElement { id = "Size"}
		};
		UIManager.MenuBarController.Add(new List<string> { "Settings", "User Interface" }, ff);
		ff = new Constants.SubElement[]
		{
			new Constants.SubElement { id = "Dark", isCheckable = true, isChecked = true },
			new Constants.SubElement { id = "Light", isCheckable = true, isDisabled = true }
		};
		UIManager.MenuBarController.Add(new List<string> { "Settings", "User Interface", "Style" }, ff);
		ff = new Constants.SubElement[]
		{
			new Constants.SubElement { id = "1", isCheckable = true},
			new Constants.SubElement { id = "2", isCheckable = true},
			new Constants.SubElement { id = "3", isCheckable = true},
			new Constants.SubElement { id = "4", isCheckable = true},
			new Constants.SubElement { id = "5", isCheckable = true}
		};
		UIManager.MenuBarController.Add(new List<string> { "Settings", "User Interface", "Size" }, ff);
		// Checks the entry that matches the stored UI size, e.g. UI_Size 3 gives "Settings/User
		// Interface/Size/3".
		UIManager.MenuBarController.EnableIsChecked(string.Format("Settings{0}User Interface{1}Size{2}{3}", '/', '/', '/', IVE_Main.MiscellaneousData.UI_Size));
	}
	/// <summary>
	/// Registers a click handler for each recent path under Environment/Recent, passing each name
	/// through the controller's ReplaceChar so it matches the entry's key. A new event is made on
	/// each call.
	/// </summary>
	public static void UpdateEnvironmentRecent(List<string> list)
	{
		UnityEvent<Constants.SubElement> UIOpenRecent = new UnityEvent<Constants.SubElement>();
		UIOpenRecent.AddListener(OnEnvironmentRecent);
		foreach (var i in list) ActionManager.Instance.MenuBarAction.controller.AddEventOnClick(new List<string> { "Environment", "Recent", ActionManager.Instance.MenuBarAction.controller.ReplaceChar(i) }, UIOpenRecent);
	}
	/// <summary>
	/// Resolves a click to its tree node: path holds the parent menus, e.g. "Book" for id "Save",
	/// so it walks Menu → Book and then looks up "Save". If any step is missing, it returns before
	/// any window is closed or callback run.
	/// </summary>
	static void OnMenuVoiceClicked(Constants.SubElement element)
	{
		var path = element.path.Split('/');
		var subMenu = Menu.children.Find(x => x.voice == path[0]);
		if (subMenu == null) return;
		for (int i = 1; i < path.Length; i++)
		{
			subMenu = subMenu.children.Find(x => x.voice == path[i]);
			if (subMenu == null) return;
		}
		subMenu = subMenu.children.Find(x => x.voice == element.id);
		if (subMenu == null) return;
		// Most cases close all open windows before the node's callback runs below, so the new
		// window opens on a clean state. Entries that only show a side window, such as Voice
		// Command or the Settings dialogs, leave other windows open.
		switch (path[0])
		{
			case "Set Up":
				if (element.id == "Carousel Item")
				{
					// If the carousel item window is already open, the close is skipped, but the
					// open callback below still runs.
					if (ActionManager.Instance.FitoutCarouselItemAction.IsOpen) break;
					ActionManager.Instance.CloseAll();
				}
				else
					ActionManager.Instance.CloseAll();
				break;
			case "Book":
				// Only New and Open close everything; Save, Save as, Export and Close act on the
				// current book with its windows still shown.
				if (element.id == "New" || element.id == "Open")
				{
					ActionManager.Instance.CloseAll();
				}
				break;
			case "Chart":
				if (element.id != "Show") ActionManager.Instance.CloseAll();
				break;
			case "Tools":
				if (element.id == "Format")
				{
					ActionManager.Instance.CloseAll();
					ActionManager.Instance.TimeLineAction.IsFormat = true;
				}
				else if (element.id == "Timeline")
				{
					ActionManager.Instance.CloseAll();
					ActionManager.Instance.TimeLineAction.IsFormat = false;
				}
				else if (element.id == "Spline")
				{
					ActionManager.Instance.CloseAll();
				}
				else if (element.id == "Voice Command")
				{
					// Voice Command has no tree callback, so this window call is the whole effect
					// of the click.
					UIManager.ShowAndInitializeWindow<VoiceCommandController, bool>(false, false);
				}
				break;
			case "Settings":
				if (element.id == "Environment"
					|| element.id == "Chart Option")
					ActionManager.Instance.CloseAll();
				else if (element.id == "Shortcuts")
				{
					UIManager.ShowAndInitializeWindow<ShortcutsController, bool>(false, false);
				}
				else if (element.id == "Resolution")
				{
					UIManager.ShowAndInitializeWindow<ScreenResolutionController, bool>(false, false);
				}
				else if (element.id == "Recording")
				{
					UIManager.ShowAndInitializeWindow<RecordingController, bool>(false, false);
				}
				else if (element.id == "Audio Meter")
				{
					UIManager.ShowAndInitializeWindow<AudioMeterController, bool>(false, false);
				}
				break;
			case "Help":
				if (element.id == "User Manual")
				{
					// Opens the manual by handing the address to the operating system through
					// Process.Start.
					Process.Start("https://manuals.example/user-manual.pdf");
				}
				else if (element.id == "About")
				{
					UIManager.ShowAndInitializeWindow<AboutController, bool>(false, false);
				}
				break;
			default:
				break;
		}
		// Runs after the switch so any CloseAll has already happened; entries without callbacks do
		// nothing here.
		subMenu.open?.Invoke();
		subMenu.openArg?.Invoke(element.id);
	}
	/// <summary>
	/// The clicked entry's id is passed as the environment to open.
	/// </summary>
	static void OnEnvironmentRecent(Constants.SubElement element) => ActionManager.Instance.EnvironmentAction.Open(element.id);
	/// <summary>
	/// State for no open book: only New and Open in Book are enabled, and the other top-level menus
	/// are enabled again. EnableBookVoice applies the exact opposite.
	/// </summary>
	public static void DisableBookVoice()
	{
		UIManager.MenuBarController.DisableVoice(new List<string> { "Book", "Save" });
		UIManager.MenuBarController.DisableVoice(new List<string> { "Book", "Save as" });
		UIManager.MenuBarController.DisableVoice(new List<string> { "Book", "Export" });
		UIManager.MenuBarController.DisableVoice(new List<string> { "Book", "Close" });

		UIManager.MenuBarController.EnableVoice(new List<string> { "Book", "New" });
		UIManager.MenuBarController.EnableVoice(new List<string> { "Book", "Open" });

		UIManager.MenuBarController.EnableVoice(new List<string> { "Environment" });
		UIManager.MenuBarController.EnableVoice(new List<string> { "Set Up" });
		UIManager.MenuBarController.EnableVoice(new List<string> { "Chart" });
		UIManager.MenuBarController.EnableVoice(new List<string> { "Tools" });
		UIManager.MenuBarController.EnableVoice(new List<string> { "Settings" });
	}

	/// <summary>
	/// State while a book is open: the other book actions are enabled, while New/Open and all other
	/// top-level menus are disabled, leaving Book and Help usable.
	/// </summary>
	public static void EnableBookVoice()
	{
		UIManager.MenuBarController.EnableVoice(new List<string> { "Book", "Save" });
		UIManager.MenuBarController.EnableVoice(new List<string> { "Book", "Save as" });
		UIManager.MenuBarController.EnableVoice(new List<string> { "Book", "Export" });
		UIManager.MenuBarController.EnableVoice(new List<string> { "Book", "Close" });

		UIManager.MenuBarController.DisableVoice(new List<string> { "Book", "New" });
		UIManager.MenuBarController.DisableVoice(new List<string> { "Book", "Open" });

		UIManager.MenuBarController.DisableVoice(new List<string> { "Environment" });
		UIManager.MenuBarController.DisableVoice(new List<string> { "Set Up" });
		UIManager.MenuBarController.DisableVoice(new List<string> { "Chart" });
		UIManager.MenuBarController.DisableVoice(new List<string> { "Tools" });
		UIManager.MenuBarController.DisableVoice(new List<string> { "Settings" });
	}
	/// <summary>
	/// Used when no scene is loaded: disables the scene-dependent menus and Settings entries and
	/// hides the toolbar. EnableNoSceneVoice reverses each of these calls.
	/// </summary>
	public static void DisableNoSceneVoice()
	{
		UIManager.MenuBarController.DisableVoice(new List<string> { "Set Up" });
		UIManager.MenuBarController.DisableVoice(new List<string> { "Book" });
		UIManager.MenuBarController.DisableVoice(new List<string> { "Chart" });
		UIManager.MenuBarController.DisableVoice(new List<string> { "Tools" });
		UIManager.MenuBarController.DisableVoice(new List<string> { "Settings", "Environment" });
		UIManager.MenuBarController.DisableVoice(new List<string> { "Settings", "Chart Option" });
		UIManager.MenuBarController.DisableVoice(new List<string> { "Settings", "Shortcuts" });
		UIManager.MenuBarController.DisableVoice(new List<string> { "Settings", "Miscellaneous" });
		UIManager.GetWindowController<ToolbarController>().Visible = false;
	}
	public static void EnableNoSceneVoice()
	{
		UIManager.MenuBarController.EnableVoice(new List<string> { "Set Up" });
		UIManager.MenuBarController.EnableVoice(new List<string> { "Book" });
		UIManager.MenuBarController.EnableVoice(new List<string> { "Chart" });
		UIManager.MenuBarController.EnableVoice(new List<string> { "Tools" });
		UIManager.MenuBarController.EnableVoice(new List<string> { "Settings", "Environment" });
		UIManager.MenuBarController.EnableVoice(new List<string> { "Settings", "Chart Option" });
		UIManager.MenuBarController.EnableVoice(new List<string> { "Settings", "Shortcuts" });
		UIManager.MenuBarController.EnableVoice(new List<string> { "Settings", "Miscellaneous" });
		UIManager.GetWindowController<ToolbarController>().Visible = true;
	}
}
