/*
 * Serializable settings: reticle sprites and an event camera distance.
 */
using UnityEngine;

[System.Serializable]
public class GameSettings {
	public Sprite defaultReticle;
	[HideInInspector]
	public Texture2D preferredReticle;
	public float eventCamDist = 300;
}
