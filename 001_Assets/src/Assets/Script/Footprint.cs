/*
 * Drives two child particle systems that leave left and right footprints while the parent
 * Character moves inside a trigger tagged FootprintZone. Entering a zone starts the systems and
 * allows emission. Update turns emission on while the character's move vector is non-zero, turns
 * it off when the character stops or emission is disallowed, and rotates the prints to match the
 * horizontal direction. Init must run to find the Character; until then Update does nothing.
 */
using UnityEngine;

public class Footprint : MonoBehaviour {
    private ParticleSystem left_foot;
    private ParticleSystem right_foot;

    private Character char_script;

    /// <summary>
    /// can_emit says whether prints are allowed and is set by the zone triggers and Pause/Resume;
    /// activated tracks whether emission is on, so it is toggled only on changes.
    /// </summary>
    private bool can_emit = false;
    private bool activated = false;
    private int current_dir = 1;

    void Awake () {
        left_foot = transform.FindChild("FootprintsLeft").GetComponent<ParticleSystem>();
        right_foot = transform.FindChild("FootprintsRight").GetComponent<ParticleSystem>();
    }

    void Start()
    {
        left_foot.GetComponent<Renderer>().sortingLayerName = "Particles";
        left_foot.GetComponent<Renderer>().sortingOrder = 5;
        right_foot.GetComponent<Renderer>().sortingLayerName = "Particles";
        right_foot.GetComponent<Renderer>().sortingOrder = 5;

        Deactivate();
    }

    public void Init () {
        char_script = transform.parent.GetComponent<Character>();

        can_emit = false;
        Deactivate();
    }
	
	void Update () {
        if (char_script == null)
            return;

        if (!can_emit)
        {
            if(activated)
                Deactivate();
        }

	    if (char_script.move != Vector2.zero)
        {
            if (!activated && can_emit)
                Activate();
            transform.position = transform.parent.position;
            if (current_dir != char_script.dir_x)
            {
                current_dir = char_script.dir_x;
                // Pi radians turns the prints half a turn when the character faces -1.
                float rot = current_dir == -1 ? Mathf.PI : 0;
                left_foot.startRotation = rot;
                right_foot.startRotation = rot;
            }
        }
        else if (can_emit)
        {
            Deactivate();
        }
    }

    public void Activate()
    {
        activated = true;
        var emission = left_foot.emission;
        emission.enabled = true;
        emission = right_foot.emission;
        emission.enabled = true;
    }

    public void Deactivate()
    {
        activated = false;
        var emission = left_foot.emission;
        emission.enabled = false;
        emission = right_foot.emission;
        emission.enabled = false;
    }

    public void Pause () {
        can_emit = false;
    }

    public void Resume () {
        can_emit = true;
    }

    void OnTriggerEnter2D(Collider2D other) {
        if (other.tag == "FootprintZone") {
            if(!left_foot.isPlaying) {
                left_foot.Play();
                right_foot.Play();
            }
            can_emit = true;
        }
    }

    void OnTriggerExit2D(Collider2D other) {
        if (other.tag == "FootprintZone") {
            can_emit = false;
        }
    }
}
