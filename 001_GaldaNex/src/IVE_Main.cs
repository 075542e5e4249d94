using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using GaldaNex;

public class IVE_Main : MonoBehaviour
{
	public class CoroutineWithData {
		public CoroutineWithData(MonoBehaviour owner, IEnumerator target) {
			this.target = target;
			this.coroutine = owner.StartCoroutine(this.Run());
		}

		private IEnumerator Run() {
			while (this.target.MoveNext()) {
				this.result = this.target.Current;
				yield return this.result;
			}
		}

		public Coroutine coroutine { get; private set; }
		public object result;
		private readonly IEnumerator target;
	}
	public static IVE_Grammar PlayerGrammar { get; protected set; } = null;
	public static PerformerTools PerformerTools { get; protected set; } = null;

	public static string IveSceneManager = "";
	public static string IveConfigDirectory { get; protected set; } = "";

	public static GameObject IVE_ROOT = null;
	public static GaldaNex.Manager manager = new GaldaNex.Manager();
	public static IVE_Gesture IVE_Gesture = null;
	public static BookUtils BookUtils = null;
	public static IVE_Loader IVE_Loader = null;
	public static GameObject Environment = null;
	public static AudioSource EnvironmentAudioSource = null;
	public static Transform SplineObjects = null;
	public static UpdateStats Stats = null;
	public static GameObject EventSystem = null;
	public static ForceRenderRate ForceRenderRate = null;

	public static bool Initialized { get; protected set; } = false;
	public static bool EnvironmentLoaded { get; protected set; } = false;
	public static List<string> ExcludeLiveCamera { get; protected set; } = new List<string>();
	public static MiscellaneousAction.Data MiscellaneousData = new MiscellaneousAction.Data();

	protected static IVE_Main mInstance;

	protected void Awake()
	{
		mInstance = this;

		Application.runInBackground = true;
		Engine.ChangeTitle();
	}

	protected void Start()
	{
		StartCoroutine(Init());
	}

	private void OnApplicationQuit()
	{
		WindowsMessageBox.Close();
	}

	protected bool ComponentLoaded()
	{
		return Engine.HasStarted && BookUtils && BookUtils.HasStarted;
	}

	protected virtual IEnumerator Init()
	{
		var baseXml = "IVE_PLAYER";
#if (UNITY_EDITOR || UNITY_EDITOR_LINUX || UNITY_EDITOR_WIN || UNITY_EDITOR_OSX)
		baseXml = "IVE_EDITOR";
#endif
		yield return StartCoroutine(LoadComponent(baseXml));
		if (Engine.Failed)
		{
			yield break;
		}

		yield return StartCoroutine(InitScenes());
		yield return StartCoroutine(LoadScenes());

		Initialized = true;
	}

	private bool LayerExist(string name)
	{
		var t = LayerMask.NameToLayer(name);
		if (t < 0)
		{
			Engine.ShowError($"Layer {name} must be assigned in Layer Manager.");
			return false;
		}

		return true;
	}

