/*
 * Makes this object's Light flash: a coroutine started in Start waits 0.4 s, lights it for 0.1 s,
 * then sets it dark again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Strobe : MonoBehaviour
{
	public Strobe()
	{
	}

	public virtual new void Start()
	{
		StartCoroutine_Auto(flickerLight());
	}

	public virtual new void Update()
	{
	}

	public virtual IEnumerator flickerLight()
	{
		var x = 1;
		while (x > 0)
		{
			yield return new WaitForSeconds(0.4f);
			this.gameObject.GetComponent<Light>().intensity = (this.gameObject.GetComponent<Light>().intensity + 1);
			yield return new WaitForSeconds(0.1f);
			this.gameObject.GetComponent<Light>().intensity = 0;
			x++;
		}
	}

	public virtual void Main()
	{
	}
}
