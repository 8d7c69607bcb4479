/*
 * Declares an empty ScriptableObject type and a value type pairing a position with a rotation.
 */
using UnityEngine;
using Zalritor;

namespace Zalritor {
	public class PathPoints : ScriptableObject
	{	
	}//Class



	public struct Point
	{
		public Vector3 position;
		public Quaternion rotation;

		public Point (Vector3 pos, Quaternion rot)
		{
			position = pos;
			rotation = rot;
		}
	}


}
