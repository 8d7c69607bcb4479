using System.Collections.Generic;
using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// The HUD list of players' info tags; each Nametag fills its own tag once a second.
	/// </summary>
	public class Infotags : MonoBehaviour {
		List<Infotag> tags = new List<Infotag>();

		public Infotag addTag(string teamName) {
			Infotag tag = new Infotag();
			tag.teamName = teamName;
			tags.Add(tag);
			return tag;
		}

		public void removeTag(Infotag tag) {
			tags.Remove(tag);
		}

		void OnGUI() {
			float y = 60;
			foreach (Infotag tag in tags) {
				string txt = tag.infoString;
				if (tag.showFlag) {
					txt += "  [FLAG]";
				}
				GUI.Label(new Rect(Screen.width - 210, y, 200, 40), txt);
				y += 40;
			}
		}
	}
}
