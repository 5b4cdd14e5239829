/*
 * Once per second, counts living characters on the GroundHitbox layer within 3 units to the right
 * and left of this ground box, excluding itself and anything tagged player or ally. It passes the
 * counts to the parent's Player through UpdateDetection, with x as the right count and y as the
 * left count.
 */
using UnityEngine;

public class DetectionZone : MonoBehaviour
{  //For the ground_box of the player
    private float detection_time = 1f;
    private float detection_cooldown;
    private float detection_range = 3f;
    private Player char_script;
    private RaycastHit2D[] global_hits = new RaycastHit2D[Global.nb_raycast];

    // Use this for initialization
    void Start()
    {
        char_script = transform.parent.GetComponentInChildren<Player>();
    }

    // Update is called once per frame
    void Update()
    {
        // detection_cooldown starts at 0, so the first Update scans at once; resetting it to
        // detection_time keeps about one scan per second.
        detection_cooldown -= GameManager.delta;
        if (detection_cooldown <= 0f)
        {
            detection_cooldown = detection_time;
            Vector2 nb = Vector2.zero;
            Vector2 pos = transform.position;
            // The buffer holds Global.nb_raycast hits, which caps the count per side. Dead
            // characters (GetLife() <= 0) and colliders with no Character under their parent are
            // skipped.
            int size = Physics2D.LinecastNonAlloc(pos, new Vector2(pos.x + detection_range, pos.y), global_hits, 1 << LayerMask.NameToLayer("GroundHitbox"));
            for (int i = 0; i < size; i++)
            {
                RaycastHit2D hit = global_hits[i];
                if (hit.collider == null || hit.collider.transform.parent == null || hit.collider.gameObject.GetInstanceID() == gameObject.GetInstanceID() || hit.collider.tag == Global.Tags.player || hit.collider.tag == Global.Tags.ally)
                { continue; }
                Character hit_char_script = hit.collider.transform.parent.GetComponentInChildren<Character>();
                if (hit_char_script == null || hit_char_script.GetLife() <= 0)
                { continue; }
                nb.x += 1;
            }
            size = Physics2D.LinecastNonAlloc(pos, new Vector2(pos.x - detection_range, pos.y), global_hits, 1 << LayerMask.NameToLayer("GroundHitbox"));
            for (int i = 0; i < size; i++)
            {
                RaycastHit2D hit = global_hits[i];
                if (hit.collider == null || hit.collider.tag == Global.Tags.player || hit.collider.tag == Global.Tags.ally || hit.collider.gameObject.GetInstanceID() == gameObject.GetInstanceID())
                { continue; }
                Character hit_char_script = hit.collider.transform.parent.GetComponentInChildren<Character>();
                if (hit_char_script == null || hit_char_script.GetLife() <= 0)
                { continue; }
                nb.y += 1;
            }
            char_script.UpdateDetection(nb);
        }
    }
}
