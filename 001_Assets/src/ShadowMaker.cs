/*
 * Draws a sprite's shadow, or a white reflection, as a flipped and tilted copy of a host sprite.
 * Init sets the starting pose for the chosen type, and Animate then copies the host sprite and
 * places it from a distance value and a facing direction. In Level 8-1 and 8-2, ChangeReflection
 * also builds a sibling "Reflection" object, and Animate drives that object too. SetMirrorMaterial
 * and ActivateMirror do nothing until that object exists, and Awake must run before
 * ChangeReflection so the default material can be restored.
 */
using UnityEngine;

public class ShadowMaker : MonoBehaviour {
	
	public enum ShadowType { NONE, CHARACTER, WEAPON, ANIMATION, CUSTOM, LEECH }
	/// <summary>
	/// This holds NONE, the enum default, until Init is called, and Animate returns early while it
	/// is NONE.
	/// </summary>
	ShadowType shadow_type;

	SpriteRenderer sprite_renderer;
	[HideInInspector]
	public bool shadow_reflection = false;
	/// <summary>
	/// Captured in Awake so that ChangeReflection can restore it when it is given no material.
	/// </summary>
	Material default_material;

	// mirror reflection
	GameObject reflection_object;
	SpriteRenderer reflection_renderer;

	void Awake() {
		sprite_renderer = GetComponent<SpriteRenderer>();
		// Black at half alpha is the plain shadow look.
		sprite_renderer.color = new Color( 0, 0, 0, 0.5f );
		default_material = sprite_renderer.material;
	}

	public void Init( ShadowType type ) {
		shadow_type = type;
		// CUSTOM and NONE have no case here, so they leave the flip, position and scale as they
		// are.
		switch( shadow_type ) {
		case ShadowType.CHARACTER:
			sprite_renderer.flipX = false;
			sprite_renderer.flipY = true;
			transform.localPosition = new Vector3( 0, 0.06f, 0 );
			transform.localScale = new Vector3( 1, 1, 1 );
			break;
		case ShadowType.WEAPON:
			sprite_renderer.flipX = false;
			sprite_renderer.flipY = true;
			transform.localPosition = new Vector3( 0, -0.04f, 0 );
			transform.localScale = new Vector3( 1, 1, 1 );
			break;
		case ShadowType.ANIMATION:
			sprite_renderer.flipX = false;
			sprite_renderer.flipY = true;
			transform.localPosition = new Vector3( 0, 0.06f, 0 );
			transform.localScale = new Vector3( 1, 1, 1 );
			break;
		case ShadowType.LEECH:
			sprite_renderer.flipX = false;
			sprite_renderer.flipY = true;
			transform.localPosition = new Vector3( 0, 0.44f, 0 );
			transform.localScale = new Vector3( 1, 1, 1 );
			break;
		}
	}

	public void ChangeReflection( bool reflection, Material material = null ) {
		shadow_reflection = reflection;
		if( material != null ) {
			sprite_renderer.material = material;
		} else sprite_renderer.material = default_material;

		// Reflection mode gives white at a quarter alpha, so true yields (1,1,1,0.25) and false
		// yields (0,0,0,0.5).
		float alpha = 0.5f;
		Color color = sprite_renderer.color;
		color.r = color.g = color.b = shadow_reflection ? 1.0f : 0.0f;
		if( color.r > 0.0f ) {
			alpha = 0.25f;
		}
		sprite_renderer.color = new Color(color.r, color.g, color.b, alpha);

		// add reflection support
		if( reflection_object != null ) {
			// Any earlier mirror object is destroyed first, so repeated calls leave only one.
			Destroy( reflection_object );
		}

		// levels 8-1 and 8-2
		if( GameManager.current_scene == "Level 8-1" || GameManager.current_scene == "Level 8-2" ) {
			reflection_object = new GameObject("Reflection");
			// It is parented to the shadow's parent, so it sits beside the shadow and follows the
			// host, not the shadow's own offset.
			reflection_object.transform.SetParent(transform.parent);
			reflection_object.transform.localPosition = Vector2.zero;
			reflection_object.layer = LayerMask.NameToLayer("Reflection");
			reflection_renderer = reflection_object.AddComponent(typeof(SpriteRenderer)) as SpriteRenderer;
			reflection_renderer.sortingLayerName = "Background";
			reflection_renderer.sortingOrder = 2;
			reflection_renderer.color = new Color(1, 1, 1, 0.5f);
		}
	}

	public void SetMirrorMaterial( Material mat ) {
		if( reflection_renderer != null ) {
			reflection_renderer.material = mat;
		}
	}

