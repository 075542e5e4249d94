/*
 * Turns scene items of several kinds into Unity GameObjects: 3D database content, images, movies,
 * video capture devices, NDI streams and books. Load picks a creator by item type. Most creators
 * clear the previous error, check the path or source, instantiate a Resources prefab or DbContent,
 * put it on the "IVE_Item" layer, link its IVE_Item and InfiniteWheelItem components to the item,
 * set Ratio and the overlay texture, then Place it. Failures are not thrown; Error writes them to
 * item.error and ErrorMsg. CheckItemErrors later drops those items through RemoveObject, which
 * also unlinks them from the carousel or scene lists. 3D content of type "Scene" goes through
 * CheckComponents, which adopts its lighting, cameras and post-processing for the scene or
 * disables them.
 */
using InfiniteWheel;
using IVE_PostProcess;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using PelneRix;

public class IVE_Loader : MonoBehaviour
{
	/// <summary>
	/// Holds only the most recent error from this loader, because most creators reset it to empty
	/// before each attempt.
	/// </summary>
	public string ErrorMsg { get; protected set; } = "";
	/// <summary>
	/// When false, errors are still stored on the item and in ErrorMsg, but nothing is written to
	/// the Unity console.
	/// </summary>
	public bool ShowError = true;
	public bool HasLoaded = false;

	/// <summary>
	/// The stored text is msg, a newline, then the item's description, while only msg is logged. A
	/// non-empty item.error is the signal CheckItemErrors uses to discard the item.
	/// </summary>
	public void Error(string msg, GaldaNex.Item item)
	{
		item.error = ErrorMsg = (msg + Environment.NewLine + item.Description());
		if (ShowError)
			Debug.LogError(msg);
	}

	/// <summary>
	/// Failed items are first collected and removed after the loop, because removing from list
	/// while foreach enumerates it would throw. A movie without an error pauses the coroutine until
	/// its player reports either an error or a finished prepare.
	/// </summary>
	public IEnumerator CheckItemErrors(List<GaldaNex.Item> list)
	{
		List<GaldaNex.Item> toBeRemoved = new();
		foreach (var item in list)
		{
			if (item.error.Length > 0)
			{
				toBeRemoved.Add(item);
				continue;
			}

			if (item.type == GaldaNex.ItemType.MOVIE && item.go != null)
			{
				var fmp = item.go.GetComponent<IVE_Movie>();
				yield return new WaitUntil(() => { return fmp.HasError || fmp.Prepared; });
			}
		}

		// Each pass destroys the item's GameObject, removes it from the caller's list and shows
		// its stored error. Index 0 is read before RemoveAt, so all three steps act on the same
		// item.
		while (toBeRemoved.Count > 0)
		{
			RemoveObject(toBeRemoved[0]);
			list.Remove(toBeRemoved[0]);
			Engine.ShowError(toBeRemoved[0].error);
			toBeRemoved.RemoveAt(0);
		}
	}

