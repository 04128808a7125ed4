// Stand-in for the Unity engine: ParticleSystem (with its main module) and Animator. They keep the values set on them.
using System;

namespace UnityEngine {
	public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }

	public sealed class ParticleSystem : Component {
		private Transform customSpace;
		private int maxCount = 1000;
		private ParticleSystemSimulationSpace space = ParticleSystemSimulationSpace.Local;
		private MinMaxCurve lifetime = 5f, speed = 5f;
		[NonSerialized] internal bool playing;

		public MainModule main => new MainModule(this);

		public void Play() => playing = true;

		// Like Unity's, the module is a handle: setting a value on a copy sets it on the system.
		public struct MainModule {
			private readonly ParticleSystem system;
			internal MainModule(ParticleSystem system) { this.system = system; }

			public Transform customSimulationSpace { get => system.customSpace; set => system.customSpace = value; }
			public int maxParticles { get => system.maxCount; set => system.maxCount = value; }
			public ParticleSystemSimulationSpace simulationSpace { get => system.space; set => system.space = value; }
			public MinMaxCurve startLifetime { get => system.lifetime; set => system.lifetime = value; }
			public MinMaxCurve startSpeed { get => system.speed; set => system.speed = value; }
		}

		public struct MinMaxCurve {
			internal float constant;
			internal MinMaxCurve(float constant) { this.constant = constant; }
			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}
	}

	public sealed class Animator : Behaviour {
		public float speed { get; set; } = 1f;
		internal string state;

		public void Play(string stateName) => state = stateName;
	}
}
