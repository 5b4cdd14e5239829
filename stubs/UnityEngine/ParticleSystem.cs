// Stand-in for Unity's ParticleSystem: plain counters, particles are emitted where the system is and age with scaled time; nothing moves or is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position;
			public float lifetime;	// remaining
			public float startLifetime;
		}

		public struct EmissionModule
		{
			internal ParticleSystem system;
			public bool enabled { get => system.emission_enabled; set => system.emission_enabled = value; }
		}

		public float duration = 5f;
		public float startLifetime = 5f;
		public float startSpeed = 5f;
		public float startRotation;
		public Color startColor = Color.white;
		public int maxParticles = 1000;
		[SerializeField] internal bool emission_enabled = true;

		bool playing;
		readonly List<Particle> particles = new List<Particle>();
		float stamp;

		public EmissionModule emission => new EmissionModule { system = this };
		public bool isPlaying => playing;
		public bool IsAlive(bool withChildren = true) { return Systems(withChildren).Any(s => { s.Age(); return s.playing || s.particles.Count > 0; }); }
		/// <summary>
		/// Play only sets the flag, and no particles are emitted over time, unlike Unity, whose
		/// playing system emits at its emission rate; here particles come only from Emit or
		/// SetParticles.
		/// </summary>
		public void Play(bool withChildren = true) { foreach (ParticleSystem s in Systems(withChildren)) s.playing = true; }
		public void Stop(bool withChildren = true) { foreach (ParticleSystem s in Systems(withChildren)) s.playing = false; }
		IEnumerable<ParticleSystem> Systems(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }

		public void Emit(int count) {
			Age();
			for (int i = 0; i < count && particles.Count < maxParticles; i++)
				particles.Add(new Particle { position = transform.position, lifetime = startLifetime, startLifetime = startLifetime });
		}

		public int GetParticles(Particle[] particles) {
			Age();
			int n = System.Math.Min(particles.Length, this.particles.Count);
			this.particles.CopyTo(0, particles, 0, n);
			return n;
		}

		public void SetParticles(Particle[] particles, int size) {
			this.particles.Clear();
			this.particles.AddRange(particles.Take(System.Math.Min(size, maxParticles)).Where(p => p.lifetime > 0f));
		}

		void Age() {
			float dt = Time.time - stamp;
			stamp = Time.time;
			for (int i = 0; i < particles.Count; i++) { Particle p = particles[i]; p.lifetime -= dt; particles[i] = p; }
			particles.RemoveAll(p => p.lifetime <= 0f);
		}

		// Unity gives every particle system its renderer
		internal override void OnAwake() { if (GetComponent<Renderer>() == null) gameObject.AddComponent<Renderer>(); }
	}
}
