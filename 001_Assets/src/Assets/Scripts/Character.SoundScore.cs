/*
 * Picks the impact, voice and blood sounds for a hit this character lands on another, and keeps
 * the attacker-side score and bonus bookkeeping through player_script. Each sound method first
 * chooses one main impact sound from the attacker's and the victim's state. It then adds blood
 * sounds keyed on the victim's damage_layer, which Damage moves, so the result depends on whether
 * Damage ran first. Unity callbacks at the end track whether the renderer is on screen and stop
 * all coroutines when the component is disabled.
 */
using UnityEngine;
using System.Collections;

public partial class Character : MonoBehaviour, HasAudioManager
{  //Any breakable object
    public enum Humor { NORMAL, HAPPY, NERVOUS, EXCITED };
    /// <summary>
    /// Explicit values give DEFAULT 0, SLICE 1, GUN 2, BIG_WEAPON 4 and SLICE_WEAPON 5; no member
    /// has the value 3.
    /// </summary>
    public enum DamageType { DEFAULT, SLICE, GUN = 2, BIG_WEAPON = 4, SLICE_WEAPON = 5 };
    /// <summary>
    /// IsPlayer treats the first four names as player characters and IsEnemyTag treats IA_DEFAULT,
    /// IA_LIGHT and IA_STRONG as ordinary enemies; BOSS is tested on its own by the IsBoss helpers.
    /// </summary>
    public enum Name { SERGEI, IVAN, NATASHA, BORIS, IA_DEFAULT, BOSS, NONE, IA_LIGHT, IA_STRONG, ALMA, ALMA1 };

    /// <summary>
    /// Called on the attacker with the victim as char_script; every sound plays through the victim,
    /// but the combo and charge branches read the attacker's punch, little_char and char_name.
    /// Branches are tried in order, so enemy bites and stabs win over blocking or helmet, and
    /// blocking wins over the combo state.
    /// </summary>
    public void ManagePunchSound(Character char_script, bool last_combo = true, bool dead_hit = false)
    {  //Punch or Shoot
        if (IsEnemyTag() && enemy_script != null && GetComponent<Enemy>().ai_type == AI.Type.FREAK)
        {
            char_script.PlaySound(Soundbank.bite_sound, Soundbank.Category.CHARACTER, Character.Name.NONE, false);
        }
        else if (IsEnemyTag() && enemy_script != null && GetComponent<Enemy>().ai_type == AI.Type.CRAZY_KNIFE)
        {
            char_script.PlaySound(Soundbank.stab_sound, Soundbank.Category.KNIFE, Character.Name.NONE, false);
        }
        else if (char_script.blocking)
        {  //Blocking
            if (char_script.IsCRS()) { char_script.PlaySound(Soundbank.punch_blocked_shield_sound, Soundbank.Category.CHARACTER, char_script.char_name, true); }
            else { char_script.PlaySound(Soundbank.punch_blocked_sound, Soundbank.Category.CHARACTER, char_script.char_name, true); }
        }
        else if (char_script.has_helmet_armor)
        {  //Punching on helmet
            if (char_script.IsCRS()) { char_script.PlaySound(Soundbank.punch_blocked_shield_sound, Soundbank.Category.CHARACTER, char_script.char_name, true); }
            else { char_script.PlaySound(Soundbank.punch_blocked_helmet_sound, Soundbank.Category.CHARACTER, char_script.char_name, true); }
        }
        else if (last_combo)
        {  //Combo
            // punch holds the attacker's combo step: 2, 3 and 4 each map to a finishing sound, and
            // any other step falls through to the charge or kick sound.
            if (punch == 2)
            {
                char_script.PlaySound(Soundbank.combo_side_sound, Soundbank.Category.CHARACTER, char_name, true);
            }
            else if (punch == 3)
            {
                char_script.PlaySound(Soundbank.combo_up_sound, Soundbank.Category.CHARACTER, char_name, true);
            }
            else if (punch == 4)
            {
                char_script.PlaySound(Soundbank.combo_stun_sound, Soundbank.Category.CHARACTER, char_name, true);
            }
            else if (little_char)
            {
                char_script.PlaySound(Soundbank.charge_sound, audio_manager.category, char_name, true);
                // Only dogs add the voice here, on about 80% of hits, since the roll must exceed
                // 0.2.
                if (IsDog() && Random.Range(0f, 1f) > 0.2f)
                {
                    char_script.PlaySound(Soundbank.vx_charge_sound, audio_manager.category, char_name, true);
                }
            }
            else
            {
                char_script.PlaySound(Soundbank.kick_sound, Soundbank.Category.CHARACTER, char_name, true);
            }
        }
        else if (little_char)
        {
            char_script.PlaySound(Soundbank.charge_sound, audio_manager.category, char_name, true);
            // Outside a combo the voice is added for any small character, not only dogs.
            if (Random.Range(0f, 1f) > 0.2f)
            {
                char_script.PlaySound(Soundbank.vx_charge_sound, audio_manager.category, char_name, true);
            }
        }
        else if (IsCRS())
        {
            char_script.PlaySound(Soundbank.punch_blocked_shield_sound, Soundbank.Category.CHARACTER, char_name, true);
        }
        else
        {
            char_script.PlaySound(Soundbank.punch_sound, Soundbank.Category.CHARACTER, char_name, true);
        }


        // These read the victim's layer as it is at call time; layer 1 and layer 2 are separate
        // checks and at most one can match.
        if (char_script.damage_layer == 1)
        {
            char_script.PlaySound(Soundbank.blood_d1_sound, Soundbank.Category.GLOBAL, Name.NONE, false);
        }

        if (char_script.damage_layer == 2)
        {
            char_script.PlaySound(Soundbank.blood_d2_sound, Soundbank.Category.GLOBAL, Name.NONE, false);
        }

        if (dead_hit) { char_script.PlaySound(Soundbank.blood_death_sound, Soundbank.Category.GLOBAL, Name.NONE, false); }
    }

