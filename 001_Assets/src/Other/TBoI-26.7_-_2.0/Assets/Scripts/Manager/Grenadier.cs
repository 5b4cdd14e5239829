/*
 * While visible, with no scene transition and the train background's moving value at -1, counts
 * down throw_delay and fires the Animator's "Throw" trigger. Throw spawns the grenade prefab
 * slightly above and right of the thrower and puts its ground box at fall_y_position plus a random
 * offset, so the grenade lands at that height.
 */
using UnityEngine;

public class Grenadier : MonoBehaviour
{
	public GameObject grenade_prefab;

	public Vector2 throw_force = Vector2.zero;

	public float fall_y_position = -4;
	public Vector2 random_fall_y_position = Vector2.zero;

	public float throw_delay;

	private float timer;

	private bool is_visible;

	private TrainBackground tb;

	private Animator anim;

	private void Awake ()
	{
		anim = GetComponent<Animator> ();
		tb = transform.parent.GetComponent<TrainBackground> ();
	}

	private void Start ()
	{
		timer = throw_delay;
	}

	private void Update ()
	{	
		if (!is_visible || tb.moving != -1 || GameManager.scene_transition) {
			return;
		}

		timer -= GameManager.delta;

		if (timer <= 0) {
			timer = throw_delay;
			anim.SetTrigger ("Throw");
		}
	}

	private void Throw ()
	{
		GameObject grenade_object = Instantiate (grenade_prefab) as GameObject;
		Weapon grenade_script = grenade_object.GetComponentInChildren<Weapon> ();

		grenade_script.transform.position = new Vector2 (transform.position.x + 0.1f, transform.position.y + 0.5f);
		grenade_script.ground_box.transform.position = new Vector2 (
			transform.position.x + 0.1f,
			fall_y_position + UnityEngine.Random.Range (random_fall_y_position.x, random_fall_y_position.y)
		);
		grenade_script.ThrowWithForce (throw_force);
	}

	private void OnBecameVisible ()
	{
		is_visible = true;
	}

	private void OnBecameInvisible ()
	{
		is_visible = false;
	}
}
