/*
 * Swaps groups of animation clips on an animator at runtime, each group stored under a string key.
 * Init must run first: it wraps the animator's current controller in an AnimatorOverrideController
 * and installs that wrapper. AddOverrides registers groups, and Change writes one group's clips
 * into the wrapper, leaving earlier overrides in place.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimationClipOverrides : MonoBehaviour
{
    [Serializable] public class AnimationClipOverride
    {
        public string clipNamed;
        public AnimationClip overrideWith;
    } 

	private AnimatorOverrideController override_controller; 
	private Dictionary<string, AnimationClipOverride[]> clips_dictionnary = new Dictionary<string, AnimationClipOverride[]>();

	public void Init (Animator animator)
	{
		override_controller = new AnimatorOverrideController();
        override_controller.name = "Overriden";
        override_controller.runtimeAnimatorController = animator.runtimeAnimatorController;
		animator.runtimeAnimatorController = override_controller;
	}

	public void AddOverrides (string type, AnimationClipOverride[] clips)
	{
		if(clips != null)
		{
			// Empty groups and keys already registered are ignored, so the first group stored
			// under a key is kept.
			if (clips.Length > 0 && !clips_dictionnary.ContainsKey(type))
			{
				clips_dictionnary.Add(type, clips);
			}
		}
	}

	public void Change (string type)
	{
    	AnimationClipOverride[] override_list;
		clips_dictionnary.TryGetValue(type, out override_list);
		if (override_list != null )
		{
			if (override_list.Length > 0)
			{
	        	foreach (AnimationClipOverride over in override_list)
				{
	        	    override_controller[over.clipNamed] = over.overrideWith;
				}
			}
		}
	}
}
