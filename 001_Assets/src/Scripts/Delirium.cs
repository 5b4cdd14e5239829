// The delirium sequence of a player (GameManager.ActiveDelirium / EndDelirium): Toolbox stops the level timer while it plays
public static class Delirium
{
	/// <summary>
	/// Read from GameManager on every access, so it is never a stale copy.
	/// </summary>
	public static bool delirium_playing { get { return GameManager.delirium_playing; } }
}
