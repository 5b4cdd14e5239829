// Stand-in for Unity's UI Selectable, Button, Navigation and ColorBlock: plain, selection goes through the EventSystem.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public struct ColorBlock
	{
		/// <summary>
		/// Only normalColor is held, while Unity's ColorBlock also has highlighted, pressed,
		/// disabled and other colours.
		/// </summary>
		public Color normalColor { get; set; }
	}

	public struct Navigation
	{
		public Selectable selectOnUp { get; set; }
		public Selectable selectOnDown { get; set; }
		public Selectable selectOnLeft { get; set; }
		public Selectable selectOnRight { get; set; }
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;
		public ColorBlock colors = new ColorBlock { normalColor = Color.white };
		public Navigation navigation;

		public virtual void Select() {
			if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
		}
	}

	public class Button : Selectable { }
}
