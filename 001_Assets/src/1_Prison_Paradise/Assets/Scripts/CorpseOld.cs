/*
 * Moves an older corpse variant that can be carried and thrown. While a catcher holds it, it sits
 * at their action_point. In flight its height above the ground body comes from curve evaluated at
 * ejection_time, which counts down from 1, and it lands when that reaches zero or when it drops
 * below ground_y. At rest the ground body slides on a 2D slide_speed worn down by friction.
 * CheckWalls bounces it off diagonal walls and off WallTop or WallBottom when moving into them.
 */
using UnityEngine;

public class CorpseOld : MonoBehaviour {

	public Sprite default_sprite;
	public Sprite catched_sprite;
	public Sprite ejected_sprite;
	public float ejection_force = 10;
	public AnimationCurve curve;
	public float gravity_coeff = 1;
	public float throw_damage = 2;
	[HideInInspector] public bool ejected;

	Character catcher_script;
	Vector2 slide_speed = Vector2.zero;

	SpriteRenderer sprite_renderer;
	Rigidbody2D body;

	//body for ground damage
	Rigidbody2D ground_body;
	FallDetectionZone fdz;

	int collision_dir;
	/// <summary>
	/// Counts from 1 at launch down to 0 at gravity_coeff per second; gravity_coeff 2 gives half a
	/// second of flight.
	/// </summary>
	float ejection_time;
	float ground_y = -999;

	RaycastHit2D [] global_hits = new RaycastHit2D [Global.nb_raycast];

	void Awake () {
		sprite_renderer = GetComponent <SpriteRenderer> ();
		body = transform.GetComponent <Rigidbody2D> ();
		ground_body = transform.parent.FindChild ("GroundHitbox").GetComponent <Rigidbody2D> ();
		fdz = ground_body.GetComponentInChildren <FallDetectionZone> ();
	}

	void Start () {
		sprite_renderer.sprite = default_sprite;
		ground_y = transform.position.y;
	}

	void Update () {
		if (catcher_script != null) {
			// A carried corpse is pinned to the catcher's action point and skips all flight logic.
			transform.position = catcher_script.action_point.transform.position;
		} else if (ejected) {
			if (ejection_time >= 0) {
				ejection_time -= GameManager.delta * gravity_coeff;
				if (ejection_time <= 0) {
					ejection_time = 0;
					Land ();
				}
			}
			if (transform.position.y < ground_y) {
				transform.position = new Vector2 (transform.position.x, ground_y);
				Land ();
			}
		}
	}

	void FixedUpdate () {
		if (ejected) {
			// Height above the ground body is twice the curve value at the current ejection_time.
			transform.position = new Vector2 (ground_body.transform.position.x, ground_body.transform.position.y + curve.Evaluate (ejection_time) * 2);
		} else transform.position = ground_body.transform.position;
		if (!ejected) {
			if (slide_speed.x != 0) {
				// Horizontal friction uses factor 8 and vertical factor 6, each clamped so the
				// slide stops at zero.
				float friction = GameManager.delta * Global.ground_friction * 8;
				if (slide_speed.x > 0) {
					slide_speed.x -= friction;
					if (slide_speed.x < 0) slide_speed.x = 0;
				} else if (slide_speed.x < 0){
					slide_speed.x += friction;
					if (slide_speed.x > 0) slide_speed.x = 0;
				}
				ground_body.velocity = new Vector2 (slide_speed.x, ground_body.velocity.y);
			}
			if (slide_speed.y != 0) {
				float friction = GameManager.delta * Global.ground_friction * 6;
				if (slide_speed.y > 0) {
					slide_speed.y -= friction;
					if (slide_speed.y < 0) slide_speed.y = 0;
				} else if (slide_speed.y < 0){
					slide_speed.y += friction;
					if (slide_speed.y > 0) slide_speed.y = 0;
				}
			}
			ground_body.velocity = slide_speed;
		}
		CheckWalls ();
	}

	void LateUpdate () {
		sprite_renderer.sortingOrder = (int) (- ground_body.transform.position.y * 100);
	}