	protected IEnumerator LoadComponent(string baseXml)
	{
		yield return StartCoroutine(Engine.Start(baseXml));
		if (Engine.Failed)
		{
			yield break;
		}

		Engine.canvas.text = $"Loading Components{System.Environment.NewLine}... please wait";

		IVE_ROOT = new GameObject("Interactive Virtual Environment");

		if (LayerExist("IVE_Item") == false)
		{
			yield break;
		}

		if (LayerExist("BelneTec") == false)
		{
			yield break;
		}

		if (LayerExist("IVE_Spline") == false)
		{
			yield break;
		}

		if (TryGetComponent<BookUtils>(out BookUtils) == false)
		{
			Engine.ShowError("Could not find BookUtils component in Main GameObject");
			yield break;
		}
		BookUtils.Init();

		if (TryGetComponent<IVE_Loader>(out IVE_Loader) == false)
		{
			Engine.ShowError("Could not find IVE_Utils component in Main GameObject");
			yield break;
		}

		Environment = GameObject.Find("Environment");
		if (Environment == null)
		{
			Engine.ShowError("Could not find Environment GameObject");
			yield break;
		}

		EnvironmentAudioSource = Environment.GetComponent<AudioSource>();
		if (EnvironmentAudioSource == null)
		{
			Engine.ShowError("Could not find AudioSource component in Environment GameObject");
			yield break;
		}

		EventSystem = GameObject.Find("EventSystem");
		if (EventSystem == null)
		{
			Engine.ShowError("Could not find EventSystem GameObject");
			yield break;
		}

		SplineObjects = Environment.transform.Find("SplineObjects");

		if (SplineObjects == null)
		{
			Engine.ShowError($"Could not find {nameof(SplineObjects)} GameObject");
			yield break;
		}

		Transform stats = transform.Find("Stats");
		if (stats == null)
		{
			Engine.ShowError("Could not find Stats GameObject");
			yield break;
		}

		if (stats.TryGetComponent<UpdateStats>(out Stats) == false)
		{
			Engine.ShowError("Could not find UpdateStats component in Stats GameObject");
			yield break;
		}

		if (stats.TryGetComponent<ForceRenderRate>(out ForceRenderRate) == false)
		{
			Engine.ShowError("Could not find ForceRenderRate component in Stats GameObject");
			yield break;
		}

		if (TryGetComponent<IVE_Gesture>(out IVE_Gesture) == false)
		{
			Engine.ShowError("Could not find IVE_Gesture component in Main GameObject");
			yield break;
		}
		IVE_Gesture.SetAction(Tool.Action.ForeBack);

		PlayerGrammar = GetComponent<IVE_Grammar>();
		if (PlayerGrammar == null)
		{
			Engine.ShowError($"Could not find {nameof(PlayerGrammar)} component in Main GameObject");
			yield break;
		}

		PerformerTools = GetComponent<PerformerTools>();
		if (PerformerTools == null)
		{
			Engine.ShowError($"Could not find {nameof(PerformerTools)} component in Main GameObject");
			yield break;
		}
	}

	protected IEnumerator InitScenes()
	{
		bool Predicate()
		{
			return ComponentLoaded();
		}

		yield return new WaitUntil(Predicate);

		Engine.canvas.text = $"Loading Environment File{System.Environment.NewLine}... please wait";

		bool EnvFileExist = File.Exists(IveSceneManager);
		if (IveSceneManager.Length == 0)
		{
			IveSceneManager = Engine.setting.getStringVal("IveSceneManager");
			EnvFileExist = File.Exists(IveSceneManager);
			if (IveSceneManager.Length > 0 && !EnvFileExist)
			{
				Engine.Message($"Non trovo il file {System.Environment.NewLine}{Path.GetFullPath(IveSceneManager)}");
			}
		}
		if (IveSceneManager.Length > 0 && EnvFileExist)
		{
			CreateConfigDir();
			manager.Load(IveSceneManager);
		}

		Engine.cameraMovement.enabled = false;
	}

	public static string RelativePath(string path)
	{
		var relativeTo = Path.GetDirectoryName(IveSceneManager);
		if (string.IsNullOrEmpty(path))
		{
			return relativeTo;
		}
		return Path.GetRelativePath(relativeTo, path);
	}

	public static void LoadXml(string file)
	{
		mInstance.StartCoroutine(mInstance.Load(file));
	}

	public static IEnumerator LoadXmlCoroutine(string file)
	{
		yield return mInstance.StartCoroutine(mInstance.Load(file));
	}

	protected virtual IEnumerator Load(string file)
	{
		file = file.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

		if (Directory.Exists(Path.GetDirectoryName(file)) == false)
		{
			Engine.Message($"Non trovo la directory {Path.GetDirectoryName(file)} del file {Path.GetFileName(file)}");
			yield break;
		}

		if (File.Exists(file) == false)
		{
			manager.SaveDefault(file);
		}

		EnvironmentLoaded = false;
		IveSceneManager = file;
		CreateConfigDir();
		manager.Load(IveSceneManager);
		yield return StartCoroutine(LoadScenes());
	}