	/// <summary>
	/// Unlinks the item from its parent collection, then destroys its GameObject. With saveXml the
	/// change is also written to the manager's XML and saved; otherwise only in-memory state
	/// changes. A parentType other than CAROUSEL or OBJECT3D only destroys the GameObject.
	/// </summary>
	public void RemoveObject(GaldaNex.Item item, bool saveXml = false)
	{
		switch (item.parentType)
		{
			case GaldaNex.ParentType.CAROUSEL:
				var carousel = IVE_Main.manager.GetCurrentCarousel();
				if (carousel != null)
				{
					// Items after the removed one move down one index so the wheel indices stay
					// contiguous: removing index 2 from 0..4 turns 3 and 4 into 2 and 3.
					foreach (var i in carousel.itemList)
					{
						if (item.carouselControllerIndex < i.carouselControllerIndex)
							i.carouselControllerIndex -= 1;
					}

					carousel.WheelCarousel.RemoveItem(item.id);

					carousel.itemList.Remove(item);
					// Selection falls back to the first remaining item, or -1 when the carousel is
					// now empty.
					carousel.editedItemIndex = carousel.itemList.Count > 0 ? 0 : -1;
					// If the removed item was the current config's starting item, the start moves
					// to the previous index, clamped at 0. Removing starting item 3 sets it to 2;
					// removing starting item 0 leaves it at 0.
					if (carousel.configList[carousel.currentConfig].startingItem == item.carouselControllerIndex)
					{
						carousel.configList[carousel.currentConfig].startingItem--;
						if (carousel.configList[carousel.currentConfig].startingItem < 0)
							carousel.configList[carousel.currentConfig].startingItem = 0;
					}

					if (saveXml)
					{
						// The whole carousel element is replaced by one regenerated from the
						// in-memory carousel, so the renumbered indices are what gets saved.
						IVE_Main.manager.GetCurrentSceneCarouselElement().ReplaceWith(carousel.GetElement());
						IVE_Main.manager.Save();
					}
				}
				break;

			case GaldaNex.ParentType.OBJECT3D:
				var scene = IVE_Main.manager.GetCurrentScene();
				// The lookup is by id. A missing item only produces a message, and the animation
				// and activable cleanup below still runs.
				var index = scene.object3dList.FindIndex(x => x.id == item.id);
				if (index < 0)
					Engine.Message(string.Format("Non trovo l'item {0} di tipo {1} all'interno della scena {2}", item.id, item.parentType, scene.id));
				else
					scene.object3dList.RemoveAt(index);
				IVE_Main.manager.RemoveAnimation(scene, item);
				IVE_Main.manager.RemoveActivable(scene, item);
				scene.editedItemIndex = -1;

				if (saveXml)
				{
					IVE_Main.manager.GetCurrentSceneItemElement(item.id).Remove();
					IVE_Main.manager.Save();
				}
				break;
		}
		DestroyImmediate(item.go);
	}

	/// <summary>
	/// scene defaults to the current scene and is used only by the DATABASE, IMAGE and MOVIE
	/// creators. NONE and URL are recorded as errors; any other type does nothing.
	/// </summary>
	public void Load(GaldaNex.Item item, GaldaNex.Scene scene = null)
	{
		if (scene == null)
			scene = IVE_Main.manager.GetCurrentScene();
		switch (item.type)
		{
			case GaldaNex.ItemType.DATABASE:
				CreateObject3d(item, scene);
				break;
			case GaldaNex.ItemType.IMAGE:
				CreateImageOnQuad(item, scene);
				break;
			case GaldaNex.ItemType.MOVIE:
				CreateMovieOnQuad(item, scene);
				break;
			case GaldaNex.ItemType.VIDEO:
				CreateVideoCanvas(item);
				break;
			case GaldaNex.ItemType.NDI:
				CreateNdiOnQuad(item);
				break;
			case GaldaNex.ItemType.BOOK:
				LoadBook(item);
				break;
			case GaldaNex.ItemType.NONE:
				Error("Item type could not be NONE", item);
				break;
			case GaldaNex.ItemType.URL:
				Error("Type URL not yet implemented", item);
				break;
		}
	}