	/// <summary>
	/// Catching stops any slide; Eject reads catcher_script, so Catched must come first.
	/// </summary>
	public void Catched (Character char_script) {
		catcher_script = char_script;
		sprite_renderer.sprite = catched_sprite;
		slide_speed = Vector2.zero;
	}

	public void Eject (Vector2 force) {
		// Only the sprite body gets the force; landing height comes from the catcher's ground box.
		body.velocity = force;
		ground_y = catcher_script.ground_box.transform.position.y;
		sprite_renderer.sprite = ejected_sprite;
		collision_dir = 0;
		ejection_time = 1;
		ejected = true;
		catcher_script = null;
	}

	/// <summary>
	/// Aims the ground body at the target at ejection_force speed; e.g. from (0,0) to (3,4) the
	/// direction is (0.6, 0.8), so force 10 gives (6, 8). ground_y -999 leaves landing to the
	/// timer.
	/// </summary>
	public void EjectToPosition (Character char_script, Vector2 position) {
		Vector2 ground_pos = ground_body.transform.position;
		Vector2 dir = new Vector2 (position.x - ground_pos.x, position.y - ground_pos.y).normalized;
		ground_body.velocity = dir * ejection_force;
		ground_y = - 999;
		ejection_time = 1;
		sprite_renderer.sprite = ejected_sprite;
		collision_dir = 0;
		ground_body.isKinematic = false;
		body.isKinematic = false;
		ejected = true;
		fdz.SetLauncher (char_script);
		fdz.Ejection (new Vector2 (Mathf.Sign (dir.x), 1));
		catcher_script = null;
	}

	void Land () {
		ejected = false;
		// Landing keeps the ground body's velocity as slide on both axes.
		slide_speed = ground_body.velocity;
		sprite_renderer.sprite = default_sprite;
		ground_body.isKinematic = true;
		body.isKinematic = true;
		fdz.Land ();
	}

	void CheckWalls () {
		Vector2 orientation = ground_body.velocity;
		Vector2 corpse_position = transform.position;
		// The linecast is a segment two units long centred on the corpse along its direction of
		// travel, with both ends shifted by minus twice the current curve height on each axis.
		Vector2 comparison = orientation.normalized;
		int hits_amount = Physics2D.LinecastNonAlloc (new Vector2 (corpse_position.x - comparison.x - curve.Evaluate (ejection_time) * 2, corpse_position.y - comparison.y - curve.Evaluate (ejection_time) * 2), new Vector2 (corpse_position.x + comparison.x - curve.Evaluate (ejection_time) * 2, corpse_position.y + comparison.y - curve.Evaluate (ejection_time) * 2), global_hits, 1 << LayerMask.NameToLayer ("WallTop") | 1 << LayerMask.NameToLayer ("WallBottom"));
		for (int i = 0; i < hits_amount; i ++) {
			RaycastHit2D hit = global_hits [i];
			if (hit.collider == null) continue;
			GameObject wall = hit.collider.gameObject;
			Diagonal diag_script = wall.GetComponent <Diagonal> ();
			if (diag_script != null && collision_dir == 0) {
				Vector2 position = corpse_position;
				position.x -= collision_dir * 0.1f;
				transform.position = position;
				collision_dir = (int) Mathf.Sign (orientation.x);
				orientation.x *= - 1 * diag_script.collision_factor;
				orientation.y += 0.5f;
				body.velocity = orientation;
				slide_speed *= - 0.5f;
				Flip ();
			} else if ((wall.layer == LayerMask.NameToLayer ("WallTop") && (orientation.y > 0 || slide_speed.y > 0)) ||
				(wall.layer == LayerMask.NameToLayer ("WallBottom") && (orientation.y < 0 || slide_speed.y < 0))) 
			{
				orientation = new Vector2 (orientation.x * 0.5f, orientation.y * - 0.5f);
				ground_body.velocity = orientation;
				slide_speed *= - 0.5f;
				Flip ();
			}
		}
	}

	void Flip () {
		Vector3 scale = transform.localScale;
		scale.x *= -1;
		transform.localScale = scale;
	}
}
