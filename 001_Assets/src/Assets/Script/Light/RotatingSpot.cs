using System.Collections.Generic;
using UnityEngine;

public class RotatingSpot : MonoBehaviour {

	int next_dir;
	float curve_x;
	float curve_y;
	float bezier_time;
	int current_index;
	
	Transform current_movement;

	public float speed = 1;
	public bool reverse_movement = true;

	int dir = 1;

	private List<Transform> movements = new List<Transform>(); // Liste des ensembles de 3 points Transform bezier
	Vector3 start_pos = Vector3.zero;
	Vector3 control_pos = Vector3.zero;
	Vector3 end_pos = Vector3.zero;

	Vector3 initial_rotation = Vector3.zero;

	void Awake () {
		initial_rotation = transform.rotation.eulerAngles;
	}

	void Start(){
		// Every Transform tagged Movement under the parent is a curve; sorting by name sets the
		// order they are played in.
		Transform[] t = transform.parent.GetComponentsInChildren<Transform>();
		if(t!=null){
			System.Array.Sort(t, (t1,t2)=>t1.name.CompareTo(t2.name));
			foreach (Transform trans in t) {
				if(trans.tag=="Movement"){
					movements.Add(trans);
				}
			}
			GetMovement();
		}
	}
	
	// Update is called once per frame
	void Update () {
	
		// On met dir à 1 si le spot avance, sinon il recule (-1)
		bezier_time +=  GameManager.delta * dir * speed;
		
		// Past either end of the current curve, the next one is loaded and bezier_time is reset.
		if ((dir == 1 && bezier_time > 1f) || (dir == -1 && bezier_time < 0f)) {
			GetMovement();
		}
		
		// On applique la loi de déplacement du Bezier, à toute les coordonnées, en respectant les 3 points
		curve_x = (1f - bezier_time) * (1f - bezier_time) * start_pos.x + 2f * bezier_time * (1f - bezier_time) * control_pos.x + bezier_time * bezier_time * end_pos.x;
		curve_y = (1f - bezier_time) * (1f - bezier_time) * start_pos.y + 2f * bezier_time * (1f - bezier_time) * control_pos.y + bezier_time * bezier_time * end_pos.y;
		
		// On oriente le spot vers le point de la courbe
		transform.LookAt (new Vector3(curve_x, curve_y, 0.0f));
		
		// On éfface par divers manipulations des angles, la rotation en X;
		Vector3 rot = transform.rotation.eulerAngles;
		rot.x += initial_rotation.x;
		transform.rotation = Quaternion.Euler(rot);
		
		current_movement.rotation = Quaternion.Euler (Vector3.zero);

	}

	void GetMovement () {

		// A turn decided on the previous call only takes effect now, so the curve at the end of
		// the list is finished before turning.
		if (next_dir != 0) {
			dir = next_dir;
		}

		current_movement = movements[current_index];
		start_pos = current_movement.FindChild("1_Start").position;
		control_pos = current_movement.FindChild("2_Control").position;
		end_pos = current_movement.FindChild("3_End").position;
		
		current_index+=dir; // On place l'index du mouvement actuel (dans la liste)
		
		if(current_index<0){
			current_index=0;
			next_dir=1;
		}else if(current_index==movements.Count){
			if(reverse_movement){
				current_index=movements.Count-1;
				next_dir=-1;
			}else{
				current_index=0;
				next_dir=1;
			}
		}else{
			next_dir = 0;
		}
		
		bezier_time=((dir==1)?0:1); // Si on avance on reprends la courbe au début (t==0), sinon on la commence à l'autre bout (t==1)
	
	}
}
