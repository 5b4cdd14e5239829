// Stand-in for Unity's audio (AudioSource, AudioClip, AudioListener, filters, AudioMixer): plain, no sound; a source plays for its clip's length in real time.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		// a placeholder clip lasts one second unless the host says otherwise
		public float length { get; set; } = 1f;
	}

	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		[SerializeField] float m_Pitch = 1f;
		public bool loop;
		public bool playOnAwake = true;
		public float spatialBlend;
		public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public float dopplerLevel = 1f;
		public bool ignoreListenerPause;
		public AudioMixerGroup outputAudioMixerGroup;

		bool playing;
		float position, stamp;	// play position (seconds of clip) at real time 'stamp'

		// audio runs in real time, not scaled time, and holds while the listener is paused
		bool Running => playing && !(AudioListener.pause && !ignoreListenerPause);
		float Position => position + (Running ? (Time.realtimeSinceStartup - stamp) * m_Pitch : 0f);
		internal void Fold() { position = Position; stamp = Time.realtimeSinceStartup; }
		float Length => clip != null ? clip.length : 0f;

		public float pitch { get => m_Pitch; set { Fold(); m_Pitch = value; } }
		public float time {
			get { float p = Position; return loop && Length > 0f ? p % Length : System.Math.Min(p, Length); }
			set { position = value; stamp = Time.realtimeSinceStartup; }
		}
		public bool isPlaying => playing && isActiveAndEnabled && (loop ? Length > 0f : Position < Length);

		public void Play() {
			if (!isActiveAndEnabled) return;
			if (playing || position >= Length) position = 0f;	// else from the time set before
			playing = true;
			stamp = Time.realtimeSinceStartup;
		}
		public void Stop() { playing = false; position = 0f; }

		internal override void OnSwitch(bool enabled) {
			if (!enabled) Stop();
			else if (playOnAwake && clip != null) Play();
		}
	}

	public static class AudioListener
	{
		static bool paused;
		public static float volume = 1f;
		public static bool pause {
			get => paused;
			set { foreach (AudioSource s in Object.FindObjectsOfType<AudioSource>()) s.Fold(); paused = value; }
		}
	}

	public class AudioLowPassFilter : Behaviour
	{
		public float cutoffFrequency = 5000f;
	}

	public class AudioReverbZone : Behaviour
	{
		public int room = -1000;
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> values = new Dictionary<string, float>();
		// host-facing: the snapshot last transitioned to (the heaviest one of a blend)
		public AudioMixerSnapshot currentSnapshot { get; internal set; }

		public bool SetFloat(string name, float value) { values[name] = value; return true; }
		public bool GetFloat(string name, out float value) { return values.TryGetValue(name, out value); }

		public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach) {
			currentSnapshot = snapshots.Zip(weights, (s, w) => (s, w)).OrderByDescending(p => p.w).Select(p => p.s).FirstOrDefault();
		}
	}

	public class AudioMixerGroup : Object
	{
		AudioMixer mixer;
		public AudioMixerGroup(AudioMixer mixer = null) { this.mixer = mixer; }
		public AudioMixer audioMixer => mixer ?? (mixer = new AudioMixer());
	}

	public class AudioMixerSnapshot : Object
	{
		AudioMixer mixer;
		public AudioMixerSnapshot(AudioMixer mixer = null) { this.mixer = mixer; }
		public AudioMixer audioMixer => mixer ?? (mixer = new AudioMixer());
		public void TransitionTo(float timeToReach) { audioMixer.currentSnapshot = this; }
	}
}
