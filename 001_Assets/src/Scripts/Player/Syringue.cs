/*
 * Drives one player's syringe HUD. InitSyringue applies a syringe type's stats and shows that
 * type's child graphic, restores any drug quantity saved in PlayerPrefs, and rolls how many
 * injections are allowed before the syringe turns insalubrious. Other code changes drug_quantity,
 * and Update redraws the fill mask and the per-slot gauge markers from it every frame. Fill,
 * EndFill and AnimateFull drive the Animator, which is only found once InitSyringue has run.
 */
using UnityEngine;
using UnityEngine.UI;

public class Syringue : MonoBehaviour
{
    private State current_state;

    private int player;

    private Transform syringue_transform;
    private RectTransform syringue_gauge, syringue_gauge_off;
    private RectTransform[] gauges;

    private Animator anim;

    /// <summary>
    /// Mask height, mask y and GaugesOFF y as they were at initialisation; Update computes every
    /// position as an offset from them.
    /// </summary>
    private float init_height, init_mask_pos_y, init_pos_y;

    public Sprite[] syringe_sprites;


    [HideInInspector]
    public Type type;
    [HideInInspector]
    public float drug_quantity, drug_max_quantity;
    [HideInInspector]
    public bool can_heal = true, can_berserk = true;
    [HideInInspector]
    public int nb_slots = 3, slot_quantity = 10,
        life_gain = 10, berserk_time = 10;
    [HideInInspector]
    public float sample_speed = 5.0f;

    /// <summary>
    /// Injections counted while still GOOD, and the randomly rolled count that switches the state.
    /// </summary>
    private int nb_injections_max, nb_injections;
    private Vector2 nb_injections_interval = new Vector2(2, 3);
    private float infection_probability, infection_probability_add = 0.1f;
    public float max_scale = 1.5f;


    private void Awake()
    {
        // These lookups cover only the default graphic, and InitSyringue replaces all of them;
        // GetComponentsInChildren also returns the Gauges object's own RectTransform.
        syringue_transform = transform.FindChild("Background").FindChild("Syringue");
        syringue_gauge = transform.FindChild("Background").FindChild("Syringue").FindChild("Mask").GetComponent<RectTransform>();
        syringue_gauge_off = syringue_gauge.FindChild("GaugesOFF").GetComponent<RectTransform>();
        gauges = transform.FindChild("Background").FindChild("Syringue").FindChild("Gauges").GetComponentsInChildren<RectTransform>();
    }

