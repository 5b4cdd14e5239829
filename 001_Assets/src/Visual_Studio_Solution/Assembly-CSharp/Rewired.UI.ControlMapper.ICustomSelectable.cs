using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Rewired.UI.ControlMapper {
	/// <summary>
	/// Extends ICancelHandler so implementers get the cancel callback, and CancelEvent lets other
	/// code subscribe to it. The disabledHighlighted members give one value for each transition
	/// mode (sprite swap, color tint, animation trigger) for a selectable that is highlighted while
	/// disabled.
	/// </summary>
	public interface ICustomSelectable : ICancelHandler {
		event UnityAction CancelEvent; // fire when cancel button is pressed

		/// <summary>
		/// The custom "disabled" highlighted UI state sprite swap image.
		/// </summary>
		Sprite disabledHighlightedSprite { get; set; }

		/// <summary>
		/// The custom "disabled" highlighted UI state color tint.
		/// </summary>
		Color disabledHighlightedColor { get; set; }

		/// <summary>
		/// The animation trigger name for the custom "disabled" highlighted UI state.
		/// </summary>
		string disabledHighlightedTrigger { get; set; }

		/// <summary>
		/// Defines whether selection should automatically move up when an up navigation is received
		/// and the selectable above is disabled.
		/// </summary>
		bool autoNavUp { get; set; }

		/// <summary>
		/// Defines whether selection should automatically move down when a down navigation is received
		/// and the selectable below is disabled.
		/// </summary>
		bool autoNavDown { get; set; }

		/// <summary>
		/// Defines whether selection should automatically move left when a left navigation is received
		/// and the selectable to the left is disabled.
		/// </summary>
		bool autoNavLeft { get; set; }

		/// <summary>
		/// Defines whether selection should automatically move right when a right navigation is received
		/// and the selectable to the right is disabled.
		/// </summary>
		bool autoNavRight { get; set; }
	}
}
