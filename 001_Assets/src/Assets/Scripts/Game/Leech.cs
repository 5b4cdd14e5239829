/*
 * Drives a leech enemy through a sequence of phases, using target, target_destructible,
 * attack_time, check_attack and the rigidbody's isKinematic flag as shared state. While kinematic
 * and without a target it runs along dir_x or homes toward a randomly chosen living player. It
 * linecasts ahead for a grounded character, marks it as target and triggers a jump. Once
 * check_attack is set, it tests a line at ground height each frame until it latches onto a
 * character or BossLeg, or lands and resets. While latched it bites at a fixed interval and drains
 * its own life. At zero life it either spawns a weapon and is destroyed, or falls until it is
 * removed.
 */
using UnityEngine;
using System.Collections.Generic;

public class Leech : MonoBehaviour {
    public int life = 10;

    [HideInInspector]
    public float min_x;
    
    [HideInInspector]
    public int dir_x = 1;

    public float speed = 5F;
    public float attack_interval_time = 1F;
    public float damage = 0.1F;
    public bool seek_player;
    public bool attack_destructibles;
    public GameObject weapon_prefab;
    public float weapon_spawn_probability = 0.2F;

	private float current_life;

	[HideInInspector]
	public bool dead;
	
    private Character target;
    private BossLeg target_destructible;

    private float attack_time;

    private float ground_y;

    /// <summary>
    /// Attach offset: fractions of the target's sprite size for a character, an absolute x offset
    /// for a destructible.
    /// </summary>
    private Vector3 random_position = Vector2.zero;

    private bool check_attack;

    /// <summary>
    /// Reused buffer for the NonAlloc linecasts, so any hits beyond Global.nb_raycast are dropped.
    /// </summary>
    private RaycastHit2D[] global_hits = new RaycastHit2D[Global.nb_raycast];

    private Player player_target;

    private bool destroyed;

    // Cache variables
    private Animator animator;
    private SpriteRenderer sprite_renderer;
    private Rigidbody2D body_rigidbody2D;
    private AudioManager audio_manager;
    protected ShadowMaker shadow_maker;

    void Awake(){        
        this.animator = GetComponent<Animator>();
        this.sprite_renderer = GetComponent<SpriteRenderer>();
        this.body_rigidbody2D = GetComponent<Rigidbody2D>();
        this.audio_manager = GetComponent<AudioManager>();
        this.shadow_maker = GetComponentInChildren<ShadowMaker>();
    }

    // Use this for initialization
    void Start () {
        this.current_life = this.life;
        this.ground_y = transform.position.y;

        // Starts about half the leeches in the Pause animation so their cycles are not all in
        // step.
        if (Random.Range(0F, 1F) > 0.5F){
            this.animator.Play("Pause", -1, 0);
        }

        // Lower y gives a higher sortingOrder so nearer objects draw on top, e.g. y = -2.5 gives
        // 250.
        this.sprite_renderer.sortingOrder = (int)(-transform.position.y * 100);

        if (this.shadow_maker != null){
            this.shadow_maker.Init(ShadowMaker.ShadowType.LEECH);   
        }

        if (this.seek_player){
            List<Player> players = GameManager.GetAlivePlayers();
            this.player_target = players[Random.Range(0, players.Count)];
        }
    }
	
