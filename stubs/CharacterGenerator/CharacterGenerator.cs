// Stand-in for the "Character Customization" example's CharacterGenerator (with the game's assignParent): keeps a character and one element per category, reads and writes them as a config "character|category|element|...", and builds the avatar as a GameObject with its animation clips and one child per element. Its catalogue is in memory, so nothing has to be downloaded first.
using System.Collections.Generic;
using UnityEngine;

public class CharacterGenerator {
	static string[] characters = { "Female", "Male" };
	static string[] categories = { "face", "eyes", "hair", "top", "pants", "shoes" };
	static string[] variants = { "plain", "red", "blue" };
	static string[] clips = { "idle1", "drive", "walkin", "item_shirt", "item_pants", "item_boots" };

	int characterIndex;
	Dictionary<string, int> elementIndex = new Dictionary<string, int>();
	Transform parent;

	/// <summary>
	/// ReadyToUse and ConfigReady are always true in this stub. The example's generator reports
	/// false until its asset bundles have downloaded.
	/// </summary>
	public static bool ReadyToUse {
		get { return true; }
	}

	public bool ConfigReady {
		get { return true; }
	}

	public float CurrentConfigProgress {
		get { return ConfigReady ? 1f : 0f; }
	}

	CharacterGenerator () {
		foreach (string category in categories) elementIndex[category] = 0;
	}

	public static CharacterGenerator CreateWithConfig (string config) {
		CharacterGenerator generator = new CharacterGenerator();
		string[] settings = config.Split('|');
		generator.characterIndex = Mathf.Max(0, System.Array.IndexOf(characters, settings[0]));
		for (int i = 1; i + 1 < settings.Length; i += 2) {
			if (!generator.elementIndex.ContainsKey(settings[i])) continue;
			string variant = settings[i + 1].Split('_')[0];
			generator.elementIndex[settings[i]] = Mathf.Max(0, System.Array.IndexOf(variants, variant));
		}
		return generator;
	}

	public static CharacterGenerator CreateWithRandomConfig (string gender) {
		CharacterGenerator generator = new CharacterGenerator();
		generator.characterIndex = Mathf.Max(0, System.Array.IndexOf(characters, gender));
		foreach (string category in categories) {
			generator.elementIndex[category] = Random.Range(0, variants.Length);
		}
		return generator;
	}

	public void assignParent (Transform parent) {
		this.parent = parent;
	}

	public void ChangeCharacter (bool next) {
		characterIndex = step(characterIndex, characters.Length, next);
	}

	public void ChangeElement (string category, bool next) {
		if (!elementIndex.ContainsKey(category)) return;
		elementIndex[category] = step(elementIndex[category], variants.Length, next);
	}

	public string GetConfig () {
		string config = characters[characterIndex];
		foreach (string category in categories) {
			config += "|" + category + "|" + elementName(category);
		}
		return config;
	}

	public GameObject Generate () {
		GameObject root = new GameObject(characters[characterIndex]);
		if (parent) {
			root.transform.parent = parent;
			root.transform.localPosition = Vector3.zero;
			root.transform.localRotation = Quaternion.identity;
		}
		Animation anim = root.AddComponent<Animation>();
		foreach (string clip in clips) anim.AddClip(clip, 2f);
		// This stub leaves the SkinnedMeshRenderer empty and makes each element child a bare
		// GameObject. The example's Generate combines the chosen elements' meshes, bones and
		// materials into the renderer.
		root.AddComponent<SkinnedMeshRenderer>();
		return Generate(root);
	}

	public GameObject Generate (GameObject root) {
		root.name = characters[characterIndex];
		for (int i = root.transform.childCount - 1; i >= 0; i--) {
			Object.DestroyImmediate(root.transform.GetChild(i).gameObject);
		}
		foreach (string category in categories) {
			GameObject element = new GameObject(elementName(category));
			element.transform.parent = root.transform;
			element.transform.localPosition = Vector3.zero;
			element.transform.localRotation = Quaternion.identity;
		}
		return root;
	}

	string elementName (string category) {
		return variants[elementIndex[category]] + "_" + category;
	}

	static int step (int index, int count, bool next) {
		return (index + (next ? 1 : count - 1)) % count;
	}
}