	/// <summary>
	/// Reuses item.go when it is already set, otherwise instantiates a book by id through
	/// BookUtils. Each failure records an error and returns null. If the object is not a book, or
	/// its file will not load, the instance is destroyed through BookUtils. Unlike the other
	/// creators, this one does not clear item.error first.
	/// </summary>
	public IVE_BookPro LoadBook(GaldaNex.Item item, bool fromResouces = false)
	{
		if (!IVE_Main.BookUtils)
		{
			Error("Could not find BookUtils while loading file" + Environment.NewLine + Path.GetFullPath(item.path), item);
			return null;
		}

		if (item.go == null)
			item.go = IVE_Main.BookUtils.InstantiateBook(item.id);

		if (item.go == null)
		{
			Error("Could not Instantiate book while loading file" + Environment.NewLine + Path.GetFullPath(item.path), item);
			return null;
		}

		// Placement and component wiring happen before the book content is checked, so the
		// instantiated book must already carry IVE_Item, InfiniteWheelItem and IVE_Animation.
		item.Place();
		item.go.layer = LayerMask.NameToLayer("IVE_Item");
		item.type = GaldaNex.ItemType.BOOK;
		item.go.GetComponent<IVE_Item>().Item = item;
		item.go.GetComponent<InfiniteWheelItem>().itemIve = item;
		item.go.GetComponent<IVE_Animation>().foreSizeMod = IVE_Animation.ForeSizeMode.Overall;

		var book = IVE_Main.BookUtils.GetBook(item.go);
		if (book == null)
		{
			Error("File " + item.path + " isn't a Book", item);
			IVE_Main.BookUtils.DestroyBook(item.go);
			return null;
		}
		if (!IVE_Main.BookUtils.LoadBook(GetPath(item), book, fromResouces))
		{
			Error("Could not load Book file" + Environment.NewLine + Path.GetFullPath(item.path), item);
			IVE_Main.BookUtils.DestroyBook(item.go);
			return null;
		}

		// The item's ratio comes from the loaded book's scale and is then applied as the local
		// scale.
		item.Ratio = book.scale;
		item.SetLocalScale();

		return book;
	}

	/// <summary>
	/// Loads content through DbContent using the resolved path and the item id. Every mesh child,
	/// including inactive ones, is moved to the IVE_Item layer and gets a collider if it has none.
	/// </summary>
	void CreateObject3d(GaldaNex.Item item, GaldaNex.Scene scene)
	{
		item.error = ErrorMsg = "";
		DbContent content = new(GetPath(item), item.id);
		content.Load();
		if (content.go == null)
		{
			Error("Could not find Object3d file " + item.path, item);
			return;
		}

		item.type = GaldaNex.ItemType.DATABASE;
		item.InitGo(content.go);
		item.Place();

		SetLayerAllChildren(content.go.transform, LayerMask.NameToLayer("IVE_Item"));
		SetColliderAllChildren(content.go.transform);

		// IVE_Item is added to the root. Carousel items also get IVE_Animation, an
		// InfiniteWheelItem, and a child "itemCollider" whose InfiniteWheelCollider is linked to
		// the wheel item in both directions.
		var comp = content.go.AddComponent<IVE_Item>();
		comp.Item = item;
		if (item.parentType == GaldaNex.ParentType.CAROUSEL)
		{
			content.go.AddComponent<IVE_Animation>().foreSizeMod = IVE_Animation.ForeSizeMode.Overall;

			var itemWheel = content.go.AddComponent<InfiniteWheelItem>();
			GameObject itemCollider = new() { name = "itemCollider" };
			var colliderItem = itemCollider.AddComponent<InfiniteWheelCollider>();
			colliderItem.ruletaItem = itemWheel;
			itemWheel.itemCollider = colliderItem;
			itemWheel.itemBody = content.go;
			itemWheel.itemIve = item;

			itemCollider.transform.SetParent(content.go.transform);
		}
		else
		{
			// An IVE_AnimatorManager is added to the root only when the hierarchy contains an
			// Animation or Animator and has no manager yet.
			if (content.go.GetComponentsInChildren<Animation>().Count() > 0 || content.go.GetComponentsInChildren<Animator>().Count() > 0)
				if (content.go.GetComponentsInChildren<IVE_AnimatorManager>().Count() == 0)
					content.go.AddComponent<IVE_AnimatorManager>();

			// For non-Scene content with no collider on the root, the root's IVE_Item is copied
			// onto the first child that has a collider, so that object also carries the item
			// reference.
			if (content.type != "Scene")
				if (!content.go.TryGetComponent<Collider>(out _))
				{
					Collider c = content.go.GetComponentInChildren<Collider>();
					if (c != null)
						CopyComponent(comp, c.gameObject);
				}
		}

		// Scene content goes to CheckComponents, which may adopt its camera, lighting and
		// post-processing. Other content just has those components and its audio listeners
		// disabled.
		if (content.type == "Scene")
			CheckComponents(content, scene);
		else
			Disable(content.go);
	}