	// Update is called once per frame
	void Update () {
        // Dead leeches and leeches during a scene transition only wait to fall 10 units below
        // ground_y before being destroyed.
        if (this.dead || GameManager.scene_transition){
            if (transform.position.y < ground_y - 10){
                EndDestroy();
            }
            return;
        }

        // A positive attack_time means the leech is latched on; the bite branch resets it to the
        // interval rather than to zero, so the latched state persists.
        if (this.attack_time > 0){
            // A fully transparent sprite or a lost target kills the leech with damage equal to its
            // full life.
            if (this.sprite_renderer.color.a == 0 || (this.target == null && this.target_destructible == null)){
                Damage(this.life);
                return;
            }

            if (this.target != null){
                this.sprite_renderer.sortingOrder = this.target.sprite_renderer.sortingOrder + 1;

                // Kinematic means pinned, so the position is rebuilt each frame from the target's
                // bounds, e.g. center (1,2), size (0.5,2) and offset (0.1,-0.4) give (1.05,1.2).
                if (this.body_rigidbody2D.isKinematic){
                    Vector3 target_center = this.target.sprite_renderer.bounds.center;
                    Vector3 target_size = this.target.sprite_renderer.bounds.size;
                    transform.position = new Vector2(target_center.x + target_size.x * this.random_position.x, target_center.y + target_size.y * this.random_position.y);
                }

                float delta = GameManager.delta;
                this.attack_time -= delta;

                if (this.attack_time <= 0){
                    this.attack_time = this.attack_interval_time;

                    this.target.PlaySound(Soundbank.leech_bite_sound, this.audio_manager.category, Character.Name.NONE);
                    this.target.DamageByLeech(damage);
                }

                // Self-drain of one life point per second attached, so with life 10 a leech stays
                // on for about 10 seconds.
                Damage(delta);
            } else if (this.target_destructible != null){
                this.sprite_renderer.sortingOrder = this.target_destructible.sprite_renderer.sortingOrder + 1;

                if (this.body_rigidbody2D.isKinematic){
                    // On a destructible only x follows the target; y stays where the leech
                    // latched.
                    transform.position = new Vector2(this.target_destructible.transform.position.x + this.random_position.x, transform.position.y);
                }

                float delta = GameManager.delta;
                this.attack_time -= delta;

                if (this.attack_time <= 0){
                    this.attack_time = this.attack_interval_time;

                    this.target_destructible.DoDamage(damage);
                }

                Damage(delta);
            }

            return;
        }

        // Free-moving phase: no target yet and not airborne.
        if (this.target == null && this.target_destructible == null && this.body_rigidbody2D.isKinematic){
            // Approach player's position
            if (this.player_target != null && this.player_target.GetLife() > 0){
                Vector2 dir = (this.player_target.ground_box.transform.position - transform.position).normalized;
                // Vertical speed is scaled by 0.6 relative to horizontal speed.
                this.body_rigidbody2D.velocity = new Vector2(dir.x * this.speed, dir.y * this.speed * 0.6F);

                // ground_y follows the leech while it walks, so its shadow height stays zero and
                // its sort order keeps updating.
                this.ground_y = transform.position.y;
                this.sprite_renderer.sortingOrder = (int)(-this.ground_y * 100);

                float dir_x = Mathf.Sign(this.body_rigidbody2D.velocity.x);
                if (dir_x != 0){
                    if (this.dir_x != Mathf.Sign(this.body_rigidbody2D.velocity.x)){
                        this.dir_x *= -1;
                        transform.localScale = new Vector3(this.dir_x, 1, 1);
                    }
                }
            } else {
                // Without a living player target the leech just runs straight along dir_x.
                this.body_rigidbody2D.velocity = new Vector2(this.dir_x * speed, 0);
            }

            if (!this.animator.GetCurrentAnimatorStateInfo(0).IsName("Run")){
                this.animator.Play("Run");
            }

            if (this.player_target == null){
                if ((this.dir_x == -1 && transform.position.x < this.min_x) || (this.dir_x == 1 && transform.position.x > this.min_x)){
                    EndDestroy();
                    return;
                }
            }
        } else if (this.check_attack) {
            if (transform.position.y < this.ground_y){
                transform.position = new Vector2(transform.position.x, this.ground_y);

                this.animator.SetTrigger("Land");
                this.body_rigidbody2D.isKinematic = true;

                this.check_attack = false;

                this.target = null;
                this.target_destructible = null;
            } else {
                CheckAttack();
            }

            return;
        }

        if (this.target == null && this.target_destructible == null){
            // Check if can start jump towards target
            Vector2 pos = transform.position;
            // Looks 2 units ahead along dir_x on the GroundHitbox and Destructible layers.
            int total_hits = Physics2D.LinecastNonAlloc(pos, new Vector2(pos.x + this.dir_x * 2, pos.y), this.global_hits, (1 << LayerMask.NameToLayer("GroundHitbox")) | (1 << LayerMask.NameToLayer("Destructible"))); 

            if (total_hits == 0){
                return;
            }  

            for (int i = 0; i < total_hits; ++i){
                RaycastHit2D hit = this.global_hits[i];
                if (hit.collider == null || hit.collider.gameObject.GetInstanceID() == this.GetInstanceID()){
                    continue;
                }

                if (hit.collider.transform.parent == null){
                    continue;
                }

                // The Character is looked up among the children of the collider's parent.
                Character c = hit.collider.transform.parent.GetComponentInChildren<Character>();

                if (c == null || !c.grounded || c.GetLife() <= 0){
                    continue;
                }

                // The first grounded living character becomes the target before the jump, so Jump
                // can pick a lower arc for punched targets.
                SetTarget(c);
                this.animator.SetTrigger("Jump");
                this.body_rigidbody2D.velocity = Vector2.zero;

                break;
            }
        }
	}

