/*
 * Shows a logo image on a UI Toolkit panel and keeps a single instance. Initialize loads the logo
 * file, then applies transparency, position and size from Data. The logo becomes visible only
 * after IVE_Main is initialized. SetLogo loads the image bytes into a texture and builds a mask of
 * pixels with nonzero alpha. SetOpacity rewrites alpha only on those masked pixels, so pixels that
 * were fully transparent stay transparent. Size keeps the image's aspect ratio, and the corner and
 * resolution helpers work in the panel's reference resolution.
 */
using System.Collections;
using System.IO;
using GaldaNex;
using UnityEngine;
using UnityEngine.UIElements;
using Image = UnityEngine.UIElements.Image;
using static GaldaNex.MiscellaneousAction;

public class LogoController : MonoBehaviour
{
    public enum VertexPosition
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }

    public UIDocument Document;

    private VisualElement Canvas;
    /// <summary>
    /// Holds the visibility saved by StoreVisibility, so RestoreVisibility can bring it back later.
    /// </summary>
    private bool visibleStored = false;
    private float transparency;

    private Image LogoImage;
    private Texture2D Texture;
    private Texture2D Opacity;

    public Vector2 Position { get => Canvas.transform.position; set => Canvas.transform.position = value; }

    public int Size
    {
        get => Mathf.RoundToInt(LogoImage.resolvedStyle.width);
        set
        {
            LogoImage.style.width = value;
            // Height is width divided by Ratio. For example, a 200×100 texture has Ratio 2, so
            // Size 300 gives a height of 150.
            LogoImage.style.height = value / Ratio;
            Canvas.style.width = value;
            Canvas.style.height = value / Ratio;
        }
    }

    public int OriginalSize => Texture.width;
    public float Ratio => (float)Texture.width / Texture.height;

    public bool Visible { get => Canvas.style.visibility == Visibility.Visible; set => Canvas.style.visibility = value ? Visibility.Visible : Visibility.Hidden; }
    public float Transparency { get => transparency; set => SetOpacity(value); }
    public string LogoFile { get; protected set; }

    private static LogoController _instance;
    public static LogoController Instance { get { return _instance; } }
    private void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            _instance = this;
        }
        // The panel renders straight to display 0 instead of into a render texture.
        Document.panelSettings.targetTexture = null;
        Document.panelSettings.targetDisplay = 0;
        Canvas = Document.rootVisualElement.Q<VisualElement>("logo-canvas");

        LogoImage = new Image
        {
            name = "logo-image"
        };

        Canvas.Add(LogoImage);

       // Stays hidden until ShowLogo runs in Initialize.
       Canvas.style.visibility = Visibility.Hidden;
    }

    public void Initialize(Data data)
    {
        SetLogo(data.LogoName);
        // Transparency is set after SetLogo so the mask already exists. Size is set last because
        // SetLogo resets it to the texture width.
        Transparency = data.LogoTransparancy;

        Position = data.LogoPosition;
        Size = data.LogoSize;

        StartCoroutine(ShowLogo(data.ShowLogo));
    }

    private IEnumerator ShowLogo(bool mode)
    {
        yield return new WaitUntil(() => IVE_Main.Initialized);
        Visible = mode;
    }

    public void StoreVisibility()
    {
        visibleStored = Visible;
        Visible = false;
    }

    public void RestoreVisibility()
    {
        Visible = visibleStored;
    }

    public void SetLogo(string file)
    {
        // LogoFile is cleared and a fresh texture created first. If the file is missing, LogoFile
        // stays empty and the opacity methods return at their File.Exists check.
        LogoFile = "";
        Texture = new Texture2D(2, 2);
        if (File.Exists(file))
        {
            LogoFile = file;
            byte[] fileData;
            fileData = File.ReadAllBytes(file);
            Texture.LoadImage(fileData);

            LogoImage.image = Texture;

            Size = OriginalSize;

            GetOpacity();
        }
    }

    public void SetPosition(VertexPosition pos)
    {
        switch (pos)
        {
            case VertexPosition.TopLeft:
                Position = Vector2.zero;
                break;
            case VertexPosition.TopRight:
                // The right edge is the reference width minus Size. For example, width 1920 and
                // Size 300 give x = 1620.
                Position = new Vector2(Document.panelSettings.referenceResolution.x - Size, 0);
                break;
            case VertexPosition.BottomLeft:
                // The vertical offset uses the displayed height Size / Ratio, not Size.
                Position = new Vector2(0, Document.panelSettings.referenceResolution.y - (Size / Ratio));
                break;
            case VertexPosition.BottomRight:
                Position = new Vector2(Document.panelSettings.referenceResolution.x - Size, Document.panelSettings.referenceResolution.y - (Size / Ratio));
                break;
            default:
                return;
        }
    }

    public void PanelResolution(Vector2Int resolution)
    {
        var oldResolution = Document.panelSettings.referenceResolution;
        Document.panelSettings.referenceResolution = resolution;
        // Position is scaled per axis to keep its relative place. For example, widths 1920→1280
        // give a factor of about 0.667, moving x from 960 to 640. Size is not rescaled.
        var newRatio = new Vector2((float)resolution.x / oldResolution.x, (float)resolution.y / oldResolution.y);
        Position = new Vector2(Position.x * newRatio.x, Position.y * newRatio.y);
    }

    private void GetOpacity()
    {
        if (!File.Exists(LogoFile)) { return; }

        // The mask marks pixels with alpha above zero in white and all others in black.
        Opacity = new Texture2D(Texture.width, Texture.height);
        float x;
        float y;
        for (x = 0; x < Texture.width; x++)
        {
            for (y = 0; y < Texture.height; y++)
            {
                if (Texture.GetPixel((int)x, (int)y).a > 0)
                {
                    Opacity.SetPixel((int)x, (int)y, Color.white);
                }
                else
                {
                    Opacity.SetPixel((int)x, (int)y, Color.black);
                }
            }
        }
        Opacity.Apply();
    }

    private void SetOpacity(float value)
    {
        transparency = value;
        // The value is stored even when no logo file is loaded.
        if (!File.Exists(LogoFile)) { return; }

        float x;
        float y;
        for (x = 0; x < Texture.width; x++)
        {
            for (y = 0; y < Texture.height; y++)
            {
                var pixelOpacity = Opacity.GetPixel((int)x, (int)y);
                // The mask keeps the original alpha pattern, so setting 0 and then a higher value
                // brings the same pixels back.
                if (pixelOpacity == Color.white)
                {
                    var color = Texture.GetPixel((int)x, (int)y);
                    color.a = value;
                    Texture.SetPixel((int)x, (int)y, color);
                }
            }
        }
        Texture.Apply();
    }
}