	public IEnumerator LoadScenes()
	{
		global::IVE_Gesture.Gesture.SetKeyCode();

		GetMiscellaneousData();

		foreach (GaldaNex.Scene s in manager.GetScenes())
		{
			// the items look up the scene they are loaded in
			manager.currentScene = manager.GetScenes().IndexOf(s);
			s.Go.transform.SetParent(IVE_ROOT.transform);
			s.Go.SetActive(true);

			// Load movies after carousels
			yield return StartCoroutine(LoadItem(s, false));
			yield return StartCoroutine(LoadItem(s, true));

			// disable Scene
			s.Go.SetActive(false);

			// load Audio Clip
			yield return StartCoroutine(LoadTimeline(s));
		}

		yield return null;

		// the charts are loaded before the timelines bind their events, the first scene current (the one shown next)
		manager.currentScene = 0;
		if (IVE_MainChart.ChartDataManager) yield return StartCoroutine(IVE_MainChart.ChartDataManager.Init());
		manager.Init();
		if (manager.IsValidEnvironment(IveSceneManager))
		{
			BaseMenu.EnableNoSceneVoice();
			UIManager.MenuBarController.SetStatusLabel(Path.GetFullPath(IveSceneManager));
		}
		else
		{
			BaseMenu.DisableNoSceneVoice();
			UIManager.MenuBarController.SetStatusLabel("");
		}

		UIManager.PanelResolution(MiscellaneousData.UI_Size);

		EnvironmentLoaded = true;
	}

	private IEnumerator LoadItem(GaldaNex.Scene s, bool movie)
	{
		if (movie)
		{
			foreach (GaldaNex.Item item in s.object3dList)
			{
				if (item.type == GaldaNex.ItemType.MOVIE || item.type == GaldaNex.ItemType.IMAGE)
				{
					Engine.canvas.text = $"Loading {s.id} - {item.id}{System.Environment.NewLine}... please wait";
					yield return null;
					IVE_Loader.Load(item, s);
				}
			}
		}
		else
		{
			foreach (GaldaNex.Item item in s.object3dList)
			{
				if (item.type != GaldaNex.ItemType.MOVIE && item.type != GaldaNex.ItemType.IMAGE)
				{
					Engine.canvas.text = $"Loading {s.id} - {item.id}{System.Environment.NewLine}... please wait";
					yield return null;
					IVE_Loader.Load(item, s);
				}
			}

			foreach (GaldaNex.Carousel carousel in s.carouselList)
			{
				Engine.canvas.text = $"Loading {s.id} - {carousel.id}{System.Environment.NewLine}... please wait";
				yield return null;
				carousel.WheelCarousel.Load(-1);
				yield return StartCoroutine(IVE_Loader.CheckItemErrors(carousel.itemList));
			}
		}

		yield return StartCoroutine(IVE_Loader.CheckItemErrors(s.object3dList));

		// set item parent
		foreach (GaldaNex.Item item in s.object3dList)
		{
			if (!item.go)
			{
				continue;
			}

			bool setParent = true;
			if (item.movie.IsAppliedOn("Carousels"))
			{
				setParent = false;
			}

			if (setParent)
			{
				item.go.transform.SetParent(s.Object3D.transform);
			}
		}
	}

	// Load all Timeline with AUDIO type from files
	protected IEnumerator LoadTimeline(GaldaNex.Scene s)
	{
		foreach (var tt in s.Timelines)
		{
			foreach (var tr in tt.Tracks)
			{
				if (tr.Type == GaldaNex.TrackType.Audio)
				{
					var file = IVE_Loader.GetPath(tr.Item);
					var cd = new CoroutineWithData(this, IVE_Loader.LoadAudio(file));
					yield return cd.coroutine;
					try
					{
						tr.AudioClip = (AudioClip)cd.result;
					}
					catch
					{
					}
				}
			}
		}
	}

	private void CreateConfigDir()
	{
		var tag = "_Config";
		var dir = Path.GetDirectoryName(IveSceneManager);

		var d = Path.GetFileNameWithoutExtension(IveSceneManager) + tag;

		IveConfigDirectory = Path.Combine(dir, d);
		if (Directory.Exists(IveConfigDirectory) == false)
		{
			(new DirectoryInfo(IveConfigDirectory)).Create();
		}
	}

	public static void CopyConfigDir(string environmentFile)
	{
		var tag = "_Config";
		var dir = Path.GetDirectoryName(environmentFile);
		var d = Path.GetFileNameWithoutExtension(environmentFile) + tag;
		var path = Path.Combine(dir, d);
		CopyDirectory(IveConfigDirectory, path, true);
	}