    void LateUpdate(){
        if (this.shadow_maker != null) {
            this.shadow_maker.Animate(this.sprite_renderer.sprite, transform.position.y - this.ground_y, this.dir_x, transform.rotation, Vector3.one);
        }
    }

    public void Jump(){
        this.body_rigidbody2D.isKinematic = false;
        // Horizontal speed is 10 along dir_x; vertical speed is 3 against a punched target and 8
        // otherwise.
        this.body_rigidbody2D.velocity = new Vector2(this.dir_x * 10, (this.target != null && this.target.punched) ? 3 : 8);

        this.audio_manager.PlaySound(Soundbank.jump_sound, Soundbank.Category.CHARACTER);
    }

    public void SetTarget(Character c){
        this.target = c;
    }

    private void StartAttack(){
        this.check_attack = true;
    }

    private void CheckAttack(){
        bool attacked = false;

        Vector2 pos = transform.position;
        // Probes at ground height from 0.5 behind the leech to 1 ahead of it; OnDrawGizmos draws
        // the same segment.
        int total_hits = Physics2D.LinecastNonAlloc(new Vector2(pos.x - this.dir_x * 0.5F, this.ground_y), new Vector2(pos.x + this.dir_x, this.ground_y), this.global_hits, (1 << LayerMask.NameToLayer("GroundHitbox")) | (1 << LayerMask.NameToLayer("Destructible")));     
        for (int i = 0; i < total_hits; ++i){
            RaycastHit2D hit = this.global_hits[i];
            if (hit.collider == null || hit.collider.gameObject.GetInstanceID() == this.GetInstanceID()){
                continue;
            }

            BossLeg destructible = hit.collider.GetComponent<BossLeg>();
            // For each hit a BossLeg is checked before a character, so the first hit that
            // qualifies wins.
            if (attack_destructibles && destructible != null && destructible.GetLife() > 0){
                this.target_destructible = destructible;
                this.animator.SetTrigger("Attack");

                attacked = true;

                this.target = null;

                break;
            }

            if (hit.collider.transform.parent == null){
                continue;
            }

            Character c = hit.collider.transform.parent.GetComponentInChildren<Character>();

            if (c == null || !c.grounded || c.GetLife() <= 0){
                continue;
            }

            SetTarget(c);
            this.animator.SetTrigger("Attack");

            attacked = true;

            break;
        }

        if (!attacked){
            return;
        }
        
        if (this.target != null){
            // Registers with the character and drops the homing player, which also turns off the
            // min_x despawn check.
            this.target.AddLeech(this);
            this.player_target = null;

            this.attack_time = this.attack_interval_time;

            this.body_rigidbody2D.isKinematic = true;
            
            // Offset within ±0.1 of the target's width and -0.4..0.3 of its height; the leech
            // faces the side opposite its offset.
            this.random_position = new Vector3(Random.Range(-0.1F, 0.1F), Random.Range(-0.4F, 0.3F), 0);
            if (random_position.x < 0){
                transform.localScale = new Vector3(1, 1, 1);
            } else {
                transform.localScale = new Vector3(-1, 1, 1);
            }

            // The target is pinned in place only if it is alive, grounded, not dashing, special >
            // -3, and CanTakeDamage allows it.
            if (this.target.GetLife() > 0 && this.target.special > -3 && this.target.grounded && !this.target.IsDashing() && this.target.CanTakeDamage(null, true, false)){
                if (!this.target.IsAttacking()){
                    this.target.LockControls();
                }

                this.target.ResetCombo();

                if (!this.target.punched){
                    // hited and struck are set only when the target is not already punched.
                    this.target.hited = this.target.struck = true;
                }

                this.target.ground_box.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                this.target.move = Vector2.zero;
            }

            this.target.Vibrate(Vibration.Type.HURT);
            this.target.PlaySound(Soundbank.leech_bite_sound, this.audio_manager.category, Character.Name.NONE);
        } else if (this.target_destructible != null){
            this.target_destructible.AddLeech(this);

            this.attack_time = this.attack_interval_time;
            this.body_rigidbody2D.isKinematic = true;

            this.random_position = new Vector3(Random.Range(-0.3F, 0.3F), 0, 0);
            if (random_position.x < 0){
                transform.localScale = new Vector3(1, 1, 1);
            } else {
                transform.localScale = new Vector3(-1, 1, 1);
            }
        }

        this.audio_manager.PlaySound(Soundbank.attack_sound, Soundbank.Category.CHARACTER);
    }

