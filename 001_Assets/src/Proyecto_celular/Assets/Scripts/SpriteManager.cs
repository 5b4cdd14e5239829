/*
 * Streams decor horizontally. Objects tagged "Decor" start disabled when they lie more than two
 * viewport widths to the right, and Update enables each one once its left edge comes within that
 * range. CheckSprites removes decors left behind the camera or a given x, destroying the parent
 * when the decor is its only child. With a non-zero limit it also clears corpses. The decor list
 * is static and shared by every instance and by the static methods. Destroyed entries are dropped
 * whenever a loop meets them, including entries left from earlier scenes.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpriteManager : MonoBehaviour
{
    static List<GameObject> decors = new List<GameObject>();

    void Start ()
    {
        GameObject[] Decors = GameObject.FindGameObjectsWithTag("Decor");
        foreach (GameObject Decor in Decors)
        {
            if (Camera.main.WorldToViewportPoint(Decor.transform.position).x > 2f)
                Decor.SetActive(false);

            decors.Add(Decor);
        }
    }

    void Update()
    {
        for (int i = 0; i < decors.Count; i++)
        {
            GameObject decor = decors[i];
            if (decor == null)
            {
                // RemoveAt(i--) keeps the index on the element that moves into this slot.
                decors.RemoveAt(i--);
                continue;
            }
            if (!decor.activeSelf)
            {
                Vector3 pos = decor.transform.position;
                // Uses the left edge, the centre minus half the renderer width, so a wide sprite
                // is enabled before its centre enters range.
                pos.x -= decor.transform.GetComponent<Renderer>().bounds.size.x / 2;
                if (!decor.activeSelf)
                {
                    if (Camera.main.WorldToViewportPoint(pos).x < 2f)
                        decor.SetActive(true);
                }
            }
        }
    }

    public static void CheckSprites(float limit_min)
    {
        if (GameManager.current_scene == "Level 7-3")
            return;

        for (int i = 0; i < decors.Count; i++)
        {
            GameObject decor = decors[i];
            if (decor != null)
            {
                float sprite_width = decor.GetComponent<Renderer>().bounds.size.x;

                if (decor.activeSelf && !decor.GetComponent<Renderer>().isVisible)
                {
                    // A limit of 0 means the camera's left edge. Otherwise a decor goes once its
                    // right edge is left of the limit. For example, with limit 100 and width 20 it
                    // is removed once its centre drops below 90. Only enabled decors that no
                    // camera currently renders are tested.
                    if (limit_min == 0 ?
                        Camera.main.WorldToViewportPoint(decor.transform.position).x < 0 :
                        decor.transform.position.x < limit_min - sprite_width / 2)
                    {
                        if (decor.transform.parent != null && decor.transform.parent.childCount == 1)
                            Destroy(decor.transform.parent.gameObject);
                        else
                            Destroy(decor);

                        decors.RemoveAt(i--);
                        continue;
                    }
                }

                if (!decor.activeSelf)
                {
                    if (Camera.main.WorldToViewportPoint(decor.transform.position).x < 2f)
                        decor.SetActive(true);
                }
            }
            else
            {
                decors.RemoveAt(i--);
                continue;
            }
        }

        if (limit_min != 0)
            CheckCorpses(limit_min);
    }

    public static void CheckCorpses(float limit_min)
    {
        GameObject[] Corpses = GameObject.FindGameObjectsWithTag(Global.Tags.dead_body);
        if (Corpses != null)
        {
            foreach (GameObject Corpse in Corpses)
            {
                if (Corpse.transform.parent != null)
                {
                    // Corpses more than 10 units left of the limit have their parent destroyed.
                    // Corpses with no parent are left alone.
                    if (Corpse.transform.position.x < limit_min - 10f)
                        Destroy(Corpse.transform.parent.gameObject);
                    else
                        continue;
                }
            }
        }
    }

    /// <summary>
    /// Only purges destroyed entries from the decor list.
    /// </summary>
    public static void ForceCheckSprites(float limit_min)
    {
        for (int i = 0; i < decors.Count; i++)
        {
            GameObject decor = decors[i];
            if (decor == null)
            {
                decors.RemoveAt(i--);
                continue;
            }
        }
    }
}