	// Copy the contents of a directory to another directory
	public static void CopyDirectory(string sourceDir, string destinationDir, bool recursive)
	{
		var dir = new DirectoryInfo(sourceDir);

		if (!dir.Exists)
		{
			throw new DirectoryNotFoundException($"Source directory not found: {dir.FullName}");
		}

		// Get the subdirectories for the specified directory.
		DirectoryInfo[] dirs = dir.GetDirectories();

		// If the destination directory doesn't exist, create it.
		Directory.CreateDirectory(destinationDir);

		// Get the files in the directory and copy them to the new location.
		FileInfo[] files = dir.GetFiles();
		foreach (FileInfo file in files)
		{
			string temppath = Path.Combine(destinationDir, file.Name);
			file.CopyTo(temppath, true);
		}

		// If copying subdirectories, copy them and their contents to new location.
		if (recursive)
		{
			foreach (DirectoryInfo subdir in dirs)
			{
				string temppath = Path.Combine(destinationDir, subdir.Name);
				CopyDirectory(subdir.FullName, temppath, recursive);
			}
		}
	}

	public static void CreateSceneConfigDir(string sceneId)
	{
		if (Directory.Exists(IveConfigDirectory) == false)
		{
			return;
		}

		var d = Path.Combine(IveConfigDirectory, sceneId);
		if (Directory.Exists(d) == false)
		{
			(new DirectoryInfo(d)).Create();
		}
	}

	public static void InitGrammar()
	{
		PlayerGrammar.Init(manager.GetCurrentVoiceCommandFile());
	}

	private void GetMiscellaneousData()
	{
		MiscellaneousData.Read();

		// move sensistiviy
		Engine.cameraMovement.ZoomSpeed = MiscellaneousData.CameraZoomSpeed;
		Engine.cameraMovement.PanSpeed = MiscellaneousData.CameraPanSpeed;
		Engine.cameraMovement.RotateSpeed = MiscellaneousData.CameraRotateSpeed;

		// Logo
		LogoController.Instance.Initialize(MiscellaneousData);

		// List to exclude live camera
		ExcludeLiveCamera = new List<string>(MiscellaneousData.excludedLiveCameras);

		QualitySettings.vSyncCount = MiscellaneousData.VerticalSync ? 1 : 0;
		Time.fixedDeltaTime = MiscellaneousData.FixedTimestep;
	}

	public static void SwitchCarouselConfig()
	{
		if (IVE_Gesture.carousel == null)
		{
			return;
		}
		IVE_Gesture.carousel.SwitchConfig();
		SetCarouselConfig(IVE_Gesture.carousel.GetConfig());
	}

	public static void SetCarouselConfig(int index)
	{
		if (IVE_Gesture.carousel == null)
		{
			return;
		}

		GaldaNex.Carousel c = manager.GetCurrentCarousel();
		c.SetCurrentConfig(index);
		GaldaNex.CarouselConfig config = c.GetCurrentConfig();

		InfiniteWheel.Carousel w = manager.GetCurrentWheelCarousel();
		w.Set(config);
	}

	protected void CarouselDetach()
	{
		InfiniteWheel.Carousel c = manager.GetCurrentWheelCarousel();
		if (c == null)
		{
			return;
		}

		GaldaNex.Item item = c.GetSelectedItem();
		StartCoroutine(OnAnimationEnd(item));
	}

	private IEnumerator OnAnimationEnd(GaldaNex.Item item)
	{
		IVE_Animation animation = item.go.GetComponent<IVE_Animation>();

		bool Waiting()
		{
			return animation.Playing;
		}

		yield return new WaitUntil(Waiting);

		bool Playing()
		{
			return animation.Playing;
		}

		yield return new WaitWhile(Playing);

		foreach (GaldaNex.Item i in manager.GetCurrentScene().object3dList)
		{
			if (i.type == GaldaNex.ItemType.MOVIE && i.movie.objectToApplyRoot == item.go)
			{
				i.go.GetComponent<IVE_Movie>().Play();
				yield break;
			}
		}

		switch (item.type)
		{
			case GaldaNex.ItemType.BOOK:
				IVE_BookPro book = BookUtils.GetBook(item.go);
				if (book != null)
				{
					book.interactable = true;
				}
				break;

			case GaldaNex.ItemType.MOVIE:
				item.go.GetComponent<IVE_Movie>().Play();
				break;

			case GaldaNex.ItemType.DATABASE:
				Animation animation2 = item.go.GetComponent<Animation>();
				if (animation2)
				{
					animation2.Play();
				}
				break;

			case GaldaNex.ItemType.VIDEO:
				break;

			case GaldaNex.ItemType.NDI:
				break;

			case GaldaNex.ItemType.URL:
				break;
		}
	}