    public void Damage(float damage){
		this.current_life -= damage;
		
		// Dying moves ground_y to the target's ground, so both the fall-destroy threshold and the
		// weapon spawn point are measured from there.
		if (this.current_life <= 0){
			this.dead = true;

            if (this.target != null){
                if (this.target.ground_box != null){
                    this.ground_y = this.target.ground_box.transform.position.y;
                } else {
                   this.ground_y = this.target.transform.position.y; 
                }

                this.target.PlaySound(Soundbank.die_sound, this.audio_manager.category, Character.Name.NONE);
            } else if (this.target_destructible != null){
                this.ground_y = this.target_destructible.transform.position.y;

                this.target_destructible.PlaySound(Soundbank.die_sound, this.audio_manager.category, Character.Name.SERGEI);
            }

            if (this.weapon_prefab != null){
                // The weapon appears at the target's ground box if there is one, otherwise at the
                // leech's x on ground_y.
                GameObject weapon_object = Instantiate(this.weapon_prefab, this.target != null && this.target.ground_box != null ? this.target.ground_box.transform.position : new Vector3(transform.position.x, this.ground_y, 0), Quaternion.Euler(Vector3.zero)) as GameObject;
                Weapon weapon = weapon_object.GetComponentInChildren<Weapon>();

                // A roll above 1 - probability ejects a weapon that can be picked up, e.g. with
                // 0.2 only rolls above 0.8 do; otherwise the weapon cannot be taken and is broken
                // and released at once.
                if (Random.Range(0F, 1F) > 1 - this.weapon_spawn_probability){
                    weapon.SpawnEject(transform.position);
                } else {
                    weapon.can_be_taken = false;
                    weapon.transform.position = transform.position;
                    weapon.life = 1;
                    weapon.TakeBreakDamage();
                    weapon.Release(true);
                }

                EndDestroy();
            } else {
                this.target = null;
                this.target_destructible = null;

                if (this.body_rigidbody2D != null){
                    this.body_rigidbody2D.isKinematic = false;
    			    this.body_rigidbody2D.velocity = new Vector2(Random.Range(-3F, 3F), 4F);
                }
            }
		}
	}

    public void Kill(){
        Damage(this.life);
    }

    private void EndDestroy(){
        this.destroyed = true;

        // The wave counter is decremented only in this scene.
        if (GameManager.current_scene == "Level 8-5"){
            LeechWaveSpawn.nb_leech--;
        }

        Destroy(this.gameObject);
    }

    void OnBecameInvisible(){
        // The destroyed flag keeps EndDestroy, and so the counter decrement, from running a second
        // time.
        if (!this.destroyed){
            EndDestroy();
        }
    }

    /// <summary>
    /// Draws the ground-level segment probed by CheckAttack.
    /// </summary>
    void OnDrawGizmos(){
       Vector2 pos = transform.position;
       Gizmos.DrawLine(new Vector2(pos.x - this.dir_x * 0.5F, this.ground_y), new Vector2(pos.x + this.dir_x, this.ground_y));
   }
}
