using UnityEngine;

/// <summary>
/// The scene's shared settings, reached through GameData.s.
/// </summary>
public class GameData : MonoBehaviour {
	public static GameData s;
	public GameSettings settings = new GameSettings();

	void Awake() {
		s = this;
	}
}
