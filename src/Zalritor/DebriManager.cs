using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// Dirt and debris chunks thrown off by wheels and explosions.
	/// </summary>
	public class DebriManager : MonoBehaviour {
		public void createSkidChunk(Vector3 pos, float scale, Vector3 velocity) {
			GameObject chunk = new GameObject("SkidChunk");
			chunk.transform.position = pos;
			chunk.transform.localScale = Vector3.one * scale;
			chunk.transform.parent = transform;
			Rigidbody rb = chunk.AddComponent<Rigidbody>();
			rb.velocity = velocity;
			Destroy(chunk, 3f);
		}
	}
}
