/*
 * Spawns blood, vomit, spit, bullet and explosion visuals for combat hits from one object whose
 * named children hold the particle systems and the template animated sprites. Start caches those
 * children and fixes their sorting layers, so it must have run before any public method here is
 * called. EmitBlood looks up a speed and two quantities for the hit type in the emissions table,
 * then chooses which emitters to move, aim and fire, sometimes adding a sprite splash through
 * LaunchBloodEffect. The three sprite launchers share one pooling pattern: reuse an inactive
 * instance from a list, or clone the list's first entry under its group Transform and add it to
 * the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class BloodEmitter : MonoBehaviour {

	/// <summary>
	/// NONE and SPECIAL_MOVE get no entry in the emissions table, so EmitBlood does nothing for
	/// either of them.
	/// </summary>
	public enum EmissionType {
		NONE,
		PUNCH,
		PUNCH_GROUND,
		COMBO,
		FOCUS,
		FOCUS_GROUND,
		WEAPON,
		WEAPON_BIG,
		WEAPON_SMALL,
		WEAPON_GROUND,
		WEAPON_BIG_GROUND,
		WEAPON_SMALL_GROUND,
		HEAD_EXPLOSION,
		HEAD_GUN_EXPLOSION,
		WEAPON_SMALL_FAKE,
		WEAPON_SMALL_UP,
		FATALITY_HEAD,
		FATALITY_HEAD_SMASH,
		FATALITY_THROAT,
		FATALITY_THROW,
		SPECIAL_MOVE,
		WEAPON_GUN_GROUND,
		BOSS_WALL,
		WEAPON_BIG_HOLD
	};
	
	/// <summary>
	/// Emitters fired at the hit point draw on the Characters layer, and their order is set on each
	/// call to sit one above the hit character. The ones ending in _stay are fired at the ground
	/// position and stay on the Particles layer at order 10, as Start sets them.
	/// </summary>
	private ParticleSystem emitter_horizontal;
	private ParticleSystem emitter_horizontal_stay;
	private ParticleSystem emitter_horizontal_big;
	private ParticleSystem emitter_horizontal_big_stay;
	private ParticleSystem emitter_horizontal_cut;
	private ParticleSystem emitter_horizontal_cut_stay;
	private ParticleSystem emitter_horizontal_green;
	private ParticleSystem emitter_horizontal_green_stay;
	private ParticleSystem emitter_up;
	private ParticleSystem emitter_up_stay;
	private ParticleSystem emitter_up_cut;
	private ParticleSystem emitter_circle;
	private ParticleSystem vomit;
	private ParticleSystem vomit_blood;
	private ParticleSystem emitter_bullet;
	private ParticleSystem emitter_explosion;
	private ParticleSystem emitter_explosion_stay;
	private ParticleSystem emitter_gob_of_spit_left;
	private ParticleSystem emitter_gob_of_spit_right;

	private Transform effects_punch1;
	private Transform effects_punch2;
	private Transform effects_punch3;
	private Transform effects_punch4;
	private Transform effects_helmet;
	private Transform effects_helmet_light;
	private Transform effects_blood1;
	private Transform effects_blood2;
	private Transform effects_blood3;
	private Transform effects_blood4;
	private Transform effects_dash_ninja;

	/// <summary>
	/// Each list is a pool seeded in Start with the first child of the matching Transform. Entry 0
	/// is also the template for clones, so it must never be removed, and the lists only grow.
	/// </summary>
	private List<AnimatedSprite> effect_punch1_list;
	private List<AnimatedSprite> effect_punch2_list;
	private List<AnimatedSprite> effect_punch3_list;
	private List<AnimatedSprite> effect_punch4_list;
	private List<AnimatedSprite> effect_helmet_list;
	private List<AnimatedSprite> effect_helmet_light_list;
	private List<AnimatedSprite> effect_blood1_list;
	private List<AnimatedSprite> effect_blood2_list;
	private List<AnimatedSprite> effect_blood3_list;
	private List<AnimatedSprite> effect_blood4_list;
	private List<AnimatedSprite> effect_dash_ninja_list;

	/// <summary>
	/// Built in the constructor and only read afterwards, so the table is ready before Start runs.
	/// Each entry supplies start_speed, ground_quantity and air_quantity to EmitBlood.
	/// </summary>
	private Dictionary<EmissionType,BloodEmission> emissions;

	private static Dictionary<string,int> hb;

	/// <summary>
	/// Fills 22 of the 24 EmissionType values. Adding a type that is already present would make
	/// Dictionary.Add throw, so each type appears once.
	/// </summary>
	public BloodEmitter() {
		Dictionary<EmissionType,BloodEmission> em = new Dictionary<EmissionType,BloodEmission>();
		em.Add(EmissionType.PUNCH,new BloodEmission(20,1,6));
		em.Add(EmissionType.PUNCH_GROUND,new BloodEmission(30,1,4));
		em.Add(EmissionType.COMBO,new BloodEmission(30,2,10));
		em.Add(EmissionType.FOCUS,new BloodEmission(200,20,25));
		em.Add(EmissionType.FOCUS_GROUND,new BloodEmission(100,5,8));
		em.Add(EmissionType.WEAPON,new BloodEmission(30,1,10));
		em.Add(EmissionType.WEAPON_SMALL,new BloodEmission(50,3,4));
		em.Add(EmissionType.WEAPON_SMALL_UP,new BloodEmission(50,3,4));
		em.Add(EmissionType.WEAPON_SMALL_FAKE,new BloodEmission(20,3,4));
		em.Add(EmissionType.WEAPON_BIG,new BloodEmission(100,5,20));
		em.Add(EmissionType.WEAPON_BIG_HOLD,new BloodEmission(50,3,20));
		em.Add(EmissionType.WEAPON_GROUND,new BloodEmission(30,1,4));
		em.Add(EmissionType.WEAPON_BIG_GROUND,new BloodEmission(100,5,4));
		em.Add(EmissionType.WEAPON_SMALL_GROUND,new BloodEmission(50,3,1));
		em.Add(EmissionType.HEAD_EXPLOSION,new BloodEmission(200,10,2));
		em.Add(EmissionType.HEAD_GUN_EXPLOSION,new BloodEmission(100,10,4));
		em.Add(EmissionType.FATALITY_HEAD,new BloodEmission(100,10,4));
		em.Add(EmissionType.FATALITY_HEAD_SMASH,new BloodEmission(100,10,4));
		em.Add(EmissionType.FATALITY_THROAT,new BloodEmission(100,10,4));
		em.Add(EmissionType.FATALITY_THROW,new BloodEmission(100,10,8));
		em.Add(EmissionType.WEAPON_GUN_GROUND,new BloodEmission(100,1,4));
		em.Add(EmissionType.BOSS_WALL,new BloodEmission(200,10,6));
		emissions = em;
	}
	
	/// <summary>
	/// Every name passed to FindChild must exist as a direct child of this object, and each must
	/// carry the component requested from it; otherwise the chained call throws and the cached
	/// field is never set.
	/// </summary>
	private void Start() {
		// Emitters
		emitter_horizontal = transform.FindChild("Horizontal").GetComponent<ParticleSystem>();
		emitter_horizontal_stay = transform.FindChild("HorizontalStay").GetComponent<ParticleSystem>();
		emitter_horizontal_big = transform.FindChild("HorizontalBig").GetComponent<ParticleSystem>();
		emitter_horizontal_big_stay = transform.FindChild("HorizontalBigStay").GetComponent<ParticleSystem>();
		emitter_horizontal_cut = transform.FindChild("HorizontalCut").GetComponent<ParticleSystem>();
		emitter_horizontal_cut_stay = transform.FindChild("HorizontalCutStay").GetComponent<ParticleSystem>();
		emitter_horizontal_green = transform.FindChild("HorizontalGreen").GetComponent<ParticleSystem>();
		emitter_horizontal_green_stay = transform.FindChild("HorizontalGreenStay").GetComponent<ParticleSystem>();
		emitter_up = transform.FindChild("Up").GetComponent<ParticleSystem>();
		emitter_up_stay = transform.FindChild("UpStay").GetComponent<ParticleSystem>();
		emitter_up_cut = transform.FindChild("UpCut").GetComponent<ParticleSystem>();
		emitter_circle = transform.FindChild("Circle").GetComponent<ParticleSystem>();
		vomit = transform.FindChild("Vomit").GetComponent<ParticleSystem>();
		vomit_blood = transform.FindChild("VomitBlood").GetComponent<ParticleSystem>();
		emitter_bullet = transform.FindChild("Bullet").GetComponent<ParticleSystem>();
		emitter_explosion = transform.FindChild("BloodExplosionAir").GetComponent<ParticleSystem>();
		emitter_explosion_stay = transform.FindChild("BloodExplosionGround").GetComponent<ParticleSystem>();
		emitter_gob_of_spit_left = transform.FindChild("GobOfSpitLeft").GetComponent<ParticleSystem>();
		emitter_gob_of_spit_right = transform.FindChild("GobOfSpitRight").GetComponent<ParticleSystem>();

		// Only these emitters get a fixed layer here. Their sortingOrder is overwritten before
		// each emission so the air spray draws just above the character passed to EmitBlood.
		emitter_horizontal.GetComponent<Renderer>().sortingLayerName = "Characters";

		emitter_horizontal_stay.GetComponent<Renderer>().sortingLayerName = "Particles";
		emitter_horizontal_stay.GetComponent<Renderer>().sortingOrder = 10;

		emitter_horizontal_big.GetComponent<Renderer>().sortingLayerName = "Characters";

		emitter_horizontal_big_stay.GetComponent<Renderer>().sortingLayerName = "Particles";
		emitter_horizontal_big_stay.GetComponent<Renderer>().sortingOrder = 10;

		emitter_horizontal_cut.GetComponent<Renderer>().sortingLayerName = "Characters";

		emitter_horizontal_cut_stay.GetComponent<Renderer>().sortingLayerName = "Particles";
		emitter_horizontal_cut_stay.GetComponent<Renderer>().sortingOrder = 10;

		emitter_up.GetComponent<Renderer>().sortingLayerName = "Characters";
		// Up and UpCut have nested particle systems, and each child renderer needs the same layer,
		// or parts of the spray would sort differently from their parent. GetComponentsInChildren
		// also returns the parent itself.
		ParticleSystem[] up_emitters = emitter_up.GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem up_emitter in up_emitters) {
			up_emitter.GetComponent<Renderer>().sortingLayerName = "Characters";
		}

		emitter_up_cut.GetComponent<Renderer>().sortingLayerName = "Characters";
		ParticleSystem[] up_emitters_cut = emitter_up_cut.GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem up_emitter_cut in up_emitters_cut) {
			up_emitter_cut.GetComponent<Renderer>().sortingLayerName = "Characters";
		}

		emitter_up_stay.GetComponent<Renderer>().sortingLayerName = "Particles";
		emitter_up_stay.GetComponent<Renderer>().sortingOrder = 10;

		emitter_circle.GetComponent<Renderer>().sortingLayerName = "Characters";
		
		vomit.GetComponent<Renderer>().sortingLayerName = "Particles";
		vomit.GetComponent<Renderer>().sortingOrder = 10;
		
		vomit_blood.GetComponent<Renderer>().sortingLayerName = "Particles";
		vomit_blood.GetComponent<Renderer>().sortingOrder = 10;

		// Effects
		effects_punch1 = transform.FindChild("BloodImpact1Effects");
		// Each pool starts with exactly one instance, the first child of its group, which later
		// clones copy.
		effect_punch1_list = new List<AnimatedSprite>();
		effect_punch1_list.Add(effects_punch1.GetChild(0).GetComponent<AnimatedSprite>());
		effects_punch2 = transform.FindChild("BloodImpact2Effects");
		effect_punch2_list = new List<AnimatedSprite>();
		effect_punch2_list.Add(effects_punch2.GetChild(0).GetComponent<AnimatedSprite>());
		effects_punch3 = transform.FindChild("BloodImpact3Effects");
		effect_punch3_list = new List<AnimatedSprite>();
		effect_punch3_list.Add(effects_punch3.GetChild(0).GetComponent<AnimatedSprite>());
		effects_punch4 = transform.FindChild("BloodImpact4Effects");
		effect_punch4_list = new List<AnimatedSprite>();
		effect_punch4_list.Add(effects_punch4.GetChild(0).GetComponent<AnimatedSprite>());
		effects_helmet = transform.FindChild("HelmetEffects");
		effect_helmet_list = new List<AnimatedSprite>();
		effect_helmet_list.Add(effects_helmet.GetChild(0).GetComponent<AnimatedSprite>());
		effects_helmet_light = transform.FindChild("HelmetLightEffects");
		effect_helmet_light_list = new List<AnimatedSprite>();
		effect_helmet_light_list.Add(effects_helmet_light.GetChild(0).GetComponent<AnimatedSprite>());
		effects_blood1 = transform.FindChild("Blood1Effects");
		effect_blood1_list = new List<AnimatedSprite>();
		effect_blood1_list.Add(effects_blood1.GetChild(0).GetComponent<AnimatedSprite>());
		effects_blood2 = transform.FindChild("Blood2Effects");
		effect_blood2_list = new List<AnimatedSprite>();
		effect_blood2_list.Add(effects_blood2.GetChild(0).GetComponent<AnimatedSprite>());
		effects_blood3 = transform.FindChild("Blood3Effects");
		effect_blood3_list = new List<AnimatedSprite>();
		effect_blood3_list.Add(effects_blood3.GetChild(0).GetComponent<AnimatedSprite>());
		effects_blood4 = transform.FindChild("Blood4Effects");
		effect_blood4_list = new List<AnimatedSprite>();
		effect_blood4_list.Add(effects_blood4.GetChild(0).GetComponent<AnimatedSprite>());
		effects_dash_ninja = transform.FindChild("DashNinjaEffects");
		effect_dash_ninja_list = new List<AnimatedSprite>();
		effect_dash_ninja_list.Add(effects_dash_ninja.GetChild(0).GetComponent<AnimatedSprite>());
	}
	
	/// <summary>
	/// dir is expected to be 1 or -1 and flips the sign of horizontal speeds. damage_layer is
	/// tested for &gt;0, &gt;1 and ==2: 0 suppresses some sprays, 2 scales counts by
	/// Global.blood_damaged2_coeff, and above 1 adds an impact sprite. sorting_order is the hit
	/// character's order.
	/// </summary>
	public void EmitBlood(Vector3 position, Vector3 ground_position, int dir, EmissionType type, bool berserk, int damage_layer, int sorting_order) {
		BloodEmission em;
		// Types without a table entry fall through and emit nothing.
		if(emissions.TryGetValue(type,out em)) {
			// Light hits: the blood sprite always plays, but particles and the impact sprite need
			// damage_layer above zero.
			if(type==EmissionType.PUNCH || type==EmissionType.COMBO || type==EmissionType.WEAPON) {
				
				LaunchBloodEffect("default",position,dir,sorting_order);

				if(damage_layer>0) {
					emitter_horizontal_stay.transform.position = ground_position;
					// Ground droplets travel twice as fast as the air spray. A left hit (dir -1)
					// gives -2×start_speed on the ground emitter and -start_speed in the air.
					emitter_horizontal_stay.startSpeed = em.start_speed*dir*2;
					// The coefficient is cast to int before it multiplies, so any fraction in it
					// is dropped. The air count on the next emitter instead floors the full
					// product, so the two counts can scale differently.
					emitter_horizontal_stay.Emit(em.ground_quantity*(int)(damage_layer==2?Global.blood_damaged2_coeff:1));
					
					emitter_horizontal.transform.position = position;
					emitter_horizontal.GetComponent<Renderer>().sortingOrder = sorting_order+1;
					emitter_horizontal.startSpeed = em.start_speed*dir;
					// With berserk true and damage_layer 2, both coefficients multiply
					// air_quantity before flooring; with berserk false and damage_layer 1, the
					// count is just air_quantity.
					emitter_horizontal.Emit(Mathf.FloorToInt(em.air_quantity*(berserk?Global.berserk_blood_coeff:1)*(damage_layer==2?Global.blood_damaged2_coeff:1)));
					
					emitter_circle.GetComponent<Renderer>().sortingOrder = sorting_order+1;
					emitter_circle.transform.position = position;
					// The circle burst shares the hit direction at a tenth of the speed, so it
					// stays near the impact point.
					emitter_circle.startSpeed = em.start_speed*dir*0.1f;
					emitter_circle.Emit(Mathf.FloorToInt(em.air_quantity*(berserk?Global.berserk_blood_coeff:1)));

					// Only the heaviest layer adds the impact sprite, on top of the default splash
					// already launched above.
					if(damage_layer>1) {
						LaunchBloodEffect("impact",position,dir,sorting_order);
					}
				}
			}
			else if(type==EmissionType.FOCUS || type==EmissionType.WEAPON_BIG || type==EmissionType.WEAPON_BIG_HOLD) {

				// Heavy hits fire even when damage_layer is 0; only the impact sprite depends on
				// the layer.
				LaunchBloodEffect("default",position,dir,sorting_order);

				emitter_horizontal_big_stay.transform.position = ground_position;
				// Here berserk speeds up the ground spray, at three times the base speed, instead
				// of scaling its count.
				emitter_horizontal_big_stay.startSpeed = em.start_speed*dir*3*(berserk?Global.berserk_blood_coeff:1);
				// ground_quantity/2 is integer division done first, so an odd quantity such as 5
				// gives 2 before the coefficient is applied and the result truncated.
				emitter_horizontal_big_stay.Emit((int)(em.ground_quantity/2*(damage_layer==2?Global.blood_damaged2_coeff:1)));

				emitter_horizontal_big.transform.position = position;
				emitter_horizontal_big.GetComponent<Renderer>().sortingOrder = sorting_order+1;
				emitter_horizontal_big.startSpeed = em.start_speed*dir;
				emitter_horizontal_big.Emit(Mathf.FloorToInt(em.air_quantity*(berserk?Global.berserk_blood_coeff:1)*(damage_layer==2?Global.blood_damaged2_coeff:1)));
				
				emitter_circle.GetComponent<Renderer>().sortingOrder = sorting_order+1;
				emitter_circle.transform.position = position;
				emitter_circle.startSpeed = em.start_speed*dir*0.1f;
				emitter_circle.Emit(Mathf.FloorToInt(em.air_quantity*(berserk?Global.berserk_blood_coeff:1)));
				
				// A held big weapon always adds the impact sprite, whatever damage_layer is.
				if(damage_layer>1 || type==EmissionType.WEAPON_BIG_HOLD) {
					LaunchBloodEffect("impact",position,dir,sorting_order);
				}
			}
			else if(type==EmissionType.WEAPON_SMALL || type==EmissionType.WEAPON_SMALL_UP || type==EmissionType.WEAPON_SMALL_FAKE || type==EmissionType.FATALITY_THROAT) {
				// Cuts spray opposite to dir, since both speeds are negated, and no sprite splash
				// is launched. Berserk and damage_layer do not affect these counts.
				emitter_horizontal_cut_stay.transform.position = ground_position;
				emitter_horizontal_cut_stay.startSpeed = -em.start_speed*dir;
				emitter_horizontal_cut_stay.Emit(em.ground_quantity);

				emitter_horizontal_cut.transform.position = position;
				emitter_horizontal_cut.GetComponent<Renderer>().sortingOrder = sorting_order+1;
				// The upward cut variant sends the air spray three times as fast.
				if(type==EmissionType.WEAPON_SMALL_UP) {
					emitter_horizontal_cut.startSpeed = -em.start_speed*3*dir;
				}
				else {
					emitter_horizontal_cut.startSpeed = -em.start_speed*dir;
				}
				// WEAPON_SMALL and WEAPON_SMALL_UP play the emitter with its children, so their
				// amount comes from the system's own emission settings instead of air_quantity.
				// FATALITY_THROAT emits air_quantity particles, and WEAPON_SMALL_FAKE emits only
				// one.
				if(type==EmissionType.WEAPON_SMALL || type==EmissionType.WEAPON_SMALL_UP) {
					emitter_horizontal_cut.Play(true);
				}
				else if(type==EmissionType.FATALITY_THROAT) {
					emitter_horizontal_cut.Emit(em.air_quantity);
				}
				else {
					emitter_horizontal_cut.Emit(1);
				}
			}
			else if(type==EmissionType.PUNCH_GROUND || type==EmissionType.WEAPON_GROUND || type==EmissionType.WEAPON_BIG_GROUND || type==EmissionType.FOCUS_GROUND || type==EmissionType.FATALITY_THROW || type==EmissionType.WEAPON_GUN_GROUND) {

				// Ground hits spray upward from the hit position itself; ground_position is not
				// used in this branch.
				LaunchBloodEffect("default",position,dir,sorting_order);

				// Only PUNCH_GROUND needs damage_layer above zero; every other ground type sprays
				// even at layer 0.
				if(damage_layer>0 || type!=EmissionType.PUNCH_GROUND) {
					emitter_up_stay.transform.position = position;
					emitter_up_stay.startSpeed = em.start_speed*dir;
					// FATALITY_THROW is excluded from the layer-2 scaling here and on the upward
					// spray below.
					emitter_up_stay.Emit(em.ground_quantity*(int)((damage_layer==2 && type!=EmissionType.FATALITY_THROW)?Global.blood_damaged2_coeff:1));
					// Gun hits on the ground leave only the floor spray and skip the upward burst.
					if(type!=EmissionType.WEAPON_GUN_GROUND) {
						emitter_up.GetComponent<Renderer>().sortingOrder = sorting_order+1;
						emitter_up.transform.position = position;
						// The upward spray's speed is not multiplied by dir, so it rises the same
						// way whichever side the hit came from.
						emitter_up.startSpeed = em.start_speed;
						emitter_up.Emit(Mathf.FloorToInt(em.air_quantity*(berserk?Global.berserk_blood_coeff:1)*((damage_layer==2 && type!=EmissionType.FATALITY_THROW)?Global.blood_damaged2_coeff:1)));
					}
				}
			}
			else if(type==EmissionType.WEAPON_SMALL_GROUND) {
				// The cut-style upward burst is set up first and then started with Play(true),
				// which also starts its child systems; its amount comes from the system's own
				// settings.
				emitter_up_stay.transform.position = position;
				emitter_up_stay.startSpeed = em.start_speed*dir;
				emitter_up_stay.Emit(em.ground_quantity);

				emitter_up_cut.GetComponent<Renderer>().sortingOrder = sorting_order+1;
				emitter_up_cut.startSpeed = em.start_speed;
				emitter_up_cut.transform.position = position;
				emitter_up_cut.Play(true);
			}
			else if(type==EmissionType.FATALITY_HEAD) {

				// Head fatalities use the single large sprite pool and ignore damage_layer
				// throughout.
				LaunchBloodEffect("big",position,dir,sorting_order);

				emitter_horizontal_big_stay.transform.position = ground_position;
				emitter_horizontal_big_stay.startSpeed = em.start_speed*dir;
				emitter_horizontal_big_stay.Emit(em.ground_quantity);

				emitter_up.GetComponent<Renderer>().sortingOrder = sorting_order+1;
				emitter_up.transform.position = position;
				emitter_up.startSpeed = em.start_speed;
				emitter_up.Emit(Mathf.FloorToInt(em.air_quantity*(berserk?Global.berserk_blood_coeff:1)));
			}
			else if(type==EmissionType.HEAD_EXPLOSION || type==EmissionType.FATALITY_HEAD_SMASH) {

				// Head explosions pair the large sprite with a circle burst at full speed along
				// dir, not the tenth used by light hits.
				LaunchBloodEffect("big",position,dir,sorting_order);

				emitter_horizontal_big_stay.transform.position = ground_position;
				emitter_horizontal_big_stay.startSpeed = em.start_speed*dir;
				emitter_horizontal_big_stay.Emit(em.ground_quantity);
				
				emitter_circle.transform.position = position;
				emitter_circle.startSpeed = em.start_speed*dir;
				emitter_circle.Emit(Mathf.FloorToInt(em.air_quantity*(berserk?Global.berserk_blood_coeff:1)));
			}
			else if(type==EmissionType.HEAD_GUN_EXPLOSION) {
				// Three bursts from one emitter: forward, backward, then at zero speed. Each Emit
				// uses the startSpeed current at its call, so changing it between calls spreads
				// the blood both ways and in place.
				emitter_horizontal_big_stay.transform.position = ground_position;
				emitter_horizontal_big_stay.startSpeed = em.start_speed*dir;
				emitter_horizontal_big_stay.Emit(em.ground_quantity);
				emitter_horizontal_big_stay.startSpeed = -em.start_speed*dir;
				emitter_horizontal_big_stay.Emit(em.ground_quantity);
				// The zero speed left here is harmless to later calls, because every branch that
				// uses this emitter sets startSpeed before emitting.
				emitter_horizontal_big_stay.startSpeed = 0;
				emitter_horizontal_big_stay.Emit(em.ground_quantity);
			}
			else if(type==EmissionType.BOSS_WALL) {
				// The boss wall uses the green emitters, aimed opposite to dir. The air part is
				// played with its children rather than given a count.
				emitter_horizontal_green_stay.transform.position = ground_position;
				emitter_horizontal_green_stay.startSpeed = -em.start_speed*dir;
				emitter_horizontal_green_stay.Emit(em.ground_quantity);
				
				emitter_horizontal_green.transform.position = position;
				emitter_horizontal_green.GetComponent<Renderer>().sortingOrder = sorting_order+1;
				emitter_horizontal_green.startSpeed = -em.start_speed*dir;
				emitter_horizontal_green.Play(true);
			}
		}
	}

	/// <summary>
	/// One vomit particle at the given point; its look comes from the system's own settings.
	/// </summary>
	public void EmitVomit(Vector3 position) {
		vomit.transform.position = position;
		vomit.Emit(1);
	}
	
	/// <summary>
	/// Same as EmitVomit, on the blood-coloured vomit system.
	/// </summary>
	public void EmitVomitBlood(Vector3 position) {
		vomit_blood.transform.position = position;
		vomit_blood.Emit(1);
	}

	public void EmitBullet(Vector3 position, int dir) {
		emitter_bullet.transform.position = position;
		// Aims the shell emitter by yaw: dir 1 turns it to 270 degrees and any other value to 90,
		// with fixed pitch and roll.
		emitter_bullet.transform.rotation = Quaternion.Euler(new Vector3(-40,dir==1?270:90,-180));
		emitter_bullet.Emit(1);
	}

	public void EmitGobOfSpit(Vector3 position, int dir) {
		ParticleSystem emitter = null;
		// Each side has its own emitter, and any dir other than 1 uses the left one. The x scale
		// is then set to dir, so dir -1 also mirrors the left emitter.
		if(dir==1) {
			emitter = emitter_gob_of_spit_right;
		}
		else {
			emitter = emitter_gob_of_spit_left;
		}
		emitter.transform.position = position;
		emitter.transform.localScale = new Vector3(dir,1,1);
		emitter.GetComponent<ParticleSystem>().Emit(1);
	}

	// Animated emitters

	private void LaunchBloodEffect(string type, Vector3 position, int dir, int sorting_order) {
		// The type string must be "default", "impact" or "big"; any other value leaves list null
		// and the foreach below throws. The position is a copy, so the random jitter of up to 0.1
		// on x and y does not reach the caller.
		AnimatedSprite instance = null;
		List<AnimatedSprite> list = null;
		Transform group = null;
		position.x += Random.Range(-0.1f, 0.1f);
		position.y += Random.Range(-0.1f, 0.1f);
		int rnd;
		switch(type) {
			case "default":
				// This flip cancels the one applied to localScale at the end, so default splashes
				// keep scale x = dir while impact and big splashes get -dir. For dir 1, default
				// gives x 1 and impact gives x -1.
				dir *= -1;
				// The integer overload of Random.Range excludes its maximum, so this picks 0, 1 or
				// 2, and the impact case below picks 0 to 3; every value chosen is handled.
				rnd = Random.Range(0,3);
				if(rnd==0) {
					list = effect_blood1_list;
					group = effects_blood1;
				}
				else if(rnd==1) {
					list = effect_blood2_list;
					group = effects_blood2;
				}
				else if(rnd==2) {
					list = effect_blood3_list;
					group = effects_blood3;
				}
			break;
			case "impact":
				rnd = Random.Range(0,4);
				if(rnd==0) {
					list = effect_punch1_list;
					group = effects_punch1;
				}
				else if(rnd==1) {
					list = effect_punch2_list;
					group = effects_punch2;
				}
				else if(rnd==2) {
					list = effect_punch3_list;
					group = effects_punch3;
				}
				else if(rnd==3) {
					list = effect_punch4_list;
					group = effects_punch4;
				}
			break;
			case "big":
				list = effect_blood4_list;
				group = effects_blood4;
			break;
		}
		
		// An instance can be reused only once its GameObject is inactive again; a linear scan
		// takes the first such one.
		foreach(AnimatedSprite anim in list) {
			if(!anim.gameObject.activeSelf) {
				instance = anim;
				break;
			}
		}
		
		if(instance!=null) {
			instance.gameObject.SetActive(true);
		}
		else {
			// When every pooled sprite is active, the template at index 0 is cloned, parented
			// under its group and added, so the pool grows by one for each simultaneous splash
			// past its size.
			instance = (Instantiate(list[0]) as AnimatedSprite);
			GameObject go = instance.gameObject;
			go.transform.parent = group;
			go.SetActive(true);
			list.Add(instance);
		}
		
		// The position and scale are written after Reset, so they are the last values set on the
		// instance for this launch.
		instance.Reset(transform);
		instance.GetComponent<Renderer>().sortingOrder = sorting_order+1;
		instance.transform.position = position;
		// The sprite is drawn one order above the character, and its x scale sign mirrors it to
		// face the hit.
		instance.transform.localScale = new Vector3(-dir,1,1);
	}

	// light = 1 --> small
	// light = 0 --> big
	public void LaunchHelmetEffect(Vector2 position, bool light, int dir, int sorting_order) {
		// Uses the same reuse-or-clone pool as LaunchBloodEffect. position is a Vector2, so the
		// sprite is placed with z set to 0.
		AnimatedSprite instance = null;
		List<AnimatedSprite> list = null;
		Transform group = null;
		position.x += Random.Range(-0.1f, 0.1f);
		position.y += Random.Range(-0.1f, 0.1f);
		
		if(light) {
			list = effect_helmet_light_list;
			group = effects_helmet_light;
		}
		else {
			list = effect_helmet_list;
			group = effects_helmet;
		}
		
		foreach(AnimatedSprite anim in list) {
			if(!anim.gameObject.activeSelf) {
				instance = anim;
				break;
			}
		}
		
		if(instance!=null) {
			instance.gameObject.SetActive(true);
		}
		else {
			instance = (Instantiate(list[0]) as AnimatedSprite);
			GameObject go = instance.gameObject;
			go.transform.parent = group;
			go.SetActive(true);
			list.Add(instance);
		}
		
		instance.Reset(transform);
		instance.GetComponent<Renderer>().sortingOrder = sorting_order+1;
		instance.transform.position = position;
		// Light helmet hits are drawn at half size on both axes, with x still mirrored by dir: dir
		// 1 and light give (-0.5, 0.5, 1).
		instance.transform.localScale = new Vector3(-dir*(light?0.5f:1),light?0.5f:1,1);
	}

	/// <summary>
	/// Same pooling as the blood splashes, with no position jitter; the sprite faces -dir and is
	/// placed at z 0.
	/// </summary>
	public void LaunchDashNinjaEffect(Vector2 position, int dir, int sorting_order) {
		AnimatedSprite instance = null;
		List<AnimatedSprite> list = effect_dash_ninja_list;
		Transform group = effects_dash_ninja;
		
		foreach(AnimatedSprite anim in list) {
			if(!anim.gameObject.activeSelf) {
				instance = anim;
				break;
			}
		}
		
		if(instance!=null) {
			instance.gameObject.SetActive(true);
		}
		else {
			instance = (Instantiate(list[0]) as AnimatedSprite);
			GameObject go = instance.gameObject;
			go.transform.parent = group;
			go.SetActive(true);
			list.Add(instance);
		}
		
		instance.Reset(transform);
		instance.GetComponent<Renderer>().sortingOrder = sorting_order+1;
		instance.transform.position = position;
		instance.transform.localScale = new Vector3(-dir,1,1);
	}

	/// <summary>
	/// Unlike EmitBlood, this starts the systems with Play, so particle counts come from each
	/// system's own emission settings.
	/// </summary>
	public void LaunchExplosion(Vector3 ground_position, Vector3 position, int dir, int sorting_order) {
		emitter_explosion_stay.transform.position = ground_position;
		// The ground part keeps the sorting order Start or the editor gave it; only the air part
		// is re-sorted below.
		emitter_explosion_stay.Play();

		emitter_explosion.transform.position = position;
		emitter_explosion.GetComponent<Renderer>().sortingOrder = sorting_order+1;
		// Every nested system of the air burst gets the same order, so the whole explosion draws
		// just above the character.
		ParticleSystem[] up_emitters = emitter_explosion.GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem up_emitter in up_emitters) {
			up_emitter.GetComponent<Renderer>().sortingOrder = sorting_order+1;
		}
		// Yaw points the burst along dir: 1 gives 90 degrees and any other value 270.
		emitter_explosion.transform.rotation = Quaternion.Euler(new Vector3(0,dir==1?90:270,0));
		emitter_explosion.Play();
	}
}
