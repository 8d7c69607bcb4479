// Stand-in for Photon PUN classic's RoomInfo and Room: a room's name, player count, size and stored custom properties; the lobby sees only the properties listed for it.
using ExitGames.Client.Photon;

public class RoomInfo {
	internal string name;
	internal int playerCount;
	internal byte maxPlayers;
	internal Hashtable customProperties = new Hashtable();

	public string Name { get { return name; } }
	public int PlayerCount { get { return playerCount; } }
	public byte MaxPlayers { get { return maxPlayers; } }
	public Hashtable CustomProperties { get { return customProperties; } }
}

public class Room : RoomInfo {
	string[] propsListedInLobby = new string[0];

	internal Room(string roomName, RoomOptions options) {
		name = roomName;
		maxPlayers = options.MaxPlayers;
		if (options.CustomRoomProperties != null) customProperties.merge(options.CustomRoomProperties);
		if (options.CustomRoomPropertiesForLobby != null) propsListedInLobby = options.CustomRoomPropertiesForLobby;
	}

	public void SetCustomProperties(Hashtable propertiesToSet) {
		customProperties.merge(propertiesToSet);
	}

	internal RoomInfo lobbyInfo() {
		RoomInfo info = new RoomInfo();
		info.name = name;
		info.playerCount = playerCount;
		info.maxPlayers = maxPlayers;
		foreach (string key in propsListedInLobby)
			if (customProperties.ContainsKey(key)) info.customProperties[key] = customProperties[key];
		return info;
	}
}