    public void InitSyringue(int controller, Type type)
    {
        this.type = type;

        player = controller;

        // Hides the graphic from the previous lookup, so an earlier choice does not stay visible
        // next to the new one.
        syringue_transform.gameObject.SetActive(false);
        
        switch (type)
        {
			
			// Default shares the KREMLIN_COLONEL block, so any value without its own case gets
			// those stats.
			default:
            case Type.KREMLIN_COLONEL:
                can_heal = can_berserk = true;
                nb_slots = 3;
                slot_quantity = 10;
                life_gain = 10;
                berserk_time = 10;
                sample_speed = 5.0f;
                syringue_transform = transform.FindChild("Background").FindChild("Syringue");
                syringue_transform.gameObject.SetActive(true);
                break;
			
            case Type.PURPLE_RAIN:
                can_heal = can_berserk = true;
                nb_slots = 1;
                slot_quantity = 30;
                life_gain = 20;
                berserk_time = 15;
                sample_speed = 40.0f;
                syringue_transform = transform.FindChild("Background").FindChild("Syringue_Purple_Rain");
                syringue_transform.gameObject.SetActive(true);
                break;
			
			case Type.ROSE_KENNEDY:
                can_heal = can_berserk = true;
                nb_slots = 2;
                slot_quantity = 15;
                life_gain = 10;
                berserk_time = 10;
                sample_speed = 5.0f;
                syringue_transform = transform.FindChild("Background").FindChild("Syringue_Rose_Kennedy");
                syringue_transform.gameObject.SetActive(true);
                break;
			
            case Type.GREYHOUND:
                can_heal = false;
                can_berserk = true;
                nb_slots = 1;
                slot_quantity = 30;
                berserk_time = 20;
                sample_speed = 5.0f;
                syringue_transform = transform.FindChild("Background").FindChild("Syringue_Greyhound");
                syringue_transform.gameObject.SetActive(true);
                break;
			
            case Type.BLUE_LAGOON:
                can_heal = true;
                can_berserk = false;
                nb_slots = 3;
                slot_quantity = 10;
                life_gain = 15;
                sample_speed = 5.0f;
                syringue_transform = transform.FindChild("Background").FindChild("Syringue_Blue_Lagoon");
                syringue_transform.gameObject.SetActive(true);
                break;
			
            case Type.WHITE_RUSSIAN:
                can_heal = can_berserk = true;
                nb_slots = 2;
                slot_quantity = 15;
                life_gain = 10;
                berserk_time = 10;
                sample_speed = 5.0f;
                syringue_transform = transform.FindChild("Background").FindChild("Syringue_White_Russian");
                syringue_transform.gameObject.SetActive(true);
                break;
			
            case Type.ORANGE_TUNDRA:
                can_heal = can_berserk = true;
                nb_slots = 2;
                slot_quantity = 30;
                life_gain = 10;
                berserk_time = 10;
                sample_speed = 5.0f;
                syringue_transform = transform.FindChild("Background").FindChild("Syringue_Orange_Tundra");
                syringue_transform.gameObject.SetActive(true);
                break;
			
            case Type.BLOODY_MARY:
                can_heal = can_berserk = true;
                nb_slots = 2;
                slot_quantity = 15;
                life_gain = 10;
                berserk_time = 10;
                sample_speed = 5.0f;
                syringue_transform = transform.FindChild("Background").FindChild("Syringue_Bloody_Mary");
                syringue_transform.gameObject.SetActive(true);
                break;
			
            case Type.BLACK_WIDOW:
                can_heal = can_berserk = true;
                nb_slots = 1;
                slot_quantity = 30;
                life_gain = 40;
                berserk_time = 15;
                sample_speed = 5.0f;
                syringue_transform = transform.FindChild("Background").FindChild("Syringue_Black_Widow");
                syringue_transform.gameObject.SetActive(true);
                break;
			
            case Type.MOSCOW_MULE:
                can_heal = can_berserk = true;
                nb_slots = 1;
                slot_quantity = 30;
                life_gain = 10;
                berserk_time = 5;
                sample_speed = 5.0f;
                syringue_transform = transform.FindChild("Background").FindChild("Syringue_Moscow_Mule");
                syringue_transform.gameObject.SetActive(true);
                break;
			
			case Type.GODMOTHER:
				can_heal = true;
				can_berserk = false;
				nb_slots = 3;
				slot_quantity = 10;
				life_gain = 10;
				sample_speed = 10.0f;
				syringue_transform = transform.FindChild("Background").FindChild("Syringue_Godmother");
                syringue_transform.gameObject.SetActive(true);
				break;
        }

        // Mask, GaugesOFF, gauge markers and Animator are all looked up again under the chosen
        // child; each direct child of Gauges becomes one marker, in child order.
        syringue_gauge = syringue_transform.FindChild("Mask").GetComponent<RectTransform>();
        syringue_gauge_off = syringue_gauge.FindChild("GaugesOFF").GetComponent<RectTransform>();
        var _gauges = syringue_transform.FindChild("Gauges");
        gauges = new RectTransform[_gauges.childCount];
        int i = 0;
        foreach (Transform child in _gauges)
            gauges[i++] = child.GetComponent<RectTransform>();
        anim = syringue_transform.GetComponent<Animator>();
        init_height = syringue_gauge.sizeDelta.y;
        init_mask_pos_y = syringue_gauge.anchoredPosition.y;
        init_pos_y = syringue_gauge_off.anchoredPosition.y;

        // Capacity is slots times slot size, e.g. PURPLE_RAIN gives 1 × 30 = 30 and ROSE_KENNEDY
        // gives 2 × 15 = 30.
        drug_max_quantity = nb_slots * slot_quantity;
        // A saved quantity is used once: it is clamped to the new capacity and its key deleted, so
        // 45 saved into a 30-unit syringe gives 30; -1 means nothing was saved, and the syringe
        // then starts full.
        float q = PlayerPrefs.GetFloat(Global.string_drug + controller, -1);
        if (q != -1)
        {
            drug_quantity = (q > drug_max_quantity) ? drug_max_quantity : q;
            PlayerPrefs.DeleteKey(Global.string_drug + controller);
        }
        else drug_quantity = drug_max_quantity;

        nb_injections = 0;
        // Integer Random.Range excludes its upper bound, so the +1 makes the roll 2 or 3.
        nb_injections_max = Random.Range(
            (int)nb_injections_interval.x, (int)nb_injections_interval.y + 1);
        
        infection_probability = 0.0f;

        // syringe_sprites needs index 0 for the default look and index 1 for the golden one.
        if (Toolbox.IsUnlockedSyringeDisplay(Display.GOLDEN))
        {
            syringue_transform.GetComponent<Image>().sprite = syringe_sprites[1];
        }
        else
        {
            syringue_transform.GetComponent<Image>().sprite = syringe_sprites[0];
        }

        foreach (RectTransform gauge in gauges)
            gauge.gameObject.SetActive(false);

        // In these two scenes the syringe is made fully transparent but is still initialised and
        // updated.
        if (GameManager.current_scene == "Tutorial" || GameManager.current_scene == "Level 0-1")
            syringue_transform.GetComponent<CanvasGroup>().alpha = 0.0f;
    }


