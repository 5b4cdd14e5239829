/*
 * An enemy that loses one life per hit, whatever the damage, and deactivates at zero. Before that,
 * each hit ends the current dialog and launches the next entry of dialogs at its position.
 */
using UnityEngine;

public class Victim : Enemy
{
	public CinematicDialog[] dialogs;

	private int dialog_index = -1;

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void Start()
	{
		base.Start();
		little_char = true;
	}

	protected override void Update()
	{
		base.Update();
	}

	public override int Damage(Vector2 damage)
	{
		current_life--;
		if (current_life <= 0)
		{
			Deactivate();
		}
		else
		{
			if (dialog_index >= 0)
			{
				CinematicDialog cd = dialogs[dialog_index];
				if (cd != null)
				{
					cd.EndCinematic();
				}
			}
			CinematicDialog next = dialogs[++dialog_index];
			if (next != null)
			{
				next.gameObject.SetActive(true);
				next.DoLaunch(transform.position);
			}
		}
		return 0;
	}
}
