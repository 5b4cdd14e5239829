/*
 * Shake turns a type into an amplitude and a duration. It halves the amplitude at the LOW option,
 * and it starts only if the running shake is no stronger. LateUpdate then moves the object at
 * random around its rest position, with the amplitude falling linearly to zero over the time left,
 * and puts the object back when the time is up.
 */
using UnityEngine;

// Shakes the main camera around its local position; the force is the player's option (Toolbox.shake_force)
public class CameraShake : MonoBehaviour {
	public enum ShakeForce { OFF, LOW, DEFAULT };
	// ints cast in Character.Punch.cs: PUNCH 0, KICK 1, PUNCH_GROUND 2, FOCUS 4, their berserk 6, 7, 8, 9, WEAPON_BIG 11/12, KILL 22/23
	public enum ShakeType {
		PUNCH, KICK, PUNCH_GROUND, SMASH_DOWN, FOCUS, FOCUS_GROUND,
		BERSERK_PUNCH, BERSERK_KICK, PUNCH_GROUND_BERSERK, FOCUS_BERSERK, FOCUS_GROUND_BERSERK,
		WEAPON_BIG, WEAPON_BIG_BERSERK, FOCUS_WEAPON, FOCUS_WEAPON_BERSERK, FOCUS_SMASH_DOWN,
		PUNCH_HARD, PUNCH_HARD_BERSERK, PUNCH_WEAK, WEAPON_GUN, WEAPON_GUN_BIG, WEAPON_GUN_BIG_HOLD,
		KILL, KILL_BERSERK,
		NONE, NORMAL, LIGHT, MEDIUM, STRONG, THROW_DOWN, FALL, STUN, ROAR, VOMIT, EXPLOSION, FATALITY, PLAYER_DEATH,
		TRAIN, TRAIN_CRUSH, HELICOPTER_SHOOT, BOSS_LEG_SMASH, BOSS_NEKRO_FALL, BOSS_REVOLVER, BOSS_WALL_DESTROY, BOSS_WALL_HURT
	};

	/// <summary>
	/// Rest position, taken only when no shake is running, so a shake that replaces another still
	/// returns to the unshaken place.
	/// </summary>
	private Vector3 origin;
	private float amount = 0f;
	private float duration = 0f;
	private float timer = 0f;

	public void Shake(ShakeType type) {
		if (Toolbox.shake_force == ShakeForce.OFF) {
			return;
		}
		Vector2 shake = GetShake(type); // x = amount, y = duration
		if (Toolbox.shake_force == ShakeForce.LOW) {
			// Only the amplitude is halved; the duration stays the same.
			shake.x *= 0.5f;
		}
		// a weaker shake doesn't cut a stronger one
		if (shake.x == 0f || (timer > 0f && shake.x < amount * timer / duration)) {
			return;
		}
		if (timer <= 0f) {
			origin = transform.localPosition;
		}
		// Also reached when a running shake has faded enough. With amount 0.3, duration 0.3 and
		// 0.1 s left, its current amplitude is 0.1, so a PUNCH (0.05) is dropped above but a KICK
		// (0.1) replaces it.
		amount = shake.x;
		duration = timer = shake.y;
	}

	void LateUpdate() {
		if (timer <= 0f) {
			return;
		}
		// Unscaled time keeps the shake at the same pace when the time scale is changed.
		timer -= Time.unscaledDeltaTime;
		if (timer <= 0f) {
			transform.localPosition = origin;
			return;
		}
		// With amount 0.2 over 0.2 s, 0.05 s in, timer is 0.15 and the offset reaches up to 0.15
		// on each axis.
		float current = amount * timer / duration;
		transform.localPosition = origin + new Vector3(Random.Range(-current, current), Random.Range(-current, current), 0f);
	}

	static Vector2 GetShake(ShakeType type) {
		switch (type) {
		case ShakeType.NONE:
			return Vector2.zero;
		case ShakeType.PUNCH: case ShakeType.PUNCH_WEAK: case ShakeType.LIGHT: case ShakeType.WEAPON_GUN:
			return new Vector2(0.05f, 0.1f);
		case ShakeType.KICK: case ShakeType.NORMAL: case ShakeType.PUNCH_GROUND: case ShakeType.BERSERK_PUNCH: case ShakeType.MEDIUM:
		case ShakeType.FALL: case ShakeType.VOMIT: case ShakeType.WEAPON_GUN_BIG_HOLD:
			return new Vector2(0.1f, 0.15f);
		case ShakeType.BERSERK_KICK: case ShakeType.PUNCH_GROUND_BERSERK: case ShakeType.PUNCH_HARD: case ShakeType.FOCUS: case ShakeType.FOCUS_GROUND:
		case ShakeType.FOCUS_WEAPON: case ShakeType.WEAPON_BIG: case ShakeType.WEAPON_GUN_BIG: case ShakeType.SMASH_DOWN: case ShakeType.THROW_DOWN:
		case ShakeType.STUN: case ShakeType.KILL: case ShakeType.HELICOPTER_SHOOT: case ShakeType.BOSS_REVOLVER: case ShakeType.BOSS_WALL_HURT:
			return new Vector2(0.2f, 0.2f);
		case ShakeType.EXPLOSION: case ShakeType.FATALITY: case ShakeType.TRAIN_CRUSH: case ShakeType.BOSS_NEKRO_FALL: case ShakeType.BOSS_WALL_DESTROY:
			return new Vector2(0.5f, 0.5f);
		default: // STRONG, the berserk focus/weapon/kill ones, FOCUS_SMASH_DOWN, ROAR, PLAYER_DEATH, TRAIN, BOSS_LEG_SMASH
			return new Vector2(0.3f, 0.3f);
		}
	}
}
