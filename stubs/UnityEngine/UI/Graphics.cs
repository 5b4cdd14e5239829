// Stand-in for Unity's UI graphics (Graphic, Image, RawImage, Text) and RectTransform, Canvas, CanvasGroup: plain, data only, nothing is drawn.
namespace UnityEngine
{
	public class RectTransform : Transform
	{
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 anchoredPosition;
		public Vector2 sizeDelta = new Vector2(100f, 100f);
	}

	public class Canvas : Behaviour
	{
		public Camera worldCamera;
		public RenderMode renderMode;
		public bool overrideSorting;
		public int sortingOrder;
		public string sortingLayerName = "Default";
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
	}
}

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;

		// the rect takes the size of the picture
		public virtual void SetNativeSize() { }
		internal void Size(float width, float height) {
			if (transform is RectTransform rt) rt.sizeDelta = new Vector2(width, height);
		}
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		public bool preserveAspect;
		public override void SetNativeSize() { if (sprite != null) Size(sprite.rect.width, sprite.rect.height); }
	}

	public class RawImage : Graphic
	{
		public Texture texture;
		public override void SetNativeSize() { if (texture != null) Size(texture.width, texture.height); }
	}

	public class Text : Graphic
	{
		public string text = "";
		public int fontSize = 14;
	}
}
