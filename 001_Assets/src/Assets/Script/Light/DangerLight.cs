/*
 * Pulses a Light's range between its starting range and max_range, with the pulse speed growing by
 * incrementation_speed every second of GameManager.delta, so the throb gets ever faster.
 */
using UnityEngine;

public class DangerLight : MonoBehaviour {

	float t;

	private Light l;
	public float max_range = 2;
	public float start_speed = 1;
	public float incrementation_speed = 1;
	private float start_range = 0.6f;

	private int dir = 1;

	private float current_speed = 1;

	// Use this for initialization
	void Awake () {
		l = GetComponent<Light> ();
	}

	void Start () {
		start_range = l.range;
	}
	
	// Update is called once per frame
	void Update () {

		float delta=GameManager.delta; 

		current_speed += delta * incrementation_speed;
		
		t+=this.dir*delta*current_speed;
		
		if(t>=1f){
			t=1f;
			dir=-1;
		}else if(t<=0f){
			t=0f;
			dir=1;
		}
		
		l.range=Mathf.Lerp(this.start_range,max_range,t);
		
	}
}
