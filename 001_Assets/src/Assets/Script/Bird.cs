/*
 * Swaps a perched idle animation for a flying one when something enters the trigger, then moves
 * the flying sprite upward with a random sideways speed. Once it has climbed fly_y above its
 * starting spot, it is either destroyed after its sound has finished or turned around to land.
 * Landing retraces the same slope downward while nothing is inside the trigger, and restores the
 * idle sprite once it drops below the spot.
 */
using UnityEngine;

public class Bird : MonoBehaviour
{
    public float speed = 1f;
    public Vector2 fly_x_random = Vector2.zero;
    public float fly_y = 10f;
    public bool destroy_after_fly = true;

    public AnimatedSprite idle_animation;
    public AnimatedSprite fly_animation;

    private AudioManager audio_manager;
    private AudioSource audio_source;

    private bool fly = false;
    private bool land = false;
    private float random_x = 0;

    private Vector2 spot;

    /// <summary>
    /// Counts colliders inside the trigger; landing is held while this is above zero.
    /// </summary>
    private int nb_colliders = 0;

   void Start()
    {
        spot = transform.position;
        audio_manager = GetComponent<AudioManager>();
        audio_source = GetComponent<AudioSource>();
        // The cast to int happens before the multiply, so y = 2.7 gives order -200.
        idle_animation.GetComponent<SpriteRenderer>().sortingOrder = (int)transform.position.y * -100;
        fly_animation.GetComponent<SpriteRenderer>().sortingOrder = (int)transform.position.y * -100;
    }

    void Update()
    {
        float delta = GameManager.delta;

        if (fly)
        {
            fly_animation.transform.Translate(random_x * delta, speed * delta, 0f);
            if (fly_animation.transform.position.y > spot.y + fly_y)
            {
                if (destroy_after_fly)
                {
                    if (!audio_source.isPlaying)
                        Destroy(gameObject);
                }
                else
                {
                    fly = false;
                    land = true;
                    fly_animation.GetComponent<SpriteRenderer>().flipX = !fly_animation.GetComponent<SpriteRenderer>().flipX;
                    idle_animation.GetComponent<SpriteRenderer>().flipX = fly_animation.GetComponent<SpriteRenderer>().flipX;
                }
            }
        }
        else if (land && nb_colliders == 0)
        {
            fly_animation.transform.Translate(-random_x * delta, -speed * delta, 0f);
            if (fly_animation.transform.position.y < spot.y)
            {
                // Snaps to the exact spot so each flight starts from the same height.
                fly_animation.transform.position = spot;
                land = false;
                idle_animation.gameObject.SetActive(true);
                fly_animation.gameObject.SetActive(false);
            }
        }
    }

    private void StartFly()
    {
        fly = true;
        idle_animation.gameObject.SetActive(false);
        fly_animation.gameObject.SetActive(true);
        // Sideways speed for this flight, drawn between fly_x_random.x and .y; a negative value
        // also flips the flying sprite.
        random_x = Random.Range(fly_x_random.x, fly_x_random.y);
        if (random_x < 0)
            fly_animation.GetComponent<SpriteRenderer>().flipX = true;
        audio_manager.PlaySound(Soundbank.fly_sound, Soundbank.Category.CHARACTER, Character.Name.NONE, false);
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        nb_colliders++;
        if (!fly)
        {
            land = false;
            StartFly();
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        nb_colliders--;
    }
}