    private void Update()
    {
		// player stays 0 until InitSyringue sets a controller, so no drawing and no division by a
		// zero capacity happen before then.
		if (player == 0)
			return;
		
        // The mask slides down by the empty fraction of its height, and its child GaugesOFF rises
        // by the same amount so it stays put on screen; with init_height 100 and 15 of 30 units,
        // the mask drops 50 and GaugesOFF rises 50.
        syringue_gauge.anchoredPosition = new Vector2(
            syringue_gauge.anchoredPosition.x,
            init_mask_pos_y + init_height * (-1 + drug_quantity / drug_max_quantity));
        syringue_gauge_off.anchoredPosition = new Vector2(
            syringue_gauge_off.anchoredPosition.x,
            init_pos_y +
            init_height * (1 - drug_quantity / drug_max_quantity)
            );
        
        // Marker i is shown once the quantity covers i + 1 slots: with 3 slots of 10, a quantity
        // of 20 shows markers 0 and 1; SetActive is called only when the state changes.
        for (int i = 0; i < gauges.Length; ++i)
        {
            RectTransform rt = gauges[i];

            if (drug_quantity >= ((i+1) * drug_max_quantity / nb_slots))
            {
                if (!rt.gameObject.activeSelf)
                    rt.gameObject.SetActive(true);
            }
            else
            {
                if (rt.gameObject.activeSelf)
                    rt.gameObject.SetActive(false);
            }
        }
    }


    /// <summary>
    /// While GOOD, each call counts one injection and switches to INSALUBRIOUS when the rolled
    /// count is reached, still returning false. After that, each call adds 0.1 before rolling, so
    /// the odds go 0.1, 0.2 and so on.
    /// </summary>
    private bool CheckInfection()
    {
        if (current_state == State.INSALUBRIOUS)
        {
            infection_probability += infection_probability_add;
            if (Random.Range(0.0f, 1.0f) < infection_probability)
                return true;
        }
        else
        {
            if (++nb_injections == nb_injections_max)
                current_state = State.INSALUBRIOUS;
        }

        return false;
    }

    public bool IsFull()
    {
        return drug_quantity >= drug_max_quantity;
    }

    public void Fill()
    {
        // When nothing more fits, Full is triggered instead of starting Fill.
        if (!IsFull())
            anim.SetBool("Fill", true);
        else
            anim.SetTrigger("Full");
    }

    public void EndFill()
    {
        // Guarded so that a call before InitSyringue, or before the Animator is initialised, does
        // nothing.
        if (anim != null && anim.isInitialized)
            anim.SetBool("Fill", false);
    }

    public void AnimateFull()
    {
        anim.SetTrigger("Full");
    }


    /// <summary>
    /// Returns the position in enum declaration order, the same order as PlayerSelection's list; it
    /// returns 0 if no value matches.
    /// </summary>
    public static int GetSyringeIndex(Type syringe_type)
    {
        int i = 0;

        foreach (Type t in System.Enum.GetValues(typeof(Type)))
        {
            if (t == syringe_type)
                return i;
            else
                ++i;
        }

        return 0;
    }


    private enum State
    {
        GOOD, INSALUBRIOUS
    }

    public enum Display
    {
        DEFAULT, GOLDEN
    }

    public enum Type
    {
        /// <summary>
        /// This order sets the indices used by GetSyringeIndex and the menu's sprite arrays, so
        /// reordering the values shifts both.
        /// </summary>
        KREMLIN_COLONEL, ROSE_KENNEDY, PURPLE_RAIN, BLUE_LAGOON,
		WHITE_RUSSIAN, BLOODY_MARY, ORANGE_TUNDRA, GREYHOUND, BLACK_WIDOW,
        MOSCOW_MULE, GODMOTHER
    }
}
