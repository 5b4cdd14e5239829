/*
 * Every 0.1 seconds, while its Enemy is grounded, controllable and not punched, linecasts ahead
 * over the punch range and calls Detect on the first damageable character. If nothing lies ahead,
 * it checks behind and turns around first.
 */
using UnityEngine;

public class Detector : MonoBehaviour
{
    public Enemy script;
    private float update_interval = 0.1f;
    private float update_time;
    private float collider_width;
    private RaycastHit2D[] hits = new RaycastHit2D[1];
    

    // Use this for initialization
    void Start()
    {
        collider_width = Global.ground_box_collider_size.x;
        update_time = update_interval;
    }

    // Update is called once per frame
    void Update()
    {
        if (!script.controls_activated || script.punched || !script.grounded) { return; }
        update_time -= GameManager.delta;
        if (update_time <= 0)
        {
            // Adding the interval keeps the 0.1 s cadence; the timer pauses whenever the guard
            // above returns.
            update_time += update_interval;
        }
        else
        {
            return;
        }

        Vector2 pos = script.ground_box.transform.position;
        // The cast starts half a collider width out, so it misses the enemy's own ground box. With
        // width 1, punch_range 2 and dir_x 1, it spans pos.x + 0.5 to pos.x + 2.5. The one-slot
        // buffer keeps only the first hit.
        int size = Physics2D.LinecastNonAlloc(new Vector2(pos.x + collider_width / 2 * script.dir_x, pos.y), new Vector2(pos.x + (script.punch_range + collider_width / 2) * script.dir_x, pos.y), hits, 1 << LayerMask.NameToLayer("GroundHitbox"));
        Character char_script;
        if (size > 0)
        {
            char_script = hits[0].collider.transform.parent.GetComponentInChildren<Character>();
            if (char_script != null && char_script.CanTakeDamage(script))
            {
                script.Detect(char_script);
            }
        }
        else
        {
            // Runs only when nothing was hit ahead; a non-damageable hit ahead still prevents this
            // rear check.
            size = Physics2D.LinecastNonAlloc(new Vector2(pos.x + collider_width / 2 * -script.dir_x, pos.y), new Vector2(pos.x + (script.punch_range + collider_width / 2) * -script.dir_x, pos.y), hits, 1 << LayerMask.NameToLayer("GroundHitbox"));
            if (size > 0)
            {
                char_script = hits[0].collider.transform.parent.GetComponentInChildren<Character>();
                if (char_script != null && char_script.CanTakeDamage(script))
                {
                    script.Flip();
                    script.Detect(char_script);
                }
            }
        }
    }
}