    /// <summary>
    /// Guns, small weapons and holdable weapons sound through the weapon's own audio manager; only
    /// the last branch plays on the victim and adds blood sounds.
    /// </summary>
    protected void ManageWeaponSound(Character char_script, bool dead_hit, bool slashing = false)
    {  //Punch or Shoot
        if (weapon.IsGun() && !slashing)
        {
            // The shot is voiced with Name.SERGEI whoever shoots.
            weapon.PlaySound(Soundbank.shot_sound, Soundbank.Category.CHARACTER, Name.SERGEI, false);
        }
        else if (weapon.type == Weapon.Type.SMALL)
        {
            weapon.PlaySound(Soundbank.stab_sound, Soundbank.Category.CHARACTER, char_name, false);
        }
        else if (weapon.CanBeHold())
        {  //Sharp weapon hold
            weapon.audio_manager.FadeInLoop(Soundbank.stab_sound, 0.30f, Soundbank.Category.CHARACTER, char_name, false);
        }
        else
        {  //Hit or stab with a weapon
            if (weapon.type == Weapon.Type.BIG_HOLD)
            {//EXCEPTION
                // BIG_HOLD weapons loop the punch sound on the victim instead of playing it once.
                char_script.LoopSound(Soundbank.punch_sound, weapon.audio_manager.category, char_name, false);
            }
            else if (char_script.has_helmet_armor)
            {  //Punching on helmet
                if (char_script.IsCRS()) { char_script.PlaySound(Soundbank.punch_blocked_shield_sound, Soundbank.Category.CHARACTER, char_script.char_name, true); }
                else { char_script.PlaySound(Soundbank.punch_blocked_helmet_sound, Soundbank.Category.CHARACTER, char_script.char_name, true); }
            }
            else
            {
                char_script.PlaySound(Soundbank.punch_sound, weapon.audio_manager.category, char_name, false);
            }
            if (char_script.damage_layer == 1)
            {
                char_script.PlaySound(Soundbank.blood_d1_sound, Soundbank.Category.GLOBAL, Name.NONE, false);
            }
            if (char_script.damage_layer == 2)
            {
                char_script.PlaySound(Soundbank.blood_d2_sound, Soundbank.Category.GLOBAL, Name.NONE, false);
            }
            if (dead_hit) { char_script.PlaySound(Soundbank.blood_death_sound, Soundbank.Category.GLOBAL, Name.NONE, false); }
        }
    }

