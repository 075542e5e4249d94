using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Books of the environment (component of the Main GameObject, a singleton): instantiates the book
/// prefab (Resources "Book"), reads a book file (&lt;book id papers&gt;&lt;scale/&gt;&lt;pages&gt;&lt;page&gt;path&lt;/page&gt;*
/// &lt;/pages&gt;&lt;/book&gt;, page paths relative to the file), builds its papers and page textures, and
/// paints on the overlays of pages and items (IVE_Brush).
/// </summary>
public class BookUtils : MonoBehaviour
{
	public bool HasStarted { get; protected set; }

	// Pennello: diametro in pixel e colore
	public int BrushSize = 8;
	public Color BrushColor = Color.red;
	// Dimensione in pixel di una pagina senza immagine
	public Vector2Int PageTextureSize = new Vector2Int(424, 600);

	private GameObject bookPrefab;
	private Texture2D brushTexture;

	/// <summary>
	/// Loads the book prefab and the default brush once; called by IVE_Main and IVE_Brush.
	/// </summary>
	public void Init()
	{
		if (HasStarted)
			return;
		bookPrefab = Resources.Load<GameObject>("Book");
		if (bookPrefab == null)
		{
			Engine.ShowError("Could not find the Book prefab in Resources");
			return;
		}
		CreateBrushTexture(Vector3.one);
		HasStarted = true;
	}

	public GameObject InstantiateBook(string id)
	{
		if (bookPrefab == null)
			return null;
		GameObject go = Instantiate(bookPrefab);
		go.name = id;
		return go;
	}

	public void DestroyBook(GameObject go)
	{
		if (go)
			DestroyImmediate(go);
	}

	public IVE_BookPro GetBook(GameObject go)
	{
		if (go == null)
			return null;
		return go.GetComponentInChildren<IVE_BookPro>(true);
	}

	public IVE_BookPro GetBook(GaldaNex.Item item)
	{
		return item == null ? null : GetBook(item.go);
	}

	public AutoFlip GetAutoFlip(GameObject go)
	{
		if (go == null)
			return null;
		return go.GetComponentInChildren<AutoFlip>(true);
	}

	public bool IsBook(GameObject go)
	{
		return GetBook(go) != null;
	}

	/// <summary>
	/// Reads the book file into the book: papers, scale and a page per content entry. A page without
	/// image holds its number ("Pagina 3"), as the book editor names it; a page whose image is missing
	/// keeps its path and shows an empty page. False when the file cannot be read.
	/// </summary>
	public bool LoadBook(string path, IVE_BookPro book, bool fromResources)
	{
		if (book == null)
			return false;
		XElement xml = Engine.xml.LoadXML(path, fromResources);
		if (xml == null || xml.Name.LocalName != "book")
			return false;

		List<XElement> pageElements = xml.Descendants().Where(x => x.Name.LocalName == "page").ToList();
		int numPapers = 0;
		XAttribute papersAttribute = xml.Attribute("papers");
		if (papersAttribute == null || !int.TryParse(papersAttribute.Value, out numPapers))
			numPapers = (pageElements.Count + 1) / 2;
		numPapers = Mathf.Max(1, numPapers);

		XElement scaleElement = xml.Elements().FirstOrDefault(x => x.Name.LocalName == "scale");
		book.scale = scaleElement != null ? ParseVector3(scaleElement.Value, Vector3.one) : Vector3.one;

		string folder = fromResources ? "" : Path.GetDirectoryName(Path.GetFullPath(path));
		SetPapers(book, numPapers);
		book.content = new List<BookUtility.Content>();
		for (int i = 0; i < numPapers * 2; i++)
		{
			// Una pagina senza immagine riporta il suo numero, come nell'editor del book
			BookUtility.Content c = new BookUtility.Content { page = "Pagina " + (i + 1) };
			string page = i < pageElements.Count ? pageElements[i].Value.Trim() : "";
			if (page.Length > 0)
			{
				c.page = fromResources ? page : Path.GetFullPath(Path.Combine(folder, page));
				c.empty = false;
			}
			book.content.Add(c);
			UpdateTexture(book, i);
		}
		book.CurrentPaper = 0;
		return true;
	}

	/// <summary>
	/// "(1.000, 1.000, 1.000)" or "1 1 1": the scale as SaveXmlBookFile writes it.
	/// </summary>
	private static Vector3 ParseVector3(string text, Vector3 fallback)
	{
		string[] parts = text.Trim().Trim('(', ')').Split(new[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries);
		float[] values = new float[3];
		if (parts.Length == 1 && float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float uniform))
			return new Vector3(uniform, uniform, uniform);
		if (parts.Length != 3)
			return fallback;
		for (int i = 0; i < 3; i++)
		{
			if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
				return fallback;
		}
		return new Vector3(values[0], values[1], values[2]);
	}

