// Stand-in for the Volumetric Fog & Mist asset's VolumetricFog: tracks the scene's point lights for the fog (by index, up to six); nothing is drawn.
using UnityEngine;

namespace VolumetricFogAndMist {
	public class VolumetricFog : MonoBehaviour {
		public static VolumetricFog instance;

		public GameObject[] pointLights = new GameObject[6];

		void Awake () {
			instance = this;
		}

		void OnDestroy () {
			if (instance == this) instance = null;
		}

		public GameObject GetPointLight (int index) {
			if (index < 0 || index >= pointLights.Length) return null;
			if (pointLights[index] == null) trackPointLights();
			return pointLights[index];
		}

		void trackPointLights () {
			Light[] lights = FindObjectsOfType<Light>();
			for (int i = 0; i < pointLights.Length; i++) {
				if (pointLights[i] != null) continue;
				foreach (Light light in lights) {
					if (light.type == LightType.Point && !isTracked(light.gameObject)) {
						pointLights[i] = light.gameObject;
						break;
					}
				}
			}
		}

		bool isTracked (GameObject obj) {
			for (int i = 0; i < pointLights.Length; i++) {
				if (pointLights[i] == obj) return true;
			}
			return false;
		}
	}
}
