// Stand-in for Photon PUN classic's Photon.MonoBehaviour: a MonoBehaviour that reaches the PhotonView on its object.
namespace Photon {
	public class MonoBehaviour : UnityEngine.MonoBehaviour {
		public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
	}
}
