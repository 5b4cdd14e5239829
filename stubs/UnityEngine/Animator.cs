// Stand-in for Unity's Animator and its controller types: plain, no clips, no transitions, no events; each state lasts one second.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// IsInTransition is always false. A trigger is set to 1 and stays set until ResetTrigger or
	/// Rebind, because no transition consumes it as Unity's transitions do. fullPathHash here
	/// hashes the bare state name, where Unity's hashes the layer-qualified path, and the hash
	/// function is not Animator.StringToHash.
	/// </summary>
	public class AnimationClip : Object { }

	public class RuntimeAnimatorController : Object { }

	public class AnimatorOverrideController : RuntimeAnimatorController
	{
		readonly Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();
		public RuntimeAnimatorController runtimeAnimatorController;

		public AnimatorOverrideController() { }
		public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

		public AnimationClip this[string name] {
			get { return overrides.TryGetValue(name, out AnimationClip c) ? c : null; }
			set { overrides[name] = value; }
		}
	}

	public struct AnimatorStateInfo
	{
		internal string name;
		public float normalizedTime { get; internal set; }
		public int fullPathHash => Animator.Hash(name);
		public bool IsName(string name) { return name == this.name; }
	}

	public class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController;

		static readonly Dictionary<int, string> names = new Dictionary<int, string>();
		internal readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
		readonly Dictionary<int, float> weights = new Dictionary<int, float>();
		readonly Dictionary<int, (string name, float start)> states = new Dictionary<int, (string, float)>();
		float speed_ = 1f, played, stamp;	// 'played': seconds of animation (× speed) run up to scaled time 'stamp'

		// a stable hash of a state's name (0: no state yet), remembered so that Play(hash) finds the name
		internal static int Hash(string name) {
			if (name == null) return 0;
			int h = -2128831035;
			foreach (char c in name) h = (h ^ c) * 16777619;
			names[h] = name;
			return h;
		}

		// it runs while enabled on a live object
		float Elapsed(bool running) => running && Time.time > stamp ? (Time.time - stamp) * speed_ : 0f;
		float Played => played + Elapsed(on);
		internal override void OnSwitch(bool enabled) {
			if (!enabled) played += Elapsed(true);
			stamp = Time.time;
		}

		public float speed { get => speed_; set { played = Played; stamp = Time.time; speed_ = value; } }
		public bool isInitialized => true;
		public bool IsInTransition(int layerIndex) { return false; }
		public void Update(float deltaTime) { played += deltaTime * speed_; }

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) {
			int l = layer < 0 ? 0 : layer;
			if (float.IsNegativeInfinity(normalizedTime)) {
				if (states.TryGetValue(l, out var s) && s.name == stateName) return;
				normalizedTime = 0f;
			}
			states[l] = (stateName, Played - normalizedTime);
		}
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) {
			Play(names.TryGetValue(stateNameHash, out string n) ? n : null, layer, normalizedTime);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) {
			var s = states.TryGetValue(layerIndex, out var v) ? v : (null, 0f);
			return new AnimatorStateInfo { name = s.name, normalizedTime = Played - s.start };
		}

		public void Rebind() { states.Clear(); parameters.Clear(); }

		public void SetTrigger(string name) { parameters[name] = 1f; }
		public void ResetTrigger(string name) { parameters[name] = 0f; }
		public void SetBool(string name, bool value) { parameters[name] = value ? 1f : 0f; }
		public bool GetBool(string name) { return parameters.TryGetValue(name, out float v) && v != 0f; }
		public void SetFloat(string name, float value) { parameters[name] = value; }
		public void SetInteger(string name, int value) { parameters[name] = value; }

		public float GetLayerWeight(int layerIndex) { return weights.TryGetValue(layerIndex, out float w) ? w : layerIndex == 0 ? 1f : 0f; }
		public void SetLayerWeight(int layerIndex, float weight) { weights[layerIndex] = weight; }
	}
}
