using UnityEngine;

// BEWARE : this class inherits from AnimatedSprite
public class AnimatedBackgroundSprite : AnimatedSprite
{
    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Runs after base.Update so visibility follows the pause state that update has just set.
    /// </summary>
    protected override void Update()
    {
        // Check if current animation
        base.Update();

        // Only show the sprite when the pause is finished
        // otherwise hide it
        if (sprite_renderer.enabled && current_pause > 0)
            sprite_renderer.enabled = false;

        // Set sprite visible when started
        else if (!sprite_renderer.enabled && current_pause == 0)
            sprite_renderer.enabled = true;
    }
}
