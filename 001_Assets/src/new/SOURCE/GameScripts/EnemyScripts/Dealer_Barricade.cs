using UnityEngine;
using System.Collections.Generic;

// Enemy shooting at the players from behind a destructible barricade.
public class DealerBarricade : MonoBehaviour {

    // Vector to eject a player which is get hurt.
    public Vector2 ejection_force = new Vector2(-12.0f, 3.0f);

    // Damage to deal to the tank
    public float damage = 10.0f;

    // Whether or not to activate the shoot (actual shooting is handled in animation).
    private bool activated = false;
    
    // Number of shoots in the current round of shooting.
    private int nb_shoots = 0;

    // Whether or not the barricade ia dead.
    private bool dead = false;

    // Animator handler.
    private Animator animator;

    // AudioManager component.
    private AudioManager audio_manager;

    // Destructible object (the enemy barricade is damaged by the player when an object player collides with the barricade).
    Destructible destructible;

    // Characters in the shoot radius.
    List<Player> players = new List<Player>();

    /// <summary>
    /// The Destructible is searched in children, so the barricade's life lives on a child object
    /// and Update reads it from there.
    /// </summary>
    private void Awake () {
        animator = GetComponent<Animator>();
        audio_manager = GetComponent<AudioManager>();
        destructible = GetComponentInChildren<Destructible>();
    }

    private void Update () {
        if (!activated) {
            return;
        }

        // The dead flag makes Die play only once, and clearing activated also stops Shoot and ends
        // the per-frame check.
        if (!dead && destructible.GetLife() <= 0.0f) {
            animator.Play("Die");
            dead = true;
            activated = false;
        }
    }

    protected void Talk() {
        animator.Play("Talk");
    }

    /// <summary>
    /// Once activated, talking no longer returns the animator to Idle, so the shooting animations
    /// are not cut off.
    /// </summary>
    protected void StopTalk() {
        if (activated) {
            return;
        }
        this.animator.Play("Idle");
    }

    protected void Shoot() {
        // Only the first player in the list who is alive and not punched is hit per shot. The
        // sound still plays when every listed player was skipped.
        if (players.Count == 0 || !activated) {
            return;
        }
        foreach (Player player in players) {
            if (player.IsDead() || player.punched) {
                continue;
            }
            player.SendMessage("HurtHard", this.ejection_force, SendMessageOptions.DontRequireReceiver);
            player.SendMessage("Damage", this.damage, SendMessageOptions.DontRequireReceiver);
            break;
        }
        audio_manager.PlaySound("Shoot", Soundbank.Category.CHARACTER, Character.Name.NONE, false, false);
    }

    protected void EndShoot() {
        animator.SetBool("Shoot", false);
        // A round is at most two shots: the first shot reloads with a 50% chance, and the second
        // always reloads.
        if (++nb_shoots >= 2 || Random.Range(0.0f, 1.0f) < 0.5f) {
            nb_shoots = 0;
            animator.SetTrigger("Reload");
        } else {
            animator.Play("Shoot", 0, 0.0f);
        }
    }

    // Some player got into the target zone
    private void OnTriggerEnter2D(Collider2D other) {
        // The Player is looked up from the collider's parent, so colliders without a parent are
        // ignored.
        if (other.tag != Global.Tags.player || other.transform.parent == null) {
            return;
        }
        Player player = other.transform.parent.GetComponentInChildren<Player>();
        if (!players.Contains(player)) {
            players.Add(player);
        }
    }

    // Some player got out of the target zone
    private void OnTriggerExit2D(Collider2D other) {
        if (other.tag != Global.Tags.player || other.transform.parent == null) {
            return;
        }
        Player player = other.transform.parent.GetComponentInChildren<Player>();
        if (players.Contains(player)) {
            players.Remove(player);
        }
    }

    /// <summary>
    /// Destructible.CheckObjects can reach this through its "Activate" message once the linked
    /// destructible breaks.
    /// </summary>
    private void Activate() {
        activated = true;
        this.animator.Play("Reload");
    }
}
