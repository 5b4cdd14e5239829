/*
 * Moves a background train sprite through a single out-and-back trip after Activate. It travels
 * right until it is past the camera centre and off-screen, waits time_before_coming_back, then
 * travels left and destroys its object once it is past the camera and unseen again. The moving
 * field holds the phase: 1 for right, 0 for waiting and -1 for left. Nothing advances before
 * Activate or during a scene transition.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrainBackground : MonoBehaviour
{
    public float left_to_right_speed = 0f;
    public float time_before_coming_back = 0f;
    public float right_to_left_speed = 0f;

    public SpriteRenderer train;

    bool activated = false;
    [HideInInspector] public int moving = 0;
    float timer = 0f;

    void Activate()
    {
        activated = true;
        moving = 1;

        timer = time_before_coming_back;
    }

    void Update()
    {
        if (!activated || GameManager.scene_transition) {
            return;
        }

        if (moving == 0) {
            timer -= GameManager.delta;
            if (timer <= 0f) {
                moving = -1;
            }
        } else if (moving == 1) {
            transform.Translate(new Vector3(left_to_right_speed * GameManager.delta, 0, 0));
            if (transform.position.x > Camera.main.transform.position.x && !train.isVisible) {
                moving = 0;
            }
        } else if (moving == -1) {
            transform.Translate(new Vector3(-right_to_left_speed * GameManager.delta, 0, 0));
            if (transform.position.x < Camera.main.transform.position.x && !train.isVisible) {
                Destroy(gameObject);
            }
        }
    }
}
