using UnityEngine;

namespace Zalritor
{
	/// <summary>
	/// Marks a lobby room button as taking pointer events; MainMenu adds it to each button it builds.
	/// </summary>
	public class PointerEventsController : MonoBehaviour
	{
	}
}
