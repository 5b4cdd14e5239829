/*
 * Turns the object each frame to face its sibling Joint as a flat z rotation, while the sibling
 * GroundHitbox follows its x at the y it had at start.
 */
using UnityEngine;

public class PunchingBall : MonoBehaviour {

    private float locked_y;
    private GameObject ground_box;
    private GameObject joint;

    void Start() {
        ground_box = transform.parent.FindChild("GroundHitbox").gameObject;
        locked_y = ground_box.transform.position.y;
        joint = transform.parent.FindChild("Joint").gameObject;
    }

    void Update() {
        Vector2 joint_pos = joint.transform.position;
        this.transform.LookAt(joint_pos);
        Vector3 direction;
        direction = transform.rotation.eulerAngles;
        // LookAt sets x and y angles; the x angle offset by 270 degrees becomes the z angle,
        // negated when y is below 180.
        direction.z = (direction.x - 270f) * ((direction.y < 180f) ? -1 : 1);
        direction.x = direction.y = 0;
        this.transform.rotation = Quaternion.Euler(direction);
        UpdateBoxes();
    }

    private void UpdateBoxes() {
        Vector2 pos = transform.position;
        ground_box.transform.position = new Vector2(pos.x, locked_y);
    }

    protected void Hurt(Vector2 ejection_force) {
        GetComponent<Rigidbody2D>().AddForce(ejection_force);
    }
}
