using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Files the player keeps in the persistent data folder.
/// </summary>
public static class PersistentData {
	/// <summary>
	/// A sprite for each PNG image in the folder (under Application.persistentDataPath), named
	/// after its file, in name order; an empty list when the folder does not exist.
	/// </summary>
	public static List<Sprite> getSprites(string folder) {
		List<Sprite> sprites = new List<Sprite>();
		string dir = Path.Combine(Application.persistentDataPath, folder);
		if (!Directory.Exists(dir)) return sprites;

		string[] files = Directory.GetFiles(dir, "*.png");
		System.Array.Sort(files);
		foreach (string file in files) {
			byte[] data = File.ReadAllBytes(file);
			// The PNG header holds the width and height, big-endian, at bytes 16 and 20.
			if (data.Length < 24) continue;
			int width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
			int height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			Texture2D tex = new Texture2D(width, height);
			tex.name = Path.GetFileNameWithoutExtension(file);
			Sprite sp = Sprite.Create(tex, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
			sp.name = tex.name;
			sprites.Add(sp);
		}
		return sprites;
	}
}
