using UnityEngine;

namespace Zalritor
{
	/// <summary>
	/// Holds the flag sprites, each named by its country code ("XX" for unknown).
	/// </summary>
	public class CountryDetection : MonoBehaviour
	{
		public Sprite[] flagSprites = new Sprite[0];

		/// <summary>
		/// Returns null when no flag has that code.
		/// </summary>
		public Sprite LoadFlagSprite (string countryCode) {
			foreach (Sprite sp in flagSprites) {
				if (sp != null && sp.name == countryCode) return sp;
			}
			return null;
		}
	}
}