    /// <summary>
    /// Keeps the blocked and helmet precedence of ManagePunchSound, but an unblocked hit uses the
    /// focus sound and a killing blow uses the focus blood sound.
    /// </summary>
    protected void ManageFocusSound(Character char_script, bool dead_hit)
    {  //Punch or Shoot
        if (char_script.blocking)
        {  //Blocking
            char_script.PlaySound(Soundbank.punch_blocked_sound, Soundbank.Category.CHARACTER, char_script.char_name, true);
        }
        else if (char_script.has_helmet_armor)
        {  //Punching on helmet
            if (char_script.IsCRS()) { char_script.PlaySound(Soundbank.punch_blocked_shield_sound, Soundbank.Category.CHARACTER, char_script.char_name, true); }
            else { char_script.PlaySound(Soundbank.punch_blocked_helmet_sound, Soundbank.Category.CHARACTER, char_script.char_name, true); }
        }
        else
        {
            char_script.PlaySound(Soundbank.focus_sound, Soundbank.Category.CHARACTER, char_name, true);
        }

        ManageVXSound();

        if (char_script.damage_layer == 1)
        {
            char_script.PlaySound(Soundbank.blood_d1_sound, Soundbank.Category.GLOBAL, Name.NONE, false);
        }
        if (char_script.damage_layer == 2)
        {
            char_script.PlaySound(Soundbank.blood_d2_sound, Soundbank.Category.GLOBAL, Name.NONE, false);
        }
        if (dead_hit) { char_script.PlaySound(Soundbank.blood_focus_sound, Soundbank.Category.GLOBAL, Name.NONE, false); }
    }

    /// <summary>
    /// Only the four player characters shout, and the sound comes from this character, not the
    /// victim; with check_random the roll must exceed 0.45, about 55% of calls, and false plays it
    /// every time.
    /// </summary>
    protected void ManageVXSound(bool check_random = true)
    {
        if (IsPlayer())
        {
            if (!check_random || Random.Range(0f, 1f) > 0.45f)
            {
                if (char_name == Name.SERGEI)
                {
                    PlaySound(Soundbank.vx_focus_sergei_sound, Soundbank.Category.CHARACTER, char_name, true);
                }
                else if (char_name == Name.IVAN)
                {
                    PlaySound(Soundbank.vx_focus_ivan_sound, Soundbank.Category.CHARACTER, char_name, true);
                }
                else if (char_name == Name.NATASHA)
                {
                    PlaySound(Soundbank.vx_focus_natasha_sound, Soundbank.Category.CHARACTER, char_name, true);
                }
                else if (char_name == Name.BORIS)
                {
                    PlaySound(Soundbank.vx_focus_boris_sound, Soundbank.Category.CHARACTER, char_name, true);
                }
            }
        }
    }

    protected void ManageFocusWeaponSound(Character char_script, bool dead_hit)
    {  //Punch or Shoot
           // Uses the weapon's audio category and has no blocked or helmet variant.
           char_script.PlaySound(Soundbank.focus_sound, weapon.audio_manager.category, Name.NONE, false);
        // The shout chance here is about 70%, above the 55% of ManageVXSound.
        if (IsPlayer() && Random.Range(0f,1f) > 0.3f)
        {
            if (char_name == Name.SERGEI)
            {
                PlaySound(Soundbank.vx_focus_sergei_sound, Soundbank.Category.CHARACTER, char_name, false);
            }
            else if (char_name == Name.IVAN)
            {
                PlaySound(Soundbank.vx_focus_ivan_sound, Soundbank.Category.CHARACTER, char_name, false);
            }
            else if (char_name == Name.NATASHA)
            {
                PlaySound(Soundbank.vx_focus_natasha_sound, Soundbank.Category.CHARACTER, char_name, false);
            }
            else if (char_name == Name.BORIS)
            {
                PlaySound(Soundbank.vx_focus_boris_sound, Soundbank.Category.CHARACTER, char_name, false);
            }
        }

        if (char_script.damage_layer == 1)
        {
            char_script.PlaySound(Soundbank.blood_d1_sound, Soundbank.Category.GLOBAL, Name.NONE, false);
        }
        if (char_script.damage_layer == 2)
        {
            char_script.PlaySound(Soundbank.blood_d2_sound, Soundbank.Category.GLOBAL, Name.NONE, false);
        }
        if (dead_hit) { char_script.PlaySound(Soundbank.blood_focus_ground_sound, Soundbank.Category.GLOBAL, Name.NONE, false); }
    }