	/// <summary>
	/// Adds a component of the original's runtime type and copies field values by reflection.
	/// Type.GetFields() returns public fields only, so properties and non-public fields are not
	/// copied.
	/// </summary>
	T CopyComponent<T>(T original, GameObject destination) where T : Component
	{
		System.Type type = original.GetType();
		Component copy = destination.AddComponent(type);
		FieldInfo[] fields = type.GetFields();
		foreach (FieldInfo field in fields)
			field.SetValue(copy, field.GetValue(original));

		return copy as T;
	}

	void CheckComponents(DbContent content, GaldaNex.Scene scene)
	{
		var cam = content.go.GetComponentsInChildren<Camera>();
		var ppLayer = content.go.GetComponentsInChildren<PostProcessLayer>();
		var ppVolume = content.go.GetComponentsInChildren<PostProcessVolume>();

		// The content is registered with the scene environment in both branches below.
		scene.environment.DbContents.Add(content);

		// When the environment is already loaded, the user answers a Yes/No prompt for the
		// lighting and for each camera, PostProcessLayer and PostProcessVolume found. Any Yes
		// triggers a save and re-init of the environment at the end. Every found component is
		// disabled whatever the answer, because only its settings are copied.
		if (IVE_Main.EnvironmentLoaded)
		{
			bool initEnvironment = false;

			if (WindowsMessageBox.Request("L'item " + content.id + " contiene impostazioni di Rendering Light." + Environment.NewLine + "Vuoi farle diventare quelli della scena " + scene.id + " (Si) o lasciare tali impostazioni inalterate (No)?", "Richiesta") == DialogResult.Yes)
			{
				content.LoadLighting();
				scene.environment.RenderingLightId = content.id;
				initEnvironment = true;
			}

			foreach (var i in cam)
			{
				if (WindowsMessageBox.Request("L'item " + content.id + " contiene una Camera." + Environment.NewLine + "Vuoi farla diventare quella attiva?", "Richiesta") == DialogResult.Yes)
				{
					scene.environment.SetFromCamera(i);
					// The hierarchy path stored here is what the other branch compares against
					// later to pick the same camera again.
					scene.environment.CameraPath = Shared.GetGameObjectPath(i.gameObject);
					SaveCamera(scene, i, content.go.name, true);
					scene.environment.ResetCamera(true);
					initEnvironment = true;
				}
				i.enabled = false;
			}

			foreach (var i in ppLayer)
			{
				if (WindowsMessageBox.Request("L'item " + content.id + " contiene un PostProcessLayer." + Environment.NewLine + "Vuoi farlo diventare quello attivo?", "Richiesta") == DialogResult.Yes)
				{
					scene.environment.PostProcess.Layer.CopyFrom(i);
					scene.environment.PostProcess.Layer.Enabled = Engine.postProcessLayer.enabled = true;
					scene.environment.PostProcess.LayerPath = Shared.GetGameObjectPath(i.gameObject);
					initEnvironment = true;
				}
				i.enabled = false;
			}

			foreach (var i in ppVolume)
			{
				if (WindowsMessageBox.Request("L'item " + content.id + " contiene un PostProcessVolume." + Environment.NewLine + "Vuoi farlo diventare quello attivo?", "Richiesta") == DialogResult.Yes)
				{
					scene.environment.PostProcess.Profile.CopyFrom(i.profile);
					scene.environment.PostProcess.VolumePath = Shared.GetGameObjectPath(i.gameObject);
					initEnvironment = true;
				}
				i.enabled = false;
			}

			if (initEnvironment)
			{
				scene.SaveEnvironment();
				scene.environment.Init();
			}
		}
		else
		{
			if (scene.environment.RenderingLightId == content.id)
			{
				content.LoadLighting();
				scene.environment.GetRenderLight(content.id);
			}

			foreach (var i in cam)
			{
				if (scene.environment.CameraPath == Shared.GetGameObjectPath(i.gameObject))
				{
					scene.environment.SetFromCamera(i);
					SaveCamera(scene, i, content.go.name, false);
				}
				i.enabled = false;
			}

			foreach (var i in ppLayer)
				i.enabled = false;

			foreach (var i in ppVolume)
				i.enabled = false;
		}
		// Audio listeners inside the content are disabled in both branches.
		DisableAudioListener(content.go);
	}

