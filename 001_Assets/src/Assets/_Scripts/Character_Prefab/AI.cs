using UnityEngine;

/// <summary>
/// AI brain of a character: behavior state (with a forced state), current action and its reaction cooldown.
/// Each time an action runs out, the AI checks (IsChecking) and picks the next one; the owner may override it with SetAction.
/// </summary>
public class AI
{
	// Stored as ints in scenes and prefabs: keep the order
	public enum Type { PLAYER, THUG, COP, DOG, CRS, CRAZY_KNIFE, BRATVA, BRATVA_BIG, KOZLI, PETUKHI, PIG, RIOT_GIRL, CRAMP, DEALER, HENCHMAN, CHEMIST, DEAD_BODY, JUNKIE, SOLDIER, SOLDIER_FEMALE, SPECIAL_FORCE, FREAK, PORTER, WAITER, GUARD, GYPSY, TRAMP, BERSERK, CONDUCTOR, BOSS1, BOSS2, BOSS3, BOSS4, BOSS5, BOSS6, BOSS7, BOSS8, BOSS_FINAL }
	public enum Action { NULL, STAY, WALK, SEEK, HARD_SEEK, FLEE, BYPASS }
	public enum BehaviorState { NORMAL, OFFENSIVE, DEFENSIVE, PASSIVE, REPULSE, ZOMBIE, BERSERK, CAMP }

	private const float action_time_min = .3f;
	private const float action_time_max = .8f;
	private const float close_distance = 3f;

	private Type type;
	private BehaviorState state;
	private BehaviorState forced_state;
	private bool forced;

	private Action action = Action.STAY;
	private float action_time;
	private float action_cooldown_coeff = 1f;
	private bool action_changing;
	private bool checking;

	public AI(Type type, BehaviorState state)
	{
		this.type = type;
		this.state = state;
	}

	public void Update(float delta, float target_distance)
	{
		checking = false;
		action_time -= delta;

		// Action over: choose the next one, the owner may still override it while checking
		if(action_time <= 0f)
		{
			checking = true;
			SetAction(ChooseAction(target_distance));
		}
	}

	private Action ChooseAction(float target_distance)
	{
		float random = Random.Range(0f, 1f);

		switch(GetState())
		{
		case BehaviorState.OFFENSIVE:
			return target_distance < close_distance ? Action.HARD_SEEK : Action.SEEK;
		case BehaviorState.DEFENSIVE:
			if(target_distance < GetMaxPlayerDistance())
			{
				return Action.FLEE;
			}
			return random > .5f ? Action.WALK : Action.STAY;
		case BehaviorState.PASSIVE:
			return Action.WALK;
		case BehaviorState.REPULSE:
		case BehaviorState.ZOMBIE:
			return Action.STAY;
		case BehaviorState.BERSERK:
			return Action.HARD_SEEK;
		case BehaviorState.CAMP:
			return target_distance < GetMaxPlayerDistance() ? Action.SEEK : Action.STAY;
		default:
			if(target_distance < close_distance && random > .7f)
			{
				return random > .85f ? Action.BYPASS : Action.STAY;
			}
			return Action.SEEK;
		}
	}

	public BehaviorState GetState()
	{
		return forced ? forced_state : state;
	}

	// The normal state, hidden while a forced state holds
	public void SetState(BehaviorState state)
	{
		this.state = state;
	}

	public void SetStateForced(BehaviorState state)
	{
		forced_state = state;
		forced = true;
	}

	public void CancelStateForced()
	{
		forced = false;
	}

	public Action GetAction()
	{
		return action;
	}

	public void SetAction(Action action)
	{
		this.action = action;
		action_time = Random.Range(action_time_min, action_time_max) * action_cooldown_coeff;
		action_changing = true;
	}

	// Next update checks at once
	public void ForceAction()
	{
		action_time = 0f;
	}

	// Reaction time coefficient (difficulty)
	public void SetActionCooldown(float coeff)
	{
		action_cooldown_coeff = coeff;
	}

	// True once after each new action
	public bool IsActionChanging()
	{
		bool changing = action_changing;
		action_changing = false;
		return changing;
	}

	public bool IsChecking()
	{
		return checking;
	}

	// Distance kept from the target when fleeing: throwers stay farther
	public float GetMaxPlayerDistance()
	{
		switch(type)
		{
		case Type.WAITER:
		case Type.CHEMIST:
		case Type.RIOT_GIRL:
		case Type.SOLDIER_FEMALE:
			return 6f;
		default:
			return 4f;
		}
	}
}
