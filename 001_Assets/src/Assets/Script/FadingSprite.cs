/*
 * Grows or shrinks a sprite at a random rate while its opacity rises toward opacity_max, turning
 * back down when reverse is set. After a random timer it restarts from opacity_min and size_min
 * with fresh random speeds.
 */
using UnityEngine;

public class FadingSprite : MonoBehaviour
{
    public Vector2 timer_random = Vector2.zero;

    public float opacity_min;
    public float opacity_max;
    public float size_min = 1f;

    public Vector2 opacity_speed_random = Vector2.zero;
    public Vector2 size_speed_random = Vector2.zero;

    public int dir = 1;
    public bool reverse = true;

    private float timer;
    private float current_time;
    private float current_opacity_speed;
    private float current_opacity;
    private float current_size_speed;
    private float current_size = 1f;

    private SpriteRenderer sprite_renderer;

    void Awake()
    {
        sprite_renderer = GetComponent<SpriteRenderer>();
    }

    void Start()
    {
        timer = Random.Range(timer_random.x, timer_random.y);
        current_opacity_speed = Random.Range(opacity_speed_random.x, opacity_speed_random.y);
        current_size_speed = Random.Range(size_speed_random.x, size_speed_random.y);
        current_opacity = sprite_renderer.color.a;
        current_size = transform.localScale.x;
    }

    void Update()
    {
        current_size += current_size_speed * GameManager.delta;
        transform.localScale = new Vector3(current_size, current_size, 1);

        // Below opacity_min the value is held at the minimum, and the color is written only while
        // inside the range, so the shown alpha keeps its last in-range value at either end.
        current_opacity += current_opacity_speed * dir * GameManager.delta;
        if (current_opacity < opacity_min)
        {
            current_opacity = opacity_min;
        }
        else if (current_opacity > opacity_max)
        {
            // Past opacity_max, reverse turns the fade downward; otherwise only this component is
            // destroyed, leaving the sprite at its last size and opacity.
            if(reverse)
                dir = -1;
            else
                Destroy(this);
        }
        else
        {
            sprite_renderer.color = new Color(1f, 1f, 1f, current_opacity);
        }

        current_time += GameManager.delta;
        if(current_time >= timer)
        {
            Reset();
        }
    }

    private void Reset()
    {
        current_time = 0;
        timer = Random.Range(timer_random.x, timer_random.y);
        dir = 1;
        current_opacity_speed = Random.Range(opacity_speed_random.x, opacity_speed_random.y);
        current_size_speed = Random.Range(size_speed_random.x, size_speed_random.y);
        current_opacity = opacity_min;
        current_size = size_min;
    }
}
