using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// The hub of a scene: the chosen modes and settings (static, kept across scenes), the current
	/// match's state, and the notices shown on screen.
	/// </summary>
	public class Game : MonoBehaviour {
		public static Game s;

		public static bool isSinglePlayer;
		public static bool netOff;
		public static string title = "Zalritor";
		public static string badWords = "(fuck|shit|bitch|cunt|asshole|whore|slut)";
		public static string badWordsRemovePortion = "(fuck|shit|bitch|cunt|asshole|whore|slut)";
		public static PlayMode playMode = PlayMode.Race;
		public static ArenaMode arenaMode = ArenaMode.None;
		public static string returnToLobbyState = string.Empty;
		public static bool upgradesEnabled;

		// Phases of a map, as the map panel numbers them: 1 finish first, 2 destroy all cars,
		// 3 destroy the boss, 4 free roam.
		public static int chosenPhase = 1;
		public const int kPhaseKillAll = 2;
		public const int kPhaseKillBoss = 3;
		public const int kPhaseFreeRoam = 4;

		public static int totalRacers = 6;
		public static int rankCount;
		public static int chosenCarNum = 1;
		public static float xpCoef = 1f;
		public static string chosenMapName = string.Empty;
		public static string[] levelNames = new string[] {"Map1", "Map2", "Island", "Map4", "Military", "Map6"};
		public static int[] carLevelOrder = new int[] {1, 2, 3, 4};
		public static float flagWinBonusCoef = 100f;
		public static float distBetweenBasesFlagWinBonusCoef = 0.001f;
		public static bool optionsMenuVisible;
		public static bool chatEnabled = true;
		public static int netVersion = 1;
		public static double totalTimeRaceCountdown = 40.0;
		public static int maxPlayers = 8;
		public static string sponsor = string.Empty;
		public static bool curChoiceLocked;
		public static int totalUpgrades = 6;
		public static int maxUpgradeLevelPerStat = 8;

		// The chosen map's number in levelNames, from 1; 0 when it is not one of them.
		public static int curMapLevelNum {
			get { return System.Array.IndexOf(levelNames, chosenMapName) + 1; }
		}

		[HideInInspector]
		public Player client;
		public GameManager gameManager;
		[HideInInspector]
		public CarCam cam;
		public DebriManager debriManager;
		public CanvasGame canvasGame;
		public GameObject canvasUI;
		public GameObject nameTextPrefab;

		[HideInInspector]
		public float fpsAvg = 60;
		[HideInInspector]
		public double elapsedTime;
		[HideInInspector]
		public double startTimeRaceCountdown;
		[HideInInspector]
		public double curTimeLeft;
		public int countdownToNextRound = 20;
		public int totalLaps = 2;
		[HideInInspector]
		public GameState gameState = GameState.Lobby;

		public bool hideBotNames;
		public bool alwaysShowNicknames;
		public float nametagYPos = 3;
		public float nametagDistYcoef = 0.01f;
		public bool skidmarksEnabled = true;
		public bool autoReportHackOff = true;
		public bool playerResetEnabled = true;
		public bool isPlayLevel = true;
		public bool hasSculptableTerrain;
		public bool isInGarage;
		public bool isInLobby;
		public bool hasGarage;
		public bool hasPlanet;
		public bool worldHasWater;
		public float waterY;
		public GameObject water;
		public mgPlanet planet;

		public Flag flagRed;
		public Flag flagBlue;
		public GameObject baseRed;
		public GameObject baseBlue;
		[HideInInspector]
		public Vector3 baseTrigRedPos;
		[HideInInspector]
		public Vector3 baseTrigBluePos;
		[HideInInspector]
		public string winningTeam = string.Empty;
		[HideInInspector]
		public GameObject winningBase;
		[HideInInspector]
		public int teamRedFlags;
		[HideInInspector]
		public int teamBlueFlags;
		[HideInInspector]
		public float distBetweenBases;

		public int unlockLevel;
		public float rechargeGunUpgradeInfluence = 1;
		public float spawnProtectionSecs = 3;
		public RacePaths paths = new RacePaths();

		int teamRedKills;
		int teamBlueKills;
		string teamStatsTxt = string.Empty;
		string informTxt = string.Empty;
		float informSecs;
		string informBottomTxt = string.Empty;
		float informBottomSecs;
		string dmgTxt = string.Empty;
		Vector3 dmgPos;
		Vector3 dmgVelocity;
		float dmgSecs;
		double raceStartTime;

		void Awake() {
			s = this;
		}

		void Start() {
			if (!gameManager) gameManager = FindObjectOfType<GameManager>();
			if (!debriManager) debriManager = FindObjectOfType<DebriManager>();
			if (!canvasGame) canvasGame = FindObjectOfType<CanvasGame>();

			if (baseRed && baseBlue) {
				baseTrigRedPos = baseRed.transform.position;
				baseTrigBluePos = baseBlue.transform.position;
				distBetweenBases = Vector3.Distance(baseTrigRedPos, baseTrigBluePos);
			}
		}

		void Update() {
			// Each frame moves the average 5% of the way to this frame's rate.
			if (Time.deltaTime > 0) {
				fpsAvg += (1f / Time.deltaTime - fpsAvg) * 0.05f;
			}

			// The race clock runs from the start until the last finisher, on the clock the countdown used.
			if (gameState == GameState.Racing || gameState == GameState.FinishRace) {
				elapsedTime = getNetTime() - raceStartTime;
			}

			if (informSecs > 0) {
				informSecs -= Time.deltaTime;
				if (informSecs <= 0) informTxt = string.Empty;
			}
			if (informBottomSecs > 0) {
				informBottomSecs -= Time.deltaTime;
				if (informBottomSecs <= 0) informBottomTxt = string.Empty;
			}
			if (dmgSecs > 0) {
				dmgSecs -= Time.deltaTime;
				dmgPos += dmgVelocity * Time.deltaTime;
			}
		}

		void OnGUI() {
			if (informTxt.Length > 0) {
				GUI.Label(new Rect(Screen.width / 2 - 300, Screen.height * 0.25f, 600, 40), informTxt);
			}
			if (informBottomTxt.Length > 0) {
				GUI.Label(new Rect(Screen.width / 2 - 300, Screen.height * 0.8f, 600, 40), informBottomTxt);
			}
			if (dmgSecs > 0 && Camera.main) {
				Vector3 screenPos = Camera.main.WorldToScreenPoint(dmgPos);
				if (screenPos.z > 0) {
					GUI.Label(new Rect(screenPos.x - 50, Screen.height - screenPos.y - 20, 100, 40), dmgTxt);
				}
			}
			if (arenaMode == ArenaMode.CaptureTheFlag && teamStatsTxt.Length > 0) {
				GUI.Label(new Rect(Screen.width / 2 - 150, 10, 300, 40), teamStatsTxt);
			}
		}

		/// <summary>
		/// A notice across the screen; with no duration it stays 3 seconds.
		/// </summary>
		public void inform(string text, float secs = 0) {
			if (secs <= 0) secs = 3;
			print("inform: " + text);
			informTxt = text;
			informSecs = secs;
		}

		public void informBottom(string text, float secs) {
			informBottomTxt = text;
			informBottomSecs = secs;
		}

		/// <summary>
		/// The damage dealt floats up from where it hit, drifting with the hit body, for a second.
		/// </summary>
		public void informDmg(int amount, Vector3 pos, Vector3 velocity) {
			dmgTxt = "" + amount;
			dmgPos = pos;
			dmgVelocity = velocity + Vector3.up * 2;
			dmgSecs = 1;
		}

		public Player getPlayerWithPhotonID(int photonID) {
			foreach (Player p in FindObjectsOfType(typeof(Player))) {
				if (p.enabled && p.photonID == photonID) {
					return p;
				}
			}
			return null;
		}

		public Player getPlayerWithActorID(int actorID) {
			foreach (Player p in FindObjectsOfType(typeof(Player))) {
				if (p.enabled && p.actorID == actorID) {
					return p;
				}
			}
			return null;
		}

		/// <summary>
		/// A player leaving is switched off at once, so the look-ups above skip it even before it
		/// is destroyed.
		/// </summary>
		public void removeOtherPlayer(Player player) {
			player.enabled = false;
		}

		/// <summary>
		/// Everyone on another team; neutral players are enemies of all, as in Player.assignIsEnemy.
		/// </summary>
		public Player[] getTeamEnemies(Player player) {
			List<Player> enemies = new List<Player>();
			foreach (Player p in FindObjectsOfType(typeof(Player))) {
				if (p.enabled && p != player && (p.teamName != player.teamName || p.teamName == "neutral")) {
					enemies.Add(p);
				}
			}
			return enemies.ToArray();
		}

		public void addTeamKill(TeamName team) {
			if (team == TeamName.Red) teamRedKills++;
			else if (team == TeamName.Blue) teamBlueKills++;
			updateTeamStats();
		}

		public void updateTeamStats() {
			teamStatsTxt = "RED  K: " + teamRedKills + "  F: " + teamRedFlags + "     BLUE  K: " + teamBlueKills + "  F: " + teamBlueFlags;
		}

		/// <summary>
		/// The capturer's home base is shown while the capture plays out.
		/// </summary>
		public void flagCaptured(PlayerEntity byEntity) {
			winningBase = byEntity.homeBase;
			StartCoroutine(setGameState(GameState.FlagCaptured));
		}

		/// <summary>
		/// The master also publishes the state as the room's "curGameState". A flag capture is
		/// shown for 5 seconds before the results; the finished race counts countdownToNextRound
		/// down once a second.
		/// </summary>
		public IEnumerator setGameState(GameState newState) {
			print("setGameState: " + newState);
			if (newState == GameState.Racing && gameState != GameState.Racing) {
				raceStartTime = getNetTime();
				elapsedTime = 0;
			}
			gameState = newState;
			if (!isSinglePlayer && PhotonNetwork.isMasterClient && PhotonNetwork.room != null) {
				gameManager.setMyRoomProp("curGameState", (int) newState);
			}

			if (newState == GameState.FlagCaptured) {
				yield return new WaitForSeconds(5);
				if (gameState == GameState.FlagCaptured) {
					yield return setGameState(GameState.Results);
				}
			} else if (newState == GameState.FinishRace) {
				while (gameState == GameState.FinishRace && countdownToNextRound > 0) {
					yield return new WaitForSeconds(1);
					countdownToNextRound--;
				}
			}
		}

		double getNetTime() {
			return isSinglePlayer ? Time.time : PhotonNetwork.time;
		}

		/// <summary>
		/// Level 1 from 0 xp, then level n from 100 * (n - 1)^2 xp: 2 at 100, 3 at 400, 4 at 900.
		/// </summary>
		public static int calcLevel(int xp) {
			return 1 + Mathf.FloorToInt(Mathf.Sqrt(Mathf.Max(xp, 0) / 100f));
		}

		public static Vector3 getRndVector(float scale) {
			return getRndVector(scale, 1);
		}

		/// <summary>
		/// Each axis in -scale..scale, the height scaled again by yScale.
		/// </summary>
		public static Vector3 getRndVector(float scale, float yScale) {
			return new Vector3(Random.Range(-scale, scale), Random.Range(-scale, scale) * yScale, Random.Range(-scale, scale));
		}

		public static void setCursor(bool visible) {
			Screen.lockCursor = !visible;
		}

		/// <summary>
		/// "m:ss", or "m:ss.hh" with hundredths; 75.5 gives "1:15" and "1:15.50".
		/// </summary>
		public static string getClockTxt(float seconds, bool showFraction) {
			if (seconds < 0) seconds = 0;
			int mins = Mathf.FloorToInt(seconds / 60f);
			float secs = seconds - mins * 60;
			int wholeSecs = Mathf.FloorToInt(secs);
			string txt = mins + ":" + wholeSecs.ToString("00");
			if (showFraction) {
				txt += "." + Mathf.FloorToInt((secs - wholeSecs) * 100).ToString("00");
			}
			return txt;
		}

		/// <summary>
		/// The step from level to level + 1 costs 200 more each level: 200, 400, 600...
		/// </summary>
		public static int costForUpgrade(int level) {
			return 200 * (level + 1);
		}
	}
}
