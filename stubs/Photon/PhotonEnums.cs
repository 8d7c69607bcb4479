// Stand-in for Photon PUN classic's PhotonTargets (who an RPC goes to) and ClientState (the client's connection state).
public enum PhotonTargets {
	All,
	Others,
	MasterClient
}

public enum ClientState {
	JoinedLobby,
	Joined
}
