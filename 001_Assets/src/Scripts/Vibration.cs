// How long (seconds) and how hard (motor level 0..1) the pad of a player shakes for each kind of blow (Player.StartVibration)
public static class Vibration {
	public enum Type {
		PUNCH, KICK, KICK_AIR, HIT_LIGHT, HIT_MEDIUM, LIGHT, MEDIUM, HURT, KILL, GUN, WEAPON, WEAPON_SMALL, WEAPON_BIG,
		SAMPLE, FOCUS, FOCUS_CHARGED, FOCUS_SMASH_DOWN, SMASH_DOWN, PUNCH_GROUND, VOMIT, DASH, TACKLE, FATALITY, TRAIN_CRUSH
	}

	// In the order of Type
	private static float[] times = {
		0.1f, 0.15f, 0.15f, 0.1f, 0.2f, 0.1f, 0.2f, 0.25f, 0.3f, 0.15f, 0.2f, 0.15f, 0.3f,
		0.1f, 0.25f, 0.3f, 0.4f, 0.35f, 0.15f, 0.5f, 0.1f, 0.25f, 0.5f, 0.6f
	};
	private static float[] values = {
		0.3f, 0.4f, 0.4f, 0.2f, 0.5f, 0.25f, 0.5f, 0.6f, 0.8f, 0.6f, 0.5f, 0.35f, 0.8f,
		0.2f, 0.6f, 0.8f, 1f, 0.9f, 0.4f, 0.5f, 0.3f, 0.7f, 1f, 1f
	};

	public static float GetTime (Type type) {
		return times[(int) type];
	}

	public static float GetValue (Type type) {
		return values[(int) type];
	}
}
