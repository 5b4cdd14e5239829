/*
 * Damages and knocks back characters that enter its trigger. In ground mode it only hits grounded
 * characters and ejects them along the ground; otherwise it hurts airborne targets with a force
 * but misses dashing or ground-slashing ones. Dead, frozen and already punched characters are
 * ignored.
 */
using UnityEngine;

public class StrikerDecor : MonoBehaviour
{
    public bool hit_ground = true;
    public Vector2 ejection = new Vector2(8f, 4f);
    public float damage = 1f;

    void OnTriggerEnter2D(Collider2D other)
    {
        // The Character is looked up from the collider's parent, so colliders without a parent are
        // ignored.
        if (other.transform.parent == null)
        {
            return;
        }

        Character character = other.transform.parent.GetComponentInChildren<Character>();
        if (character == null || character.IsDead() || character.freeze_cooldown > 0f || (character.IsDashing() && !hit_ground) || (hit_ground && !character.grounded) || character.punched || (!hit_ground && character.IsSlashingGround()))
        {
            return;
        }

        character.PlaySound(Soundbank.punch_sound, Soundbank.Category.GIRDER, Character.Name.SERGEI, true);

        if (hit_ground)
        {
            character.EjectionGround(ejection);
        }
        else
        {
            character.HurtForce(ejection);
        }

        character.Damage(damage);
    }
}
