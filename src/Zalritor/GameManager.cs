using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Zalritor {
	/// <summary>
	/// Base of the mode managers (GameManagerRace, GameManagerDefend): the client, the room and
	/// player properties, leaving the room, and the hooks each mode fills in.
	/// </summary>
	public class GameManager : MonoBehaviour {
		public static GameManager s;
		public static Color clr_brightBlue2 = new Color(0.4f, 0.75f, 1f);
		public static Color clr_brightBlue3 = new Color(0.2f, 0.5f, 1f);

		public GameObject[] carPrefabs;
		public BotManager botManager;
		public GUISkin customSkin;
		public float inactivityLogout = 120;
		public float attemptingRoomConnectionTimeout = 10;
		public float lightFogEndDistance = 400;
		public float heavyFogEndDistance = 120;

		[HideInInspector]
		public Game g;
		[HideInInspector]
		public GameObject photon;
		[HideInInspector]
		public string sceneName;
		[HideInInspector]
		public Texture bgResults;
		[HideInInspector]
		public Hashtable myProps;
		[HideInInspector]
		public Hashtable[] sortedPlayerListResults;
		[HideInInspector]
		public int logoutCountdown;
		[HideInInspector]
		public int prevLogoutCountdown;
		[HideInInspector]
		public bool attemptingRoomConnection;
		[HideInInspector]
		public float attemptingRoomConnectionSecs;
		[HideInInspector]
		public float cGUIframeTime;
		[HideInInspector]
		public float cInformKillTexture;
		[HideInInspector]
		public int curInformKillTextureXP;

		Color roomFogColor;
		float roomFogEndDistance;

		/// <summary>
		/// Called from the mode's Start: registers this manager with the game, starts the ranks of
		/// a new race from 0 and keeps the room's fog for ApplyRoomFog.
		/// </summary>
		public void doStart() {
			s = this;
			g = Game.s;
			g.gameManager = this;
			if (!botManager) botManager = BotManager.s;
			Game.rankCount = 0;
			roomFogColor = RenderSettings.fogColor;
			roomFogEndDistance = RenderSettings.fogEndDistance;
			if (Game.isSinglePlayer) {
				joinGame();
			}
		}

		void OnJoinedRoom() {
			setRoomNickname(true);
			applyRoomChoices();
			joinGame();
		}

		/// <summary>
		/// What the lobby reads of a room the host makes: the host's level (rooms above a player's
		/// level are not listed to it), the players' nicknames (the Find tab), and the fog and
		/// declutter chosen in the create-room panel.
		/// </summary>
		public void addRoomChoices(Hashtable props) {
			props["curLevel"] = phpLogin.curLevel;
			props["roomNicknames"] = ",";
			props["fogLevel"] = MainMenu.chosenFogLevel;
			props["declutter"] = MainMenu.chosenDeclutter;
		}

		/// <summary>
		/// The room's nicknames as ",Ann,Bob,": the local player's is added on joining, taken out on leaving.
		/// </summary>
		void setRoomNickname(bool inRoom) {
			string nicknames = PhotonNetwork.room.CustomProperties["roomNicknames"] as string;
			if (nicknames == null) nicknames = ",";
			nicknames = nicknames.Replace("," + phpLogin.formNickname + ",", ",");
			if (inRoom) nicknames += phpLogin.formNickname + ",";
			setMyRoomProp("roomNicknames", nicknames);
		}

		/// <summary>
		/// The map takes the room's fog (Light or Heavy closes it in) and hides the clutter its
		/// declutter mode names, before the cars come; the fog is kept for ApplyRoomFog.
		/// </summary>
		void applyRoomChoices() {
			Hashtable props = PhotonNetwork.room.CustomProperties;
			if (props["fogLevel"] != null && (int)props["fogLevel"] > 0) {
				RenderSettings.fog = true;
				RenderSettings.fogEndDistance = (int)props["fogLevel"] == 2 ? heavyFogEndDistance : lightFogEndDistance;
				print("Room fog: level " + props["fogLevel"] + ", fogEndDistance=" + RenderSettings.fogEndDistance);
			}
			if (props["declutter"] != null) {
				Declutter.Apply((int)props["declutter"]);
			}
			roomFogColor = RenderSettings.fogColor;
			roomFogEndDistance = RenderSettings.fogEndDistance;
		}

		/// <summary>
		/// The client joins once it has somewhere to play: at once offline, online when its room is
		/// created or joined. A map built from terrain tiles starts the game when its tiles show.
		/// </summary>
		void joinGame() {
			startClient("red");
			if (!MapManager.s) {
				startGame();
			}
		}

		/// <summary>
		/// The local player joins: a client object with its network parts, driving the chosen car,
		/// on the given team. Offline the client's photon ID is 1; bots take negative IDs. Online it
		/// also carries the anti-cheat reporters, whose reports name its room.
		/// </summary>
		public void startClient(string teamName) {
			if (!g.client) {
				GameObject clientObj = new GameObject("Client");
				clientObj.AddComponent<CharacterController>();
				clientObj.AddComponent<PhotonView>();
				clientObj.AddComponent<mgNetPlayer>();
				clientObj.AddComponent<NetCar>();
				Player client = clientObj.AddComponent<Player>();
				int photonID = 1;
				if (!Game.isSinglePlayer) {
					photonID = PhotonNetwork.player.ID;
					clientObj.AddComponent<HackOff>();
					clientObj.AddComponent<HackOffSpeed>();
				}
				// A car this map does not hold (the jet off the carriers' map) gives way to the first.
				int carNum = Game.chosenCarNum <= carPrefabs.Length ? Game.chosenCarNum : 1;
				client.init(true, photonID, photonID, carNum);
				client.assignLevel(phpLogin.honorPoints);
				client.assignTeam(teamName);
			}
		}

		/// <summary>
		/// A joining client waits for its room; after attemptingRoomConnectionTimeout seconds
		/// without one it goes back to the lobby.
		/// </summary>
		public IEnumerator checkConnection() {
			attemptingRoomConnection = true;
			attemptingRoomConnectionSecs = 0;
			while (PhotonNetwork.room == null) {
				if (attemptingRoomConnectionSecs >= attemptingRoomConnectionTimeout) {
					attemptingRoomConnection = false;
					LeaveRoom();
					yield break;
				}
				yield return new WaitForSeconds(0.1f);
				attemptingRoomConnectionSecs += 0.1f;
			}
			attemptingRoomConnection = false;
		}

		public void LeaveRoom() {
			print("LeaveRoom: back to the lobby");
			if (PhotonNetwork.inRoom) {
				setRoomNickname(false);
				PhotonNetwork.LeaveRoom();
			}
			SceneManager.LoadScene("Splash");
		}

		public void setMyRoomProp(string key, object value) {
			PhotonNetwork.room.CustomProperties[key] = value;
			PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
		}

		public void setMyCustomProp(string key, string value) {
			Hashtable props = new Hashtable();
			props[key] = value;
			if (myProps != null) {
				myProps[key] = value;
			}
			PhotonNetwork.player.SetCustomProperties(props);
		}

		/// <summary>
		/// Brings back the room's fog after something (like going under water) changed it.
		/// </summary>
		public void ApplyRoomFog() {
			RenderSettings.fogColor = roomFogColor;
			RenderSettings.fogEndDistance = roomFogEndDistance;
		}

		/// <summary>
		/// The local player destroyed an enemy: its kills reach its results entry.
		/// </summary>
		public virtual void playerKilledEnemy(Player killer) {
			if (killer.drivingCar) {
				updateCarInfo(killer.drivingCar);
			}
		}

		/// <summary>
		/// Shows "+xp" for 2 seconds (drawn by the mode's OnGUI).
		/// </summary>
		public void informKillTexture(int xp, string textureName) {
			curInformKillTextureXP = xp;
			cInformKillTexture = 2;
		}

		/// <summary>
		/// A bot destroyed the local player.
		/// </summary>
		public virtual void botKill(Player killer, Player killed) {
			g.inform(killer.nickname + " destroyed " + killed.nickname + "!", 2);
			if (killer.drivingCar) {
				updateCarInfo(killer.drivingCar);
			}
		}

		public virtual void startGame() {
		}

		public virtual void finish() {
		}

		public virtual void sortThePlayerList() {
		}

		public virtual int getMyRankPointsEarned(int rankWon) {
			return 0;
		}

		public virtual void updateCarInfo(VehicleEntity _car) {
		}
	}
}
