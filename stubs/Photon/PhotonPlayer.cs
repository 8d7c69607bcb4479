// Stand-in for Photon PUN classic's PhotonPlayer: the local client's actor number (-1 until it is in a room) and its stored custom properties.
using ExitGames.Client.Photon;

public class PhotonPlayer {
	internal int actorNumber = -1;
	Hashtable customProperties = new Hashtable();

	public int ID { get { return actorNumber; } }
	public Hashtable CustomProperties { get { return customProperties; } }

	public void SetCustomProperties(Hashtable propertiesToSet) {
		customProperties.merge(propertiesToSet);
	}
}