	/// <summary>
	/// Finds the view named viewId, or creates it under scene.Views, then copies the camera
	/// settings into it. A new view is registered with the manager and causes a save. With
	/// askForFirstView, a view that is not at index 0 triggers a prompt; Yes makes it the first
	/// view. Save runs at most once, at the end.
	/// </summary>
	public void SaveCamera(GaldaNex.Scene scene, Camera camera, string viewId, bool askForFirstView)
	{
		bool save = false;
		bool added = false;
		GaldaNex.View view = scene.viewList.Find(x => x.id == viewId);
		if (view == null)
		{
			view = new(viewId, scene.Views.transform);
			added = save = true;
		}
		view.camera.SetFrom(camera);
		if (added)
			IVE_Main.manager.AddView(scene, view);

		if (askForFirstView && scene.viewList.FindIndex(x => x.id == viewId) != 0)
		{
			if (WindowsMessageBox.Request("Vuoi che la vista " + viewId + " diventi la vista principale?", "Richiesta") == DialogResult.Yes)
			{
				save = true;
				IVE_Main.manager.SetAsFirstView(scene, viewId);
			}
		}

		if (save)
			IVE_Main.manager.Save();
	}

	void Disable(GameObject go)
	{
		foreach (var i in go.GetComponentsInChildren<Camera>())
			i.enabled = false;

		foreach (var i in go.GetComponentsInChildren<PostProcessLayer>())
			i.enabled = false;

		foreach (var i in go.GetComponentsInChildren<PostProcessVolume>())
			i.enabled = false;

		DisableAudioListener(go);
	}

	void DisableAudioListener(GameObject go)
	{
		foreach (var i in go.GetComponentsInChildren<AudioListener>())
			i.enabled = false;
	}

