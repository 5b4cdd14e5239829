/*
 * Each frame, reshapes a particle system's live particles so they stay within the area around the
 * camera. Every half second a vertical line through the camera looks for a WallTop edge; without
 * one, the top limit comes from the camera height or the current fight zone. Particles in their
 * first second are moved down to the limit, or removed when the system is full, when they fall far
 * behind the camera, or when a nearby wall lies across their path.
 */
using UnityEngine;

public class ParticleCheck : MonoBehaviour
{
    private Camera main_camera;
    private CameraFollowing following;
    private ParticleSystem particle_system;
    private ParticleSystem.Particle[] particles;
    private RaycastHit2D[] wall_hit = new RaycastHit2D[1];
    private float limit_y_top;
    private float scene_limit;
    private int nb_hits;
    private int old_count = 0;
    private float raycast_timer = 0.5f;

    void Awake()
    {
        main_camera = Camera.main;
        following = main_camera.transform.parent.gameObject.GetComponent<CameraFollowing>();
        particle_system = GetComponent<ParticleSystem>();
    }

    void Start()
    {
        scene_limit = GameManager.IsLevelUnzoomed() ? 0.8f : 2.2f;
    }

    void LateUpdate()
    {
        if (GameManager.IsPlayerWaiting() || GameManager.IsPlayingFatality())
            return;

        InitializeIfNeeded();

        raycast_timer -= GameManager.delta;
        if (raycast_timer <= 0)
        {
            raycast_timer = 0.5f;

            Vector2 main_camera_position = Camera.main.transform.position;

            limit_y_top = 0;
            // The line runs from 5 units below to 5 above the camera, and only the first WallTop
            // hit is kept; the limit sits 0.5 under it.
            nb_hits = Physics2D.LinecastNonAlloc(new Vector2(main_camera_position.x, main_camera_position.y - 5f), new Vector2(main_camera_position.x, main_camera_position.y + 5f), wall_hit, 1 << LayerMask.NameToLayer("WallTop"));
            if (nb_hits > 0)
                limit_y_top = wall_hit[0].point.y - 0.5f;
        }
        int nb_particles = particle_system.GetParticles(particles);
        // nb_hits keeps the last cast's result between casts, so while no wall was found the
        // fallback limit is recomputed every frame.
        if (nb_hits == 0)
        {
            limit_y_top = main_camera.transform.position.y - scene_limit;

            Vector2 fight_zone = following.GetFightZone();
            if (fight_zone != Vector2.zero)
                limit_y_top = fight_zone.y - 0.9f;
        }

        for (int i = 0; i < nb_particles; i++)
        {
            ParticleSystem.Particle p = particles[i];
            // lifetime is the remaining time, so only particles in their first second are
            // adjusted; older ones keep their path.
            if (p.lifetime < p.startLifetime - 1f)
                continue;

            // && binds tighter than ||: at maxParticles the first half of the array is removed,
            // and any particle more than 20 units left of the camera is removed regardless.
            if (nb_particles >= particle_system.maxParticles && i < nb_particles/2 || p.position.x < main_camera.transform.position.x - 20f)
            {
                p.lifetime = 0;
                particles[i] = p;
                old_count--;
                continue;
            }

            Vector3 pos = p.position;
            if (pos.y > limit_y_top)
            {
                // Starts at the top
                pos.y = limit_y_top - Random.Range(0, 1);
                p.position = pos;
                particles[i] = p;
                continue;
            }

            // Check bottom wall
            int particle_hits = Physics2D.LinecastNonAlloc(p.position, new Vector2(p.position.x, p.position.y + 10f), wall_hit, 1 << LayerMask.NameToLayer("WallBottom"));
            if (particle_hits > 0)
            {
                p.lifetime = 0;
                particles[i] = p;
                old_count--;
                continue;
            }

            // Check top wall
            particle_hits = Physics2D.LinecastNonAlloc(p.position, new Vector2(p.position.x, p.position.y - 10f), wall_hit, 1 << LayerMask.NameToLayer("WallTop"));
            if (particle_hits > 0)
            {
                p.lifetime = 0;
                particles[i] = p;
                old_count--;
                continue;
            }
        }
        particle_system.SetParticles(particles, nb_particles);
    }

    void InitializeIfNeeded()
    {
        if (particle_system == null)
            particle_system = GetComponent<ParticleSystem>();

        if (particles == null || particles.Length < particle_system.maxParticles)
            particles = new ParticleSystem.Particle[particle_system.maxParticles];
    }
}
