// Stand-in for Unity's ParticleSystem: keeps its emission and gravity settings; emits nothing.
namespace UnityEngine {
	public class ParticleSystem : Component {
		bool emissionEnabled = true;
		float rateMultiplier = 1f;

		public float gravityModifier { get; set; }

		public EmissionModule emission { get { return new EmissionModule(this); } }
		public MainModule main { get { return new MainModule(this); } }

		public struct EmissionModule {
			ParticleSystem system;

			internal EmissionModule(ParticleSystem system) { this.system = system; }

			public bool enabled {
				get { return system.emissionEnabled; }
				set { system.emissionEnabled = value; }
			}
			public float rateOverTimeMultiplier {
				get { return system.rateMultiplier; }
				set { system.rateMultiplier = value; }
			}
		}

		/// <summary>
		/// MainModule exposes no settings here, unlike Unity's, which carries duration, looping,
		/// gravity modifier and more.
		/// </summary>
		public struct MainModule {
			ParticleSystem system;

			internal MainModule(ParticleSystem system) { this.system = system; }
		}
	}
}
