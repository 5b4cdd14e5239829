/*
 * Swings this object's z rotation back and forth: when the Euler angle passes +max_rotation or
 * -max_rotation (above 360 - max_rotation), dir flips sign.
 */
using UnityEngine;

public class Balance : MonoBehaviour
{
    public float max_rotation = 30;
    public float speed = 10;
    public int dir = -1;

    void Update()
    {
        Vector3 angles = transform.rotation.eulerAngles;

        if (angles.z < (360 - max_rotation) && angles.z > 180)
        {
            dir = 1;
        }
        else if (angles.z > max_rotation && angles.z < 180)
        {
            dir = -1;
        }

        angles.z += dir * speed * GameManager.delta;
        transform.rotation = Quaternion.Euler(angles);
    }
}