	/// <summary>
	/// Gives the book that many papers, each with a front and a back page made from the prefab's page
	/// template.
	/// </summary>
	private void SetPapers(IVE_BookPro book, int numPapers)
	{
		while (book.papers.Count > numPapers)
		{
			BookUtility.Paper p = book.papers[book.papers.Count - 1];
			book.papers.RemoveAt(book.papers.Count - 1);
			DestroyImmediate(p.Front);
			DestroyImmediate(p.Back);
		}
		while (book.papers.Count < numPapers)
			AddPaperObjects(book);
		book.EndFlippingPaper = book.papers.Count - 1;
	}

	private void AddPaperObjects(IVE_BookPro book)
	{
		Transform template = book.transform.Find("PageTemplate");
		Transform pages = book.transform.Find("Pages") ?? book.transform;
		int index = book.papers.Count;
		BookUtility.Paper paper = new BookUtility.Paper
		{
			Front = NewPage(template, pages, "Page" + (index * 2 + 1)),
			Back = NewPage(template, pages, "Page" + (index * 2 + 2))
		};
		book.papers.Add(paper);
	}

	private GameObject NewPage(Transform template, Transform parent, string name)
	{
		GameObject page;
		if (template)
		{
			page = Instantiate(template.gameObject, parent);
		}
		else
		{
			page = new GameObject(name, typeof(RawImage));
			page.transform.SetParent(parent, false);
			GameObject overlay = new GameObject("Overlay", typeof(RawImage));
			overlay.transform.SetParent(page.transform, false);
		}
		page.name = name;
		page.SetActive(true);
		return page;
	}

	/// <summary>
	/// Adds an empty paper at the end of the book; its two content entries are the caller's.
	/// </summary>
	public void AddPaper(IVE_BookPro book)
	{
		if (book == null)
			return;
		AddPaperObjects(book);
		book.EndFlippingPaper = book.papers.Count - 1;
		book.UpdatePages();
	}

	/// <summary>
	/// The target book takes the papers, pages and textures of the source book (the edited copy).
	/// </summary>
	public void ReplaceBook(GameObject target, GameObject source)
	{
		IVE_BookPro targetBook = GetBook(target);
		IVE_BookPro sourceBook = GetBook(source);
		if (targetBook == null || sourceBook == null || targetBook == sourceBook)
			return;
		SetPapers(targetBook, sourceBook.papers.Count);
		targetBook.content = new List<BookUtility.Content>();
		for (int i = 0; i < sourceBook.content.Count; i++)
		{
			BookUtility.Content c = new BookUtility.Content();
			c.CopyFrom(sourceBook.content[i]);
			targetBook.content.Add(c);
			RawImage from = PageImage(sourceBook, i);
			RawImage to = PageImage(targetBook, i);
			if (from && to)
				to.texture = from.texture;
		}
		targetBook.scale = sourceBook.scale;
		targetBook.CurrentPaper = 0;
	}

	private static GameObject PageObject(IVE_BookPro book, int index)
	{
		if (index < 0 || index / 2 >= book.papers.Count)
			return null;
		BookUtility.Paper paper = book.papers[index / 2];
		return index % 2 == 0 ? paper.Front : paper.Back;
	}

	private static RawImage PageImage(IVE_BookPro book, int index)
	{
		GameObject page = PageObject(book, index);
		return page ? page.GetComponent<RawImage>() : null;
	}

	/// <summary>
	/// Shows on page <paramref name="index"/> (0-based, two a paper) the image of its content; a page
	/// without image shows its text ("Pagina 3"), a missing image an empty page.
	/// </summary>
	public void UpdateTexture(IVE_BookPro book, int index)
	{
		if (book == null || index < 0 || index >= book.content.Count)
			return;
		RawImage image = PageImage(book, index);
		BookUtility.Content c = book.content[index];
		Texture2D texture = null;
		c.imageExists = false;
		if (!c.empty && !string.IsNullOrEmpty(c.page))
		{
			string file = File.Exists(c.page) ? c.page : IVE_Main.IVE_Loader.GetPath(c.page);
			if (File.Exists(file))
			{
				texture = IVE_Main.IVE_Loader.LoadImage(file);
				c.imageExists = texture != null;
			}
			else
			{
				Debug.LogWarning("Non trovo l'immagine " + c.page);
			}
		}
		if (image)
		{
			if (texture != null)
				image.texture = texture;
			else if (c.empty)
				image.texture = GetStringTexture(book, c.page);
			else
				image.texture = GetVoidTexture(PageTextureSize.x, PageTextureSize.y);
			SetOverlayTexture(image.gameObject, book);
		}
	}

	/// <summary>
	/// An empty page with the text it names (e.g. "Pagina 3") as its texture name.
	/// </summary>
	public Texture GetStringTexture(IVE_BookPro book, string text)
	{
		Texture2D texture = new Texture2D(PageTextureSize.x, PageTextureSize.y);
		Fill(texture, Color.white);
		texture.name = text;
		return texture;
	}

	/// <summary>
	/// A transparent texture of that size (at least one pixel a side).
	/// </summary>
	public Texture GetVoidTexture(int width, int height)
	{
		Texture2D texture = new Texture2D(Mathf.Max(1, Mathf.Abs(width)), Mathf.Max(1, Mathf.Abs(height)));
		Fill(texture, Color.clear);
		return texture;
	}