	protected void CarouselAttach()
	{
		InfiniteWheel.Carousel c = manager.GetCurrentWheelCarousel();
		if (c == null)
		{
			return;
		}

		GaldaNex.Item item = c.GetSelectedItem();
		if (item == null)
		{
			return;
		}

		BookUtils.ClearOverlayTexture(item.go);
		foreach (GaldaNex.Item i in manager.GetCurrentScene().object3dList)
		{
			if (i.type == GaldaNex.ItemType.MOVIE && i.movie.playOnAwake == false && i.movie.objectToApplyRoot == item.go)
			{
				i.go.GetComponent<IVE_Movie>().Stop();
				return;
			}
		}

		switch (item.type)
		{
			case GaldaNex.ItemType.BOOK:
				IVE_BookPro book = BookUtils.GetBook(item.go);
				if (book != null)
				{
					book.Reset();
					book.interactable = false;
				}
				break;

			case GaldaNex.ItemType.MOVIE:
				item.go.GetComponent<IVE_Movie>().Pause();
				break;

			case GaldaNex.ItemType.DATABASE:
				Animation animation2 = item.go.GetComponent<Animation>();
				if (animation2)
				{
					animation2.Stop();
				}
				break;

			case GaldaNex.ItemType.VIDEO:
				break;

			case GaldaNex.ItemType.NDI:
				break;

			case GaldaNex.ItemType.URL:
				break;
		}
	}

	public static IEnumerator UpdateAllCarouselCollider()
	{
		foreach (var scene in manager.Scenes)
		{
			if (scene.Go)
			{
				var sceneActive = scene.Go.activeSelf;
				scene.Go.SetActive(true);

				yield return new WaitForFixedUpdate();

				foreach (var carousel in scene.carouselList)
				{
					var carouselActive = carousel.go.activeSelf;
					carousel.go.SetActive(true);

					yield return new WaitForFixedUpdate();

					yield return mInstance.StartCoroutine(UpdateCarouselCollider(carousel));
					carousel.go.SetActive(carouselActive);
				}

				scene.Go.SetActive(sceneActive);
			}
		}
	}

	public static IEnumerator UpdateCarouselCollider(GaldaNex.Carousel carousel)
	{
		foreach (var item in carousel.itemList)
		{
			yield return mInstance.StartCoroutine(UpdateItemCollider(carousel, item));
		}
	}

	public static IEnumerator UpdateItemCollider(GaldaNex.Carousel carousel, GaldaNex.Item item)
	{
		carousel.WheelCarousel.Controller.enabled = false;

		yield return mInstance.StartCoroutine(Engine.GetIdentityColliderSize(item, false));

		carousel.WheelCarousel.Controller.enabled = true;
	}

	protected void Keyboard(params object[] objs)
	{
		Interazione((string)objs[0]);
	}

	protected void Carousel(params object[] objs)
	{
		Interazione((string)objs[0]);
	}

	protected virtual void Interazione(string key)
	{
		if (Initialized == false)
		{
			return;
		}

		var id = key.ToUpper();
		switch (id)
		{
			case "S": // SCENE
				manager.SwitchScene();
				break;

			case "V": // VIEW
				manager.SwitchView();
				break;

			case "C": // CAROUSEL
			{
				manager.GetCurrentScene().NextCarousel(true);
			}
			break;

			case "M": // MENU
				ShowMenu(!UIManager.MenuBarController.Visible);
				break;

			case "F": // FRAME RATE
				LiveFrameRateController.Instance.SwitchMode();
				break;

			case "DETACH":
				CarouselDetach();
				break;

			case "ATTACH":
				CarouselAttach();
				break;
		}
	}

	public static void ShowMenu(bool mode)
	{
		UIManager.MenuBarController.Visible = mode;
		UIManager.GetWindowController<ToolbarController>().Visible = mode;
	}

	public static void Click(GameObject go)
	{
		if (go == null)
		{
			return;
		}
		IVE_Interaction i = new IVE_Interaction();
		i.SetAction(Tool.Action.ForeBack);
		i.SetSelectedItem(go);
		i.PerformAction(true);
	}
}
