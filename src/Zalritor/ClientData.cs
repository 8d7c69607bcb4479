using UnityEngine;

namespace Zalritor
{
	/// <summary>
	/// The client's choices carried into the map scene; MapManager sizes the terrain by chosenMapID.
	/// </summary>
	public class ClientData : MonoBehaviour
	{
		public static ClientData s;
		public static int chosenMapID = 0;

		void Awake () {
			s = this;
		}
	}
}
