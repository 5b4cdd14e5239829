/*
 * Keeps the object at its initial local offset from the main camera, repositioned in LateUpdate
 * each frame.
 */
using UnityEngine;

public class FollowCamera : MonoBehaviour {
    private Transform cam;

    private Vector2 local_pos = Vector2.zero;

	void Start () {
        local_pos = transform.localPosition;
        cam = Camera.main.transform;
    }

    void LateUpdate()
    {
        transform.position = new Vector2(cam.position.x + local_pos.x, cam.position.y + local_pos.y);
    }
}