    /// <summary>
    /// Scores against this character itself; the private overload does the filtering.
    /// </summary>
    public void ManageScore(PlayerScore.ScoreType type)
    {
        ManageScore(type, this);
    }

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, this returns for null, for another player, or for
    /// any ally, including this one. Blocked hits and dead characters that are still vibrating are
    /// also skipped.
    /// </summary>
    private void ManageScore(PlayerScore.ScoreType type, Character c)
    {  //Attacker manages the score
        if (c == null || (c != this && c.type == Global.Tags.player || c.type == Global.Tags.ally))
        {
            return;  //Default hit
        }
        if (c.blocking)
        { //Block hit
            return;
        }
        if (c.GetLife() <= 0 && c.body_vibration_time > 0)
        {  //Dead Character
            return;
        }
        if (player_script != null)
        {
            player_script.AddScore(type);
            if (type == PlayerScore.ScoreType.WEAPON_REVERSE)
            {
                player_script.AddBonus(PlayerScore.BonusType.WEAPON_REVERSE);
            }
            else if (type == PlayerScore.ScoreType.FATALITY)
            {
                player_script.AddBonus(PlayerScore.BonusType.FATALITY);
            }
            else if (!c.grounded && c.last_attacker != null && c.last_attacker != this)
            {
                // Air-combo bonus when c is airborne and someone else hit it last, e.g. another
                // character launched it and this one strikes before it lands.
                player_script.AddBonus(PlayerScore.BonusType.OTHER_COMBO_AIR);
            }
        }
        // Written after the bonus check, so that check still sees the previous attacker;
        // characters without player_script set it too.
        c.last_attacker = this;
    }

    /// <summary>
    /// Characters without player_script can only qualify through light_berserk.
    /// </summary>
    protected bool HasPermaBoost()
    {
        return light_berserk || (player_script != null && player_script.syringue != null && player_script.syringue.type == Syringue.Type.GODMOTHER);
    }

    private void ManageBonus(PlayerScore.BonusType type)
    {  //Attacker manages the score
        if (player_script != null)
        {
            player_script.AddBonus(type);
        }
    }

    /// <summary>
    /// Hides the sprite and ground collider at once and destroys the whole parent object a second
    /// later; disabling the component within that second stops the coroutine, so no destroy
    /// happens.
    /// </summary>
    IEnumerator DestroyParent()
    {
        sprite_renderer.enabled = false;
        ground_box_collider.enabled = false;
        yield return new WaitForSeconds(1f);
        Destroy(transform.parent.gameObject);
    }

    public void ForceDestroy()
    {
        Destroy(transform.parent.gameObject);
    }

    /// <summary>
    /// CanTakeDamage refuses all damage while is_visible is false.
    /// </summary>
    void OnBecameVisible()
    {
        is_visible = true;
        visible_timer = 0;
    }

    void OnBecameInvisible()
    {
        is_visible = false;
        // Ordinary enemies get a 15 second visible_timer on leaving view; players, bosses, zombies
        // and camping enemies keep their current value.
        if (!IsPlayer() && !IsBoss() && !IsZombie() && !IsCamp()) { visible_timer = 15f; }
    }

    private void OnDisable()
    {
        // Stops every coroutine started on this component, such as ejection tumbles, tackles,
        // throws and DestroyParent, so their later steps never run.
        StopAllCoroutines();
    }
}
