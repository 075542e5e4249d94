/*
 * Links mouse input to painting on the carousel's selected item through a BookUtils component on
 * the same object. Start fetches and initialises BookUtils; SetGameObject picks the selected item
 * and, for a book, the overlay texture of the page under the mouse; Paint forwards a click on that
 * item to BookUtils at the pointer's screen position.
 */
using UnityEngine;

public class IVE_Brush : MonoBehaviour
{
	public GameObject ObjectToPaint;
	public Rect BrushRect;
	public Vector2 Center;
	private BookUtils BookUtils;
	private IVE_Item CurrentIveItem;
	private Texture2D OverlayTexture;

	void Start()
	{
		// Without BookUtils, an error is shown and Init is skipped.
		if (!TryGetComponent(out BookUtils)) // BookUtils is a Singleton
		{
			Engine.ShowError("Could not find BookUtils component in Main GameObject");
			return;
		}

		BookUtils.Init();
	}

	void Paint()
	{
		// The interaction is updated first so that click and selectedItem reflect this frame.
		IVE_Gesture.mouse.Interaction(Input.GetMouseButton(0), Input.mousePosition);

		// Paints only when the click lands on the item chosen by SetGameObject.
		if (IVE_Gesture.mouse.click && IVE_Gesture.mouse.selectedItem == CurrentIveItem)
		{
			BookUtils.Paint(ObjectToPaint, IVE_Gesture.mouse.pointOnScreenPosition);
		}
	}

	void SetGameObject()
	{
		ObjectToPaint = null;
		GaldaNex.Item item = IVE_Main.manager.GetCurrentWheelCarousel().GetSelectedItem();
		ObjectToPaint = item.go;
		CurrentIveItem = ObjectToPaint.GetComponent<IVE_Item>();

		IVE_BookPro currentBookPro = BookUtils.GetBook(ObjectToPaint);
		if (currentBookPro != null)
		{
			Vector2 vector2;
			GameObject page = currentBookPro.PageMouseOver(out vector2);
			OverlayTexture = BookUtils.GetOverlayTexture(page) as Texture2D;
		}
	}

	void OverlayAndBrush()
	{
		if (ObjectToPaint == null)
			return;

		CurrentIveItem = ObjectToPaint.GetComponent<IVE_Item>();
		if (CurrentIveItem == null)
			return;
		if (CurrentIveItem.Item.type == GaldaNex.ItemType.DATABASE)
			return;

		// Non-book objects use their own overlay texture; books keep the page texture set
		// elsewhere.
		if (BookUtils.GetBook(ObjectToPaint) == null)
			OverlayTexture = BookUtils.GetOverlayTexture(ObjectToPaint) as Texture2D;

		// Books get a brush sized by their world scale, everything else a unit-scale brush.
		if (CurrentIveItem.Item.type == GaldaNex.ItemType.BOOK)
			BookUtils.CreateBrushTexture(ObjectToPaint.transform.lossyScale);
		else
			BookUtils.CreateBrushTexture(Vector3.one);
	}

	void PaintRect(Texture2D texture, Rect rect, Color color)
	{
		// The rect is normalised to the texture. Example: a width-256 texture with x 0.75 and
		// width 0.5 gives x 192 and width 128, clipped to 64 at the edge.
		rect.x = Mathf.Clamp01(rect.x);
		rect.y = Mathf.Clamp01(rect.y);
		rect.width = Mathf.Clamp01(rect.width);
		rect.height = Mathf.Clamp01(rect.height);

		int rectWidth = Mathf.RoundToInt(rect.width * texture.width);
		int rectHeight = Mathf.RoundToInt(rect.height * texture.height);
		int x = Mathf.RoundToInt(rect.x * texture.width);
		if (x + rectWidth > texture.width)
			rectWidth = texture.width - x;
		int y = Mathf.RoundToInt(rect.y * texture.height);
		if (y + rectHeight > texture.height)
			rectHeight = texture.height - y;

		int count = rectWidth * rectHeight;
		// An empty area returns before any pixels are written.
		if (count <= 0)
			return;

		Color32[] pixels = new Color32[count];
		for (int i = 0; i < count; i++)
			pixels[i] = color;

		texture.SetPixels32(x, y, rectWidth, rectHeight, pixels);
		texture.Apply();
	}

	void PaintCircle(Texture2D texture, Vector2 center, Color color)
	{
		// Converts the normalised center to pixel coordinates.
		center.x = Mathf.Clamp01(center.x) * texture.width;
		center.y = Mathf.Clamp01(center.y) * texture.height;

		BookUtils.Paint(texture, center);
	}
}
