using System;
using System.Collections;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The core of the player: reads the settings file at start, owns the shared services (settings,
/// XML loader, camera movement, keyboard and mouse, post-processing of the main camera), shows
/// the loading text and the messages to the user, and sends messages to every object.
/// </summary>
public static class Engine
{
    public static bool HasStarted { get; private set; } = false;
    public static bool Failed { get; private set; } = false;

    public static XmlManager xml = new XmlManager();
    public static SettingManager setting = new SettingManager();
    public static CameraMovement cameraMovement;
    public static KeyboardMouseManager keyboard;
    public static PostProcessLayer postProcessLayer;
    public static PostProcessVolume postProcessVolume;
    /// <summary>
    /// The loading text shown over the screen.
    /// </summary>
    public static Text canvas;

    private static GameObject canvasRoot;

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool SetWindowTextW(IntPtr hWnd, string text);

    /// <summary>
    /// Reads the settings file baseXml.xml (from the working folder, else from Resources) and
    /// finds or creates the shared components. On failure the error is shown and Failed is set.
    /// </summary>
    public static IEnumerator Start(string baseXml)
    {
        HasStarted = Failed = false;

        CreateCanvas();
        canvas.text = $"Loading Settings{System.Environment.NewLine}... please wait";
        ShowLoading(true);
        yield return null;

        var root = xml.LoadXML(baseXml + ".xml");
        if (root == null)
        {
            Failed = true;
            ShowError($"Non trovo il file delle impostazioni {baseXml}.xml{System.Environment.NewLine}{xml.Error}");
            yield break;
        }
        setting = new SettingManager(root);

        var camera = Camera.main;
        if (camera == null)
        {
            Failed = true;
            ShowError("Could not find the Main Camera");
            yield break;
        }

        cameraMovement = UnityEngine.Object.FindObjectOfType<CameraMovement>();
        if (cameraMovement == null)
        {
            cameraMovement = camera.gameObject.AddComponent<CameraMovement>();
        }

        keyboard = UnityEngine.Object.FindObjectOfType<KeyboardMouseManager>();
        if (keyboard == null)
        {
            keyboard = new GameObject("KeyboardMouseManager").AddComponent<KeyboardMouseManager>();
        }

        postProcessLayer = camera.GetComponent<PostProcessLayer>();
        if (postProcessLayer == null)
        {
            postProcessLayer = camera.gameObject.AddComponent<PostProcessLayer>();
        }

        postProcessVolume = UnityEngine.Object.FindObjectOfType<PostProcessVolume>();
        if (postProcessVolume == null)
        {
            postProcessVolume = new GameObject("PostProcessVolume").AddComponent<PostProcessVolume>();
            postProcessVolume.isGlobal = true;
        }

        // The performer's parts (Performer, its players and keys) are found once, when the scene has one.
        if (GameObject.Find("Performer") != null)
        {
            Performer.Init();
        }

        HasStarted = true;
    }

    private static void CreateCanvas()
    {
        if (canvas != null)
        {
            return;
        }
        canvasRoot = new GameObject("EngineCanvas");
        canvasRoot.AddComponent<Canvas>();
        var text = new GameObject("LoadingText");
        text.transform.SetParent(canvasRoot.transform);
        canvas = text.AddComponent<Text>();
        canvas.fontSize = 40;
    }

    public static void ShowLoading(bool mode)
    {
        if (canvasRoot != null)
        {
            canvasRoot.SetActive(mode);
        }
    }

    /// <summary>
    /// Shows an information box to the user.
    /// </summary>
    public static void Message(string message)
    {
        WindowsMessageBox.Show(message);
    }

    /// <summary>
    /// Shows an error box to the user and writes the error in the log.
    /// </summary>
    public static void ShowError(string message)
    {
        Debug.LogError(message);
        WindowsMessageBox.Error(message);
    }

    /// <summary>
    /// Puts the product name and version in the title of the player window.
    /// </summary>
    public static void ChangeTitle()
    {
        SetWindowTextW(WinApi.GetUnityWindowHandle(), $"{Application.productName} {Application.version}");
    }

    /// <summary>
    /// Sends the message, with args as its parameter, to every object of the scene.
    /// </summary>
    public static void BroadcastAll(string message, params object[] args)
    {
        foreach (var go in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            if (go.activeInHierarchy)
            {
                go.BroadcastMessage(message, args, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    /// <summary>
    /// True if the enum value is marked [Obsolete].
    /// </summary>
    public static bool IsObsolete(Enum value)
    {
        var field = value.GetType().GetField(value.ToString());
        return field != null && Attribute.IsDefined(field, typeof(ObsoleteAttribute));
    }

    /// <summary>
    /// Measures, after a physics step, the size of the bounds of the colliders under t as it
    /// stands unrotated (and with unit scale when identity is set); the size is the last value
    /// the coroutine yields.
    /// </summary>
    public static IEnumerator GetColliderSizeCoroutine(Transform t, bool identity)
    {
        var rotation = t.rotation;
        var scale = t.localScale;
        t.rotation = Quaternion.identity;
        if (identity)
        {
            t.localScale = Vector3.one;
        }
        yield return new WaitForFixedUpdate();

        var colliders = t.GetComponentsInChildren<Collider>();
        Vector3 size = Vector3.zero;
        if (colliders.Length > 0)
        {
            Bounds bounds = colliders[0].bounds;
            foreach (var collider in colliders)
            {
                bounds.Encapsulate(collider.bounds);
            }
            size = bounds.size;
        }

        t.rotation = rotation;
        t.localScale = scale;
        yield return size;
    }

    /// <summary>
    /// Stores in item.colliderSize the size of the item's colliders (see GetColliderSizeCoroutine).
    /// </summary>
    public static IEnumerator GetIdentityColliderSize(GaldaNex.Item item, bool identity)
    {
        if (item == null || item.go == null)
        {
            yield break;
        }
        var coroutine = GetColliderSizeCoroutine(item.go.transform, identity);
        object last = null;
        while (coroutine.MoveNext())
        {
            last = coroutine.Current;
            if (!(last is Vector3))
            {
                yield return last;
            }
        }
        if (last is Vector3 size)
        {
            item.colliderSize = size;
        }
    }
}
