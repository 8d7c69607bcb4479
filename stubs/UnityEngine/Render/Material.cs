// Stand-in for Unity's Material: keeps its main texture and named colours; draws nothing.
using System.Collections.Generic;

namespace UnityEngine {
	public class Material : Object {
		Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public Texture mainTexture { get; set; }

		// Host side: a blank material.
		public Material() { }

		public Material(Material source) {
			name = source.name;
			mainTexture = source.mainTexture;
			colors = new Dictionary<string, Color>(source.colors);
		}

		public Color GetColor(string name) {
			Color c;
			return colors.TryGetValue(name, out c) ? c : new Color(0f, 0f, 0f, 0f);
		}
		public void SetColor(string name, Color value) { colors[name] = value; }

		internal override Object cloneAsset() {
			Material m = (Material)base.cloneAsset();
			m.colors = new Dictionary<string, Color>(colors);
			return m;
		}
	}
}