	/// <summary>
	/// Shared check for movie items. An absolute http or https URL is passed through unchanged as
	/// file. Anything else is resolved with GetPath and must exist with mime family "video".
	/// renderer is returned as null on every path.
	/// </summary>
	bool CreateMovie(GaldaNex.Item item, out string file, out GameObject prefab, out Renderer renderer)
	{
		item.error = ErrorMsg = "";
		file = item.path;
		prefab = null;
		renderer = null;

		if (!Uri.TryCreate(file, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
		{
			file = Path.GetFullPath(GetPath(item));
			if (!File.Exists(file))
			{
				Error("Could not find Movie file " + item.path, item);
				return false;
			}

			string mime = MimeTypeMap.GetMimeFamily(file);
			if (mime != "video")
			{
				Error("File " + item.path + " isn't Movie but " + mime, item);
				return false;
			}
		}

		prefab = Instantiate(Resources.Load("MovieOnQuad", typeof(GameObject))) as GameObject;
		if (prefab == null)
		{
			Error("Could not find MovieOnQuad prefab", item);
			return false;
		}

		item.type = GaldaNex.ItemType.MOVIE;

		return true;
	}

	/// <summary>
	/// After wiring the prefab, this hands the file or URL to IVE_Movie and asks item.movie whether
	/// the movie is applied to a scene object. The coroutine then waits for preparation.
	/// </summary>
	public void CreateMovieOnQuad(GaldaNex.Item item, GaldaNex.Scene scene)
	{
		if (!CreateMovie(item, out var file, out var prefab, out Renderer renderer))
			return;

		item.InitGo(prefab);
		item.Place();
		var compItem = item.go.GetComponent<IVE_Item>();
		compItem.Item = item;
		item.go.GetComponent<InfiniteWheelItem>().itemIve = item;

		prefab.layer = LayerMask.NameToLayer("IVE_Item");

		if (prefab.TryGetComponent(out IVE_Movie fmp))
		{
			fmp.SetItem(compItem.Item);
			fmp.SetUrl(file);
		}

		var applyOnObject = item.movie.CreateMovieOnObject(scene, fmp);

		StartCoroutine(WaitForPrepared(fmp, item.movie, applyOnObject));
	}

	/// <summary>
	/// Waits only for Prepared; movie.Reset runs only when the movie is applied on an object.
	/// </summary>
	IEnumerator WaitForPrepared(IVE_Movie fmp, GaldaNex.Movie movie, bool applyOnObject)
	{
		yield return new WaitUntil(() => { return fmp.Prepared; });

		if (applyOnObject)
			movie.Reset();
	}

	/// <summary>
	/// item.path is used as the NDI source name, not as a file path. The ratio is fixed at 16:9.
	/// </summary>
	void CreateNdiOnQuad(GaldaNex.Item item)
	{
		item.error = ErrorMsg = "";
		GameObject prefab = Instantiate(Resources.Load("NdiOnQuad", typeof(GameObject))) as GameObject;
		if (prefab == null)
		{
			Error("Could not Instantiate NdiOnQuad as GameObject", item);
			return;
		}

		item.type = GaldaNex.ItemType.NDI;

		prefab.layer = LayerMask.NameToLayer("IVE_Item");
		prefab.GetComponent<IVE_Item>().Item = item;
		prefab.GetComponent<InfiniteWheelItem>().itemIve = item;
		prefab.GetComponent<Klak.Ndi.NdiReceiver>().ndiName = item.path;

		item.InitGo(prefab);
		// 16/9 is about 1.778, so the overlay texture is 356 by 200 (355.6 rounded).
		var ratio = 16f / 9f;
		item.Ratio = new Vector3(ratio, 1f, 1f);
		CreateOverlayTexture(prefab, ratio);
		item.Place();
	}

	/// <summary>
	/// item.path must parse as an integer device index, such as "0". If Init fails, the prefab is
	/// destroyed and the device's Result becomes the error. The GameObject is attached and placed
	/// only when Initialized is true.
	/// </summary>
	void CreateVideoCanvas(GaldaNex.Item item)
	{
		item.error = ErrorMsg = "";
		if (!int.TryParse(item.path, out int index))
		{
			Error("Could not get VideoCanvas device index from " + item.path, item);
			return;
		}

		var prefab = Instantiate(Resources.Load("VideoCanvas", typeof(GameObject))) as GameObject;
		if (prefab == null)
		{
			Error("Could not Instantiate VideoCanvas as GameObject", item);
			return;
		}

		item.type = GaldaNex.ItemType.VIDEO;

		prefab.layer = LayerMask.NameToLayer("IVE_Item");
		prefab.GetComponent<IVE_Item>().Item = item;
		prefab.GetComponent<InfiniteWheelItem>().itemIve = item;

		var ive_video = prefab.GetComponent<IVE_Video>();
		if (!ive_video.Init(index))
		{
			Error(ive_video.Result, item);
			Destroy(prefab);
			return;
		}

		if (ive_video.Initialized)
		{
			item.InitGo(prefab);
			// A 1920x1080 device gives a ratio of about 1.778. A height of 0 falls back to 1.
			var ratio = ive_video.Device.CurrentHeight == 0 ? 1f : (float)ive_video.Device.CurrentWidth / (float)ive_video.Device.CurrentHeight;
			item.Ratio = new Vector3(ratio, 1f, 1f);
			CreateOverlayTexture(prefab, ratio);
			item.Place();
		}
	}

	/// <summary>
	/// The file must exist, have mime family "image" and decode to a texture before any prefab is
	/// instantiated.
	/// </summary>
	public void CreateImageOnQuad(GaldaNex.Item item, GaldaNex.Scene scene)
	{
		item.error = ErrorMsg = "";
		var filePath = GetPath(item);
		if (!File.Exists(filePath))
		{
			Error("Could not find Image file " + item.path, item);
			return;
		}

		string mime = MimeTypeMap.GetMimeFamily(filePath);
		if (mime != "image")
		{
			Error("File " + item.path + " isn't Image but " + mime, item);
			return;
		}

		var image = LoadImage(filePath);
		if (image == null)
		{
			Error("Could not find Image file " + item.path, item);
			return;
		}

		var prefab = Instantiate(Resources.Load("ImageOnQuad", typeof(GameObject))) as GameObject;
		if (prefab == null)
		{
			Error("Could not Instantiate ImageOnQuad as GameObject", item);
			return;
		}

		item.type = GaldaNex.ItemType.IMAGE;

		item.InitGo(prefab);

		prefab.layer = LayerMask.NameToLayer("IVE_Item");
		prefab.GetComponent<IVE_Item>().Item = item;
		prefab.GetComponent<InfiniteWheelItem>().itemIve = item;
		prefab.GetComponent<Renderer>().material.mainTexture = image;

		// An 800x600 image gives a ratio of 1.333 and an overlay texture of 267 by 200.
		var ratio = image.height == 0 ? 1f : (float)image.width / (float)image.height;
		item.Ratio = new Vector3(ratio, 1f, 1f);
		CreateOverlayTexture(prefab, ratio);
		item.Place();

		// With the environment loaded, the image object is created from the file path and linked
		// to the new prefab. During scene loading it is created from the item id instead.
		if (IVE_Main.EnvironmentLoaded)
		{
			item.image.CreateImageOnObject(scene, item.path);
			item.image.SetIveItem(prefab);
		}
		else
			item.image.CreateImageOnObject(scene, item.id);

		if (item.image.applyOnObject)
			item.image.ApplyOnObject();
	}

	/// <summary>
	/// The path is resolved again through GetPath. The 2x2 texture is a placeholder, and
	/// Texture2D.LoadImage replaces its size with that of the decoded file. Returns null only when
	/// the file is missing.
	/// </summary>
	public Texture2D LoadImage(string filePath)
	{
		Texture2D tex = null;
		filePath = GetPath(filePath);
		if (File.Exists(filePath))
		{
			byte[] fileData = File.ReadAllBytes(filePath);
			tex = new Texture2D(2, 2);
			tex.LoadImage(fileData);
		}
		return tex;
	}

	/// <summary>
	/// Coroutine whose last yielded element is the AudioClip on success, so a caller must iterate
	/// it to receive the clip. Extension matching is case-sensitive, so ".WAV" is rejected. Every
	/// failure is shown through Engine.ShowError and ends without a clip.
	/// </summary>
	public IEnumerator LoadAudio(string fileName)
	{
		string file = Path.GetFullPath(fileName);
		if (!File.Exists(file))
		{
			Engine.ShowError("Non trovo il file " + file);
			yield break;
		}

		if (MimeTypeMap.GetMimeFamily(file) != "audio")
		{
			Engine.ShowError("Il file " + file + " non e' un audio ");
			yield break;
		}

		AudioType audioType = AudioType.UNKNOWN;
		switch (Path.GetExtension(file))
		{
			case ".aif":
				audioType = AudioType.AIFF;
				break;
			case ".wav":
				audioType = AudioType.WAV;
				break;
			case ".mp3":
				audioType = AudioType.MPEG;
				break;
			case ".ogg":
				audioType = AudioType.OGGVORBIS;
				break;
		}
		if (audioType == AudioType.UNKNOWN)
		{
			Engine.ShowError("Possono essere importati solo file con estenzione .aif, .wav, .mp3, o .ogg" + Environment.NewLine + "Il file in esame e': " + file);
			yield break;
		}

		using var AudioFiles = UnityWebRequestMultimedia.GetAudioClip("file:///" + file, audioType);
		yield return AudioFiles.SendWebRequest();

		if (AudioFiles.result == UnityWebRequest.Result.Success)
			yield return DownloadHandlerAudioClip.GetContent(AudioFiles);
		else
			Engine.ShowError("Errore di caricamento del " + file + Environment.NewLine + AudioFiles.error);
	}

	/// <summary>
	/// Builds a temporary item with id set to the file name without its extension. Returns the
	/// player, or null when creation failed; the item is not added to any scene list here.
	/// </summary>
	public IVE_Movie LoadMovie(string fileName)
	{
		GaldaNex.Item item = new()
		{
			id = Path.GetFileNameWithoutExtension(fileName),
			path = fileName,
			type = GaldaNex.ItemType.MOVIE
		};
		CreateMovieOnQuad(item, IVE_Main.manager.GetCurrentScene());
		if (item.go)
			return item.go.GetComponent<IVE_Movie>();
		else
			return null;
	}

	/// <summary>
	/// Looks for a child named "Overlay" that has a RawImage and returns null if either is missing.
	/// For a positive ratio it assigns a blank BookUtils texture of ratio*200 by 200 pixels.
	/// </summary>
	public Texture CreateOverlayTexture(GameObject go, float ratio)
	{
		var overlay = go.transform.Find("Overlay");
		if (overlay == null)
			return null;

		RawImage rawImage = overlay.GetComponent<RawImage>();
		if (rawImage == null)
			return null;

		if (ratio > 0)
			rawImage.texture = IVE_Main.BookUtils.GetVoidTexture(Mathf.RoundToInt(ratio * 200), 200);
		else
			rawImage.texture = IVE_Main.BookUtils.GetVoidTexture(Mathf.RoundToInt(ratio * 300), 300);

		return rawImage.texture;
	}

	/// <summary>
	/// Resolves the path with Path.GetFullPath only, not GetPath. It returns silently if the file
	/// is missing or is not an image. The texture goes to the RawImage under the child "Canvas".
	/// </summary>
	public void ReloadImage(GaldaNex.Item item)
	{
		string filePath = Path.GetFullPath(item.path);
		if (!File.Exists(filePath))
			return;

		string mime = MimeTypeMap.GetMimeFamily(filePath);
		if (mime != "image")
			return;

		item.go.transform.Find("Canvas").GetComponent<RawImage>().texture = LoadImage(filePath);
	}

	public string GetPath(GaldaNex.Item item)
	{
		return GetPath(item.path);
	}

	/// <summary>
	/// Null or empty gives "". A path that exists relative to the working directory is made
	/// absolute. Anything else is resolved by the manager's GetFullPath.
	/// </summary>
	public string GetPath(string path)
	{
		if (string.IsNullOrEmpty(path))
			return "";

		if (File.Exists(path))
			return Path.GetFullPath(path);
		else
			return IVE_Main.manager.GetFullPath(path);
	}

	void SetLayerAllChildren(Transform root, int layer)
	{
		var children = root.GetComponentsInChildren<Transform>(true);
		foreach (var child in children)
		{
			child.gameObject.layer = layer;
		}
	}

	/// <summary>
	/// Includes inactive children. Each Transform with a MeshFilter or SkinnedMeshRenderer but no
	/// 3D or 2D collider gets a BoxCollider.
	/// </summary>
	void SetColliderAllChildren(Transform root)
	{
		var children = root.GetComponentsInChildren<Transform>(true);
		foreach (var child in children)
		{
			if (HasMesh(child) && !HasCollider(child))
				child.gameObject.AddComponent<BoxCollider>();
		}
	}

	bool HasCollider(Transform t)
	{
		return t.GetComponent<Collider>() != null || t.GetComponent<Collider2D>() != null;
	}

	bool HasMesh(Transform t)
	{
		return t.GetComponent<MeshFilter>() != null || t.GetComponent<SkinnedMeshRenderer>() != null;
	}

}
