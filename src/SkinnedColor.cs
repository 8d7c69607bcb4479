using UnityEngine;

public class SkinnedColor : MonoBehaviour {
	
	public Texture[] colorTextures;

	SkinnedMeshRenderer skinRenderer;

	void setNameColor(string colorName) {
		skinRenderer = GetComponent<SkinnedMeshRenderer>();
		
		Material[] skinnedMaterials = (Material[]) skinRenderer.materials.Clone(); 
		
		// Naming is seriously weird textures have to be switched for some reason.
		if (colorName == "blue") {
			// Needs a second material slot and two textures. "blue" picks the first texture; any
			// other name, including null, picks the second.
			skinnedMaterials[1].mainTexture = colorTextures[0];
		} else {
			skinnedMaterials[1].mainTexture = colorTextures[1];
		}
		
		// re-assign the array
		skinRenderer.materials = (Material[]) skinnedMaterials.Clone(); 
	}
}
