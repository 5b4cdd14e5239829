// The difficulty levels as Toolbox.difficulty keeps them (1..3); the menu shows them as "MENU_DIFFICULTY_" + (difficulty - 1)
public static class Difficulties
{
	public enum Type
	{
		EASY = 1,
		NORMAL = 2,
		HARD = 3
	}
}
