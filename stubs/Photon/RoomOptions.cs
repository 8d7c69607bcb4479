// Stand-in for Photon PUN classic's RoomOptions and TypedLobby: the settings CreateRoom reads.
using ExitGames.Client.Photon;

public class RoomOptions {
	public Hashtable CustomRoomProperties;
	public string[] CustomRoomPropertiesForLobby;
	public byte MaxPlayers;
}

public class TypedLobby {
	public static readonly TypedLobby Default = new TypedLobby();
}
