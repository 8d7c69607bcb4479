using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Zalritor {
	/// <summary>
	/// Defend mode: UFOs attack the victims' homes and abduct victims, whom the player rescues to
	/// the escape vehicle. Once no victim is left to rescue, the escape vehicle flies away and the
	/// UFOs leave after it.
	/// </summary>
	public class GameManagerDefend : GameManager {
		public static new GameManagerDefend s;

		public List<Building> victimHomes = new List<Building>();
		public float difficultyLevel = 1;
		public Transform escapeVehicleSpawnTF;
		public int escapeVehicleCarNum = 1;
		public float pickUpDist = 10;
		public string victimName = "Victim";
		[HideInInspector]
		public int numVictimsRescued;

		int numVictimsAbducted;
		Player escapeVehicle;

		void Awake() {
			s = this;
		}

		void Start() {
			if (victimHomes.Count == 0) {
				foreach (Building b in FindObjectsOfType(typeof(Building))) {
					if (b.isVictimHome) {
						victimHomes.Add(b);
					}
				}
			}
			doStart();
			if (Game.isSinglePlayer) return;
			if (MainMenu.pIsHost) {
				Hashtable customProps = new Hashtable();
				customProps.Add("levelName", SceneManager.GetActiveScene().name);
				customProps.Add("netVersion", Game.netVersion);
				customProps.Add("curGameState", (int) GameState.Lobby);
				addRoomChoices(customProps);
				RoomOptions roomOptions = new RoomOptions();
				roomOptions.CustomRoomProperties = customProps;
				roomOptions.CustomRoomPropertiesForLobby = new string[] {"levelName", "netVersion", "curGameState", "curLevel", "roomNicknames"};
				roomOptions.MaxPlayers = (byte) Game.maxPlayers;
				PhotonNetwork.CreateRoom(MainMenu.chosenRoomName, roomOptions, TypedLobby.Default);
			} else {
				PhotonNetwork.JoinRoom(MainMenu.chosenRoomName);
				StartCoroutine(checkConnection());
			}
		}

		/// <summary>
		/// With the client in, the escape vehicle waits at its spawn and the UFOs come.
		/// </summary>
		public override void startGame() {
			g.cam.startCam();
			StartCoroutine(g.setGameState(GameState.Battle));

			if (escapeVehicleSpawnTF) {
				escapeVehicle = botManager.spawnBot(escapeVehicleCarNum, g.client.teamName, escapeVehicleSpawnTF);
				escapeVehicle.curEntity.botBrain.intendWaitForPassenger();
			}
			botManager.startSpawnBots();
		}

		void Update() {
			if (!g.client || !g.client.drivingCar || !g.client.isActive) return;
			mgCar car = g.client.drivingCar;

			foreach (Victim victim in FindObjectsOfType(typeof(Victim))) {
				if (Vector3.Distance(victim.tf.position, car.tf.position) < pickUpDist) {
					car.passengers.Add(victim);
					victim.tf.parent = car.tf;
					victim.gameObject.SetActive(false);
				}
			}

			if (car.passengers.Count > 0 && escapeVehicle && escapeVehicle.curEntity.isPickUp
					&& Vector3.Distance(escapeVehicle.curEntity.tf.position, car.tf.position) < pickUpDist) {
				numVictimsRescued += car.passengers.Count;
				foreach (Victim victim in car.passengers) {
					victim.tf.parent = escapeVehicle.curEntity.tf;
				}
				car.passengers.Clear();
				g.inform(numVictimsRescued + " " + victimName + "s rescued!", 2);

				if (FindObjectOfType<Victim>() == null) {
					escapeVehicle.curEntity.botBrain.intendFlyAway();
				}
			}
		}

		/// <summary>
		/// Bots that were attacking the home look for victims; with no home left, every enemy goes
		/// for the client.
		/// </summary>
		public void destroyVictimHome(Building home) {
			victimHomes.Remove(home);
			g.inform("A " + victimName + "'s home was destroyed!", 2);

			foreach (Player bot in botManager.bots) {
				if (bot.curEntity.botBrain.targetBuilding == home) {
					bot.curEntity.botBrain.targetBuilding = null;
				}
			}
			if (victimHomes.Count > 0) {
				botManager.allAvailableBotsTargetVictims();
			}
			else {
				botManager.allEnemyBotsTargetClient(difficultyLevel);
			}
		}

		public void abductVictim(Victim victim, UFO ufo) {
			numVictimsAbducted++;
			print(victimName + " abducted by " + ufo.name + ", abducted: " + numVictimsAbducted);
			g.inform("A " + victimName + " was abducted!", 2);
			Destroy(victim.gameObject);
		}

		/// <summary>
		/// The standing home nearest the bot; null when none is left.
		/// </summary>
		public Building getIdealVictimHomeToAttack(BotBrain bot) {
			Building best = null;
			float bestDist = float.MaxValue;
			foreach (Building home in victimHomes) {
				if (!home || !home.isActive) continue;
				float dist = (home.buildingTransform.position - bot.transform.position).sqrMagnitude;
				if (dist < bestDist) {
					bestDist = dist;
					best = home;
				}
			}
			return best;
		}

		/// <summary>
		/// The victim nearest the bot; null when there is none.
		/// </summary>
		public Victim chooseVictim(BotBrain bot) {
			Victim best = null;
			float bestDist = float.MaxValue;
			foreach (Victim victim in FindObjectsOfType(typeof(Victim))) {
				float dist = (victim.transform.position - bot.transform.position).sqrMagnitude;
				if (dist < bestDist) {
					bestDist = dist;
					best = victim;
				}
			}
			return best;
		}

		/// <summary>
		/// The escape vehicle leaving takes the enemies with it.
		/// </summary>
		public void startFlyAway(BotBrain bot) {
			if (bot.player != escapeVehicle) return;
			g.inform("Escaped with " + numVictimsRescued + " " + victimName + "s!", 5);
			foreach (Player p in botManager.bots) {
				if (p.isEnemy) {
					p.curEntity.botBrain.intendFlyAway();
				}
			}
		}

		/// <summary>
		/// A bot that got away leaves the game.
		/// </summary>
		public void finishFlyAway(BotBrain bot) {
			Destroy(bot.gameObject);
		}
	}
}