	private static void Fill(Texture2D texture, Color color)
	{
		Color32[] pixels = new Color32[texture.width * texture.height];
		Color32 c = color;
		for (int i = 0; i < pixels.Length; i++)
			pixels[i] = c;
		texture.SetPixels32(pixels);
		texture.Apply();
	}

	/// <summary>
	/// Gives the page a fresh transparent overlay with the shape of its image.
	/// </summary>
	public void SetOverlayTexture(GameObject page, IVE_BookPro book)
	{
		if (page == null)
			return;
		RawImage image = page.GetComponent<RawImage>();
		float ratio = (float)PageTextureSize.x / PageTextureSize.y;
		if (image && image.texture && image.texture.height > 0)
			ratio = (float)image.texture.width / image.texture.height;
		IVE_Main.IVE_Loader.CreateOverlayTexture(page, ratio);
	}

	public Texture GetOverlayTexture(GameObject go)
	{
		RawImage overlay = Overlays(go).FirstOrDefault();
		return overlay ? overlay.texture : null;
	}

	private static IEnumerable<RawImage> Overlays(GameObject go)
	{
		if (go == null)
			return Enumerable.Empty<RawImage>();
		return go.GetComponentsInChildren<RawImage>(true).Where(x => x.name == "Overlay");
	}

	/// <summary>
	/// Wipes what was painted on every overlay of the object (its pages for a book).
	/// </summary>
	public void ClearOverlayTexture(GameObject go)
	{
		foreach (RawImage overlay in Overlays(go))
		{
			if (overlay.texture is Texture2D texture)
				Fill(texture, Color.clear);
		}
	}

	/// <summary>
	/// A round brush of BrushSize pixels, narrowed on the axes the object is stretched on, so its
	/// stroke looks round on the object.
	/// </summary>
	public void CreateBrushTexture(Vector3 scale)
	{
		float sx = Mathf.Abs(scale.x) > 0.0001f ? Mathf.Abs(scale.x) : 1f;
		float sy = Mathf.Abs(scale.y) > 0.0001f ? Mathf.Abs(scale.y) : 1f;
		float m = Mathf.Max(sx, sy);
		int width = Mathf.Max(1, Mathf.RoundToInt(BrushSize * m / sx));
		int height = Mathf.Max(1, Mathf.RoundToInt(BrushSize * m / sy));
		brushTexture = new Texture2D(width, height);
		for (int x = 0; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
				float dx = (x + 0.5f) / width * 2f - 1f;
				float dy = (y + 0.5f) / height * 2f - 1f;
				brushTexture.SetPixel(x, y, dx * dx + dy * dy <= 1f ? BrushColor : Color.clear);
			}
		}
		brushTexture.Apply();
	}

	/// <summary>
	/// Paints a brush stroke on the object where the screen point falls: on the page under it for a
	/// book, on the item's overlay otherwise.
	/// </summary>
	public void Paint(GameObject go, Vector2 screenPoint)
	{
		if (go == null)
			return;
		IVE_BookPro book = GetBook(go);
		Texture2D texture;
		Vector2 uv;
		if (book != null)
		{
			GameObject page = book.PageMouseOver(out uv);
			if (page == null)
				return;
			texture = GetOverlayTexture(page) as Texture2D;
		}
		else
		{
			texture = GetOverlayTexture(go) as Texture2D;
			if (!PointOnObject(go, screenPoint, out uv))
				return;
		}
		if (texture == null)
			return;
		Paint(texture, new Vector2(uv.x * texture.width, uv.y * texture.height));
	}

	private static bool PointOnObject(GameObject go, Vector2 screenPoint, out Vector2 uv)
	{
		uv = Vector2.zero;
		if (Camera.main == null)
			return false;
		Ray ray = Camera.main.ScreenPointToRay(screenPoint);
		if (!Physics.Raycast(ray, out RaycastHit hit) || hit.collider == null || !hit.transform.IsChildOf(go.transform))
			return false;
		Bounds b = hit.collider.bounds;
		if (b.size.x <= 0 || b.size.y <= 0)
			return false;
		uv = new Vector2((hit.point.x - b.min.x) / b.size.x, (hit.point.y - b.min.y) / b.size.y);
		return true;
	}

	/// <summary>
	/// Stamps the brush on the texture centred on the pixel.
	/// </summary>
	public void Paint(Texture2D texture, Vector2 center)
	{
		if (texture == null || brushTexture == null)
			return;
		int x0 = Mathf.RoundToInt(center.x) - brushTexture.width / 2;
		int y0 = Mathf.RoundToInt(center.y) - brushTexture.height / 2;
		for (int x = 0; x < brushTexture.width; x++)
		{
			for (int y = 0; y < brushTexture.height; y++)
			{
				int tx = x0 + x;
				int ty = y0 + y;
				if (tx < 0 || ty < 0 || tx >= texture.width || ty >= texture.height)
					continue;
				Color c = brushTexture.GetPixel(x, y);
				if (c.a > 0)
					texture.SetPixel(tx, ty, c);
			}
		}
		texture.Apply();
	}
}