	public void ActivateMirror( bool activate ) {
		if( reflection_renderer != null ) {
			reflection_renderer.enabled = activate;
		}
	}

	public void SetAlpha( float alpha, bool lock_down = true ) {
		// The stored alpha is half the request, and negative requests become 0. With lock_down the
		// alpha can only fall: SetAlpha(0.6) writes 0.3 only if the current alpha is above 0.3.
		if( alpha < 0.0f ) alpha = 0.0f;
		Color color = sprite_renderer.color;
		if( lock_down ) {
			if( color.a > alpha*0.5f ) {
				sprite_renderer.color = new Color(color.r, color.g, color.b, alpha*0.5f);
			}
		} else sprite_renderer.color = new Color(color.r, color.g, color.b, alpha*0.5f);
	}

	/// <summary>
	/// Uses no rotation and a unit parent scale.
	/// </summary>
	public void Animate( Sprite sprite, float distance, int dir_x ) { Animate( sprite, distance, dir_x, Quaternion.Euler(Vector3.zero), Vector3.one ); }

	public void Animate( Sprite sprite, float distance, int dir_x, Quaternion rotation, Vector3 parent_scale ) {

		if( shadow_type == ShadowType.NONE || sprite_renderer == null ) return;

		sprite_renderer.sprite = sprite;

		bool is_shadow_android = false;

		switch( shadow_type ) {
		case ShadowType.CHARACTER:
			sprite_renderer.flipX = (dir_x == -1);
			// The shadow drops by a fifth of distance, rounded to two decimals: distance 1 gives
			// -0.2 + 0.06 = -0.14.
			transform.localPosition = new Vector3( 0, (float)System.Math.Round(-distance*0.2f, 2) + 0.06f, 0 );
			// The fixed X angle of 284 tilts the flipped sprite, while Y and Z follow the given
			// rotation.
			transform.localRotation = Quaternion.Euler( 284, rotation.eulerAngles.y, rotation.eulerAngles.z );
			break;
		case ShadowType.WEAPON:
			sprite_renderer.flipX = (dir_x == -1);
			transform.localPosition = new Vector3( 0, (float)System.Math.Round(-distance*0.2f, 2) - 0.04f, 0 );
			// When dir_x equals parent_scale.x, Z becomes 360 minus the angle; otherwise it is
			// kept.
			transform.localRotation = Quaternion.Euler( 288, rotation.eulerAngles.y, (dir_x == parent_scale.x ? 360.0f - rotation.eulerAngles.z : rotation.eulerAngles.z) );
			transform.localScale = new Vector3( parent_scale.x, parent_scale.y, 1 );
			// With this flag set, the mirror's X offset below follows dir_x, and only WEAPON sets
			// it.
			is_shadow_android = true;
			break;
		case ShadowType.ANIMATION:
			transform.localPosition = new Vector3( 0, 0.06f, 0 );
			transform.localRotation = Quaternion.Euler( 284, rotation.eulerAngles.y, rotation.eulerAngles.z );
			break;
		case ShadowType.CUSTOM:
			transform.localPosition = new Vector3( 0, 0.06f, 0 );
			transform.localRotation = Quaternion.Euler( 284, rotation.eulerAngles.y, rotation.eulerAngles.z );
			break;
		case ShadowType.LEECH:
			// shadow
			transform.localPosition = new Vector3( 0, (float)System.Math.Round(-distance*2.0f, 2) + 0.44f, 0 );
			transform.localRotation = Quaternion.Euler( 284, rotation.eulerAngles.y, rotation.eulerAngles.z );
			break;
		}

		// mirror reflection
		if( reflection_renderer != null ) {
			// The mirror rises with distance, so distance 0.3 gives y 0.8; its x is -0.5, or +0.5
			// for WEAPON facing left.
			reflection_renderer.transform.localPosition = new Vector2( -0.5f*(is_shadow_android?dir_x:1), 0.5f + distance );
			Vector3 fix_offset = rotation.eulerAngles;
			// The Z angle is negated when dir_x is -1.
			reflection_renderer.transform.localRotation = Quaternion.Euler( fix_offset.x, fix_offset.y, dir_x*fix_offset.z );
			reflection_renderer.flipX = (dir_x == -1 ? true : false);
			reflection_renderer.sprite = sprite;
		}

	}

	public void Activate() {
		// The shadow and the mirror are switched on and off together.
		sprite_renderer.enabled = true;
		if( reflection_renderer != null ) {
			reflection_renderer.enabled = true;
		}
	}

	public void Deactivate() {
		sprite_renderer.enabled = false;
		if( reflection_renderer != null ) {
			reflection_renderer.enabled = false;
		}
	}

}
