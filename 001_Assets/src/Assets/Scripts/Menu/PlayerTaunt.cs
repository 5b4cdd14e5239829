/*
 * Shows a speech bubble with a character's localized taunt and repositions it every LateUpdate
 * above that player's ground box until Deactivate hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerTaunt : MonoBehaviour
{
	public RectTransform bubble;
	public Text ui_text;

	private CanvasGroup canvas_group;
	private GameObject target;
	private Player target_script;


	private void LateUpdate()
	{
		if (canvas_group == null)
			return;
		
		if (target != null && target_script != null)
			UpdatePosition();
	}


	void Activate()
	{}

	public void Activate(Player p)
	{
		canvas_group = bubble.GetComponent<CanvasGroup>();

		target = p.ground_box;
		target_script = p;

		canvas_group.alpha = 1;
		ui_text.text = Toolbox.language.GetData("TAUNT_" + p.char_name);
	}
	
	private void UpdatePosition()
	{
		// Sprite height in world units times 100, scaled by screen height over
		// Global.default_height; at that height a 1.5-unit sprite lifts the bubble 150 + 50
		// pixels.
		float height = ((SpriteRenderer)target_script.GetComponent<SpriteRenderer>()).bounds.size.y * 100.0f *
			((float)Screen.height / Global.default_height);

		Vector2 position = Camera.main.WorldToScreenPoint(target.transform.position);
		position.y += height + 50.0f;
		bubble.transform.position = position;
	}

	public void Deactivate()
	{
		target = null;

		canvas_group = bubble.GetComponent<CanvasGroup>();
		canvas_group.alpha = 0;
	}
}
